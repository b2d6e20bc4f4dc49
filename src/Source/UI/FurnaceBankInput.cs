using System;
using System.Text;
using System.Globalization;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace.Properties;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// 	<para>Container for the furnace bank inputs and its member: the furnaces and the streams</para>
	/// </summary>
	public class FurnaceBankInput
	{
		// Schedule values
		private double _scheduledEthaneExportRate = Double.NaN;					
		private double _scheduledEthyeneProductionObjectiveFactor = Double.NaN;
		private double _scheduledEthyleneMassFlowrateMaximum = Double.NaN;
		private string _scheduledLineupSelection = String.Empty;
		private double _scheduledOutletPressure = Double.NaN;
		private double _scheduledPropaneExportRate = Double.NaN;
		private double _scheduledPropyleneMassFlowrateMaximum = Double.NaN;
		private double _scheduledPropyleneProductionObjectiveFactor = Double.NaN;

		// Current time
		private DateTime _currentSimulationTime = DateTime.Now;

		private double _objectiveEthyleneFactor = Double.NaN;
		private double _objectivePropyleneFactor = Double.NaN;

		private string _furnaceBankName;
		private bool _scheduledIsLPEnabled;
		private double _maximumEthyleneMassFlowrate;
		private double _maximumPropyleneMassFlowrate;
		private FurnaceInputCollection _furnaces;
		private InputStreamCollection  _inputStreams;

		private FurnaceBank _dbFurnaceBank;

		/// <summary>
		/// Takes a furnace bank input rFurnaceBankInput, returns the furnace bank name
		/// </summary>
		/// <value>string containing the furnace bank name.</value>
		public string FurnaceBankName 
		{
			get { return _furnaceBankName; }			
		}

        /// <summary>
        /// Gets the Id property. Id is the identification of the furnacebank model.
        /// Run status and lineup are included in the identification.
        /// </summary>
        public string Id
        {
            get
            {
                StringBuilder b = new StringBuilder();
                b.Append(this.FurnaceBankName);
                b.Append("_");
                b.Append(this.LineupSelection);
                b.Append("_");
                for (int i = 0; i < this.Furnaces.Count; i++)
                {
                    b.Append((this.Furnaces[i].IsRunning)?("1"):("0"));
                }
                return b.ToString();
            }
        }

		/// <summary>
		/// Returns Scheduled Lineup Name
		/// <para>Lineup name representative of the scheduled state of the ethylene plant, each name should be defined in OrionFurnace/Calculations/Validation and there must be sufficient data in the furnace and feed stream libraries to define any lineup chosen. If a schedule from the library returns an invalid value, the model should use the values from the previous schedule and issue a warning to the log.</para>
		/// </summary>
		/// <value>string containing the scheduled lineup name.</value>
		public string LineupSelection
		{
			get { return _scheduledLineupSelection; }			
		}

		/// <summary>
		/// Returns Scheduled LP Enabled Flag
		/// <para>LP is enabled (TRUE) or disabled (FALSE) for ethylene production rate opimisation based on current price of ethylene, propylene, and ethane. If a schedule from the library returns an invalid value, the model should use the values from the previous schedule and issue a warning to the log.</para>
		/// </summary>
		/// <value>boolean containing the scheduled value for LP control.</value>
		public bool IsLPEnabled
		{
			get { return _scheduledIsLPEnabled; }			
		}

		/// <summary>
		/// Returns Scheduled Ethylene Mass Flow Rate Maximum
		/// <para>Constraint on the maximum ethylene makeup (kg/hr). If a schedule from the library returns an invalid value, the model should use the values from the previous schedule and issue a warning to the log. If no schedule is available, a very large number should be used as a default.</para>
		/// </summary>
		/// <value>double a limit to the ethylene mass flow rate.</value>
		public double MaximumEthyleneMassFlowrate
		{
			get { return _maximumEthyleneMassFlowrate ; }			
		}

		/// <summary>
		/// Returns Scheduled Propylene Mass Flow Rate Maximum
		/// <para>Constraint on the maximum propylene makeup (kg/hr). If a schedule from the library returns an invalid value, the model should use the values from the previous schedule and issue a warning to the log. If no schedule is available, a very large number should be used as a default.</para>
		/// </summary>
		/// <value>double a limit to the propylene mass flow rate.</value>
		public double MaximumPropyleneMassFlowrate
		{
			get { return _maximumPropyleneMassFlowrate; }			
		}

		/// <summary>
		/// Returns Scheduled Propane Mass Flow Rate Export
		/// <para>Amount of propane preferably already separated to be shipped off.</para>
		/// </summary>
		/// <value>double limit of the propane export rate.</value>
		public double PropaneExportRate
		{
			get { return _scheduledPropaneExportRate; }
			set { _scheduledPropaneExportRate = value; }
		}

		/// <summary>
		/// Returns Scheduled Ethane Mass Flow Rate Export
		/// <para>Amount of ethane preferably already separated to be shipped off.</para>
		/// </summary>
		/// <value>double limit of the ethane export rate.</value>
		public double EthaneExportRate
		{
			get { return _scheduledEthaneExportRate; }
			set { _scheduledEthaneExportRate = value; }
		}

		/// <summary>
		/// Returns Scheduled Ethylene production objective
		/// <para>Objective for considering the value of ethylene (scaled by the furnace efficiency). If a schedule from the library returns an invalid value, the model should use the values from the previous schedule and issue a warning to the log. If no schedule is available, the standard factor of 1.0 should be used.</para>
		/// </summary>
		public double ObjectiveEthyleneFactor { get { return _objectiveEthyleneFactor; } }

		/// <summary>
		/// Returns Scheduled Propylene production objective
		/// <para>Objective for considering the value of propylene (scaled by the furnace efficiency). If a schedule from the library returns an invalid value, the model should use the values from the previous schedule and issue a warning to the log. If no schedule is available, the standard factor of 1.0 should be used.</para>
		/// </summary>
		public double ObjectivePropyleneFactor { get { return _objectivePropyleneFactor; } }

		/// <summary>
		/// Returns the furnaces used in furnace bank input rFurnaceBankInput
		/// </summary>
		public FurnaceInputCollection Furnaces
		{
			get { return _furnaces; }
		}

		/// <summary>
		/// Returns the streams used in furnace bank input rFurnaceBankInput
		/// </summary>
		public InputStreamCollection Streams
		{
			get { return _inputStreams; }
		}
		
		/// <summary>
		///  Associates a database connected object with this calculation object
		/// </summary>
		/// <param name="dbFurnaceBank">database connected furnace bank object</param>
		/// <exception cref="System.ArgumentException">Thrown if a furnace or a feed stream does not exist in the database.</exception>
		public void AssociatedDBFurnaceBank(FurnaceBank dbFurnaceBank)
		{
			_dbFurnaceBank = dbFurnaceBank;
			// Associate each furnace with the matching furnace of the database
            foreach (FurnaceInput f in _furnaces)
			{
				foreach (BelneLia.Ethylene.Common.SRFurnace furnace in dbFurnaceBank.Furnaces)
				{
					if (String.Compare(furnace.Name, f.FurnaceName, true, CultureInfo.InvariantCulture) == 0)
					{
						f.AssociateDBFurnace(furnace);
						break;
					}
				}

				if (f.DBFurnace == null)
				{
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidFurnace, FurnaceBankName, f.FurnaceName));
				}
			}

            foreach (InputStream s in _inputStreams)
			{
				foreach (BelneLia.Ethylene.Common.FeedStream stream in dbFurnaceBank.FeedStreams)
				{
					if (String.Compare(stream.Name, s.StreamName, true, CultureInfo.InvariantCulture) == 0)
					{
						s.AssociateDBStream(stream);
						break;
					}
				}

				if (s.DBStream == null)
				{
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidStream, FurnaceBankName, s.StreamName));
				}
			}
		}

		/// <summary>
		/// Updates the state information used for computing the yields.  Information is
		/// based on the schedule for the object and the associated information read from
		/// database.  Must be implemented as the table information necessary for correctly 
		/// computing the outputs is read from a library.
		/// </summary>
		public void CalculateInputData(bool onlyCompositionChanged)
		{
            if (!onlyCompositionChanged)
            {
                _objectiveEthyleneFactor = _scheduledEthyeneProductionObjectiveFactor;
                _objectivePropyleneFactor = _scheduledPropyleneProductionObjectiveFactor;
                _maximumEthyleneMassFlowrate = _scheduledEthyleneMassFlowrateMaximum;
                _maximumPropyleneMassFlowrate = _scheduledPropyleneMassFlowrateMaximum;
            }

            for (int i = 0; i < Furnaces.Count; i++)
            {
                FurnaceInput f = Furnaces[i];

                // Cannot perform calculation if furnace is not active
                if (f.IsRunning)
                {
                    f.CalculateInputData(_scheduledOutletPressure, onlyCompositionChanged);
                }
            }

			foreach (InputStream s in _inputStreams)
			{
                s.CalculateInputData(onlyCompositionChanged);
			}
		}

        public double[,] GetManifold(String lineupSelection)
        {
            double[,] manifold = null;
            LineUp lineup = GetLineup();
            if (lineup != null)
            {
                manifold = new double[_furnaces.Count, _inputStreams.Count];

                for (int i = 0; i < _furnaces.Count; i++)
                {
                    foreach (FurnaceLineUp f in lineup.FurnaceLineUps)
                    {
                        if (_furnaces[i].DBFurnace == f.Furnace)
                        {
                            for (int j = 0; j < _inputStreams.Count; j++)
                            {
                                foreach (FeedStreamAllocation a in f.FeedStreamAllocations)
                                {
                                    if (_inputStreams[j].DBStream == a.FeedStream)
                                    {
                                        manifold[i, j] = a.Allocation;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return manifold;
        }

        public bool[,] GetManifoldLock(String lineupSelection)
        {
            bool[,] manifold = null;
            LineUp lineup = GetLineup();
            if (lineup != null)
            {
                manifold = new bool[_furnaces.Count, _inputStreams.Count];

                for (int i = 0; i < _furnaces.Count; i++)
                {
                    foreach (FurnaceLineUp f in lineup.FurnaceLineUps)
                    {
                        if (_furnaces[i].DBFurnace == f.Furnace)
                        {
                            for (int j = 0; j < _inputStreams.Count; j++)
                            {
                                foreach (FeedStreamAllocation a in f.FeedStreamAllocations)
                                {
                                    if (_inputStreams[j].DBStream == a.FeedStream)
                                    {
                                        manifold[i, j] = a.IsLocked;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return manifold;
        }

        public FurnaceLineUp GetFurnaceLineup(FurnaceInput furnace)
        {
            if (furnace.DBFurnaceLineup == null)
            {
                foreach (LineUp l in _dbFurnaceBank.LineUps)
                {
                    if (String.Compare(_scheduledLineupSelection, l.Name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        foreach (FurnaceLineUp f in l.FurnaceLineUps)
                        {
                            if (f.Furnace == furnace.DBFurnace)
                            {
                                furnace.AssociateDBFurnaceLineUp(f);
                                break;
                            }
                        }
                    }
                }
            }

            return furnace.DBFurnaceLineup;
        }

        public LineUp GetLineup()
        {
            foreach (LineUp l in _dbFurnaceBank.LineUps)
            {
                if (String.Compare(_scheduledLineupSelection, l.Name, true, CultureInfo.InvariantCulture) == 0)
                {
					return l;
                }
            }
			return null;
        }

        /// <summary>
		///  Takes a furnace bank output rFurnaceBankOutput, saves the computed outputs for each furnace 
		/// </summary>
        /// <param name="output">data output object</param>
		public void Save(ref RFurnaceBankOutput output)
		{
			for (int i = 0; i < _furnaces.Count; i++)
			{
				_furnaces[i].Save(ref output.Furnaces[i]);
			}
		}
        /// <summary>
        /// Compares this input to the input passed and collects any deltas into the difference argument.
        /// </summary>
        /// <param name="difference"></param>
        /// <param name="compare"></param>
        public void Delta(Delta difference, FurnaceBankInput compare)
        {
            if (difference == null) throw new ArgumentNullException("difference");
            if (compare == null) throw new ArgumentNullException("compare");
            difference.Push(_furnaceBankName);
            difference.Check(compare._furnaceBankName, _furnaceBankName, "furnaceBankName");
            difference.Check(compare._scheduledIsLPEnabled, _scheduledIsLPEnabled, "scheduledIsLPEnabled");
            difference.Check(compare._scheduledEthaneExportRate, _scheduledEthaneExportRate, "scheduledEthaneExportRate");
            difference.Check(compare._scheduledEthyeneProductionObjectiveFactor, _scheduledEthyeneProductionObjectiveFactor, "scheduledEthyeneProductionObjectiveFactor");
            difference.Check(compare._scheduledEthyleneMassFlowrateMaximum, _scheduledEthyleneMassFlowrateMaximum, "scheduledEthyleneMassFlowrateMaximum");
            difference.Check(compare._scheduledLineupSelection, _scheduledLineupSelection, "scheduledLineupSelection");
            difference.Check(compare._scheduledOutletPressure, _scheduledOutletPressure, "scheduledOutletPressure");
            difference.Check(compare._scheduledPropaneExportRate, _scheduledPropaneExportRate, "scheduledPropaneExportRate");
            difference.Check(compare._scheduledPropyleneMassFlowrateMaximum, _scheduledPropyleneMassFlowrateMaximum, "scheduledPropyleneMassFlowrateMaximum");
            difference.Check(compare._scheduledPropyleneProductionObjectiveFactor, _scheduledPropyleneProductionObjectiveFactor, "scheduledPropyleneProductionObjectiveFactor");
            if (Furnaces.Count != compare.Furnaces.Count)
            {
                difference.Check((double)1, "Furnaces.Count");
            }
            else
            {
                for (int i = 0; i < Furnaces.Count; i++)
                {
                    Furnaces[i].Delta(difference, compare.Furnaces[i]);
                }
            }
            if (Streams.Count != compare.Streams.Count)
            {
                difference.Check((double)1, "Streams.Count");
            }
            else
            {
                for (int i = 0; i < Streams.Count; i++)
                {
                    Streams[i].Delta(difference, compare.Streams[i]);
                }
            }
            difference.Pop();
        }

		/// <summary>
		/// 	Create a new furnace bank input instance from the given structure.
		/// </summary>
		/// <param name="input">reference to structure containing the state of the furnace bank</param>
		public FurnaceBankInput(ref RFurnaceBankInput input)
		{
			// Initialise the scheduled values in SI (scheduled values are not recalculated by the model)
			_furnaceBankName = input.FurnaceBankName;
			_scheduledIsLPEnabled = input.IsLpEnabled;
			_scheduledEthaneExportRate = input.EthaneExportRate;
			_scheduledEthyeneProductionObjectiveFactor =
                UnitConverter.FromExistingInverse(Units.Unity.Orion, Units.Mass.Orion).
				Internal(input.EthyeneProductionObjectiveFactor);
			_scheduledEthyleneMassFlowrateMaximum = Units.MassFlowrate.Orion.Internal(input.EthyleneMassFlowrateMaximum);
			_scheduledLineupSelection = input.LineupSelection;
			_scheduledOutletPressure = Units.Pressure.Orion.Internal(input.OutletPressure);
			_scheduledPropaneExportRate = input.PropaneExportRate;
			_scheduledPropyleneMassFlowrateMaximum = Units.MassFlowrate.Orion.Internal(input.PropyleneMassFlowrateMaximum);
			_scheduledPropyleneProductionObjectiveFactor =
                UnitConverter.FromExistingInverse(Units.Unity.Orion, Units.Mass.Orion).
				Internal(input.PropyleneProductionObjectiveFactor);

            _currentSimulationTime = DateTime.FromOADate(input.CurrentSimulationTime);

			// Copy the furnace data into the internal array
            _furnaces = new FurnaceInputCollection();
            for (int i = 0; i < input.NumberFurnaces; i++)
			{
				_furnaces.Add(new FurnaceInput(this, ref input.Furnaces[i]));
			}

            _inputStreams = new InputStreamCollection();
            for (int i = 0; i < input.NumberInputStreams; i++)
			{
				_inputStreams.Add(new InputStream(ref input.InputStreams[i]));
			}

        }
    }
}

/*
 * Holds one furnace's scheduled inputs, taken from an RFurnaceInput record and converted to
 * internal units, then resolves them into working "actual" values from the associated database
 * furnace, its furnace type and the line-up's regression set. CalculateInputData packs those
 * values and the inlet compositions into the Spyro list, where slots 0 to 9 are scalar inputs and
 * slots 10 to 137 hold the 128 compositions. AssociateDBFurnace and AssociateDBFurnaceLineUp must
 * come before CalculateInputData, because it reads the furnace type and the regression set.
 * Correlations must be set before NormaliseSpyroCompositions. Save writes control and steam ratio
 * back out, and Delta compares the scheduled values of two instances.
 */
namespace BelneLia.Ethylene.Furnace
{
    using BelneLia.Ethylene.Common;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Internal input for a furnace.
    /// </summary>
    public class FurnaceInput
    {
        /// <summary>
        /// The three control-parameter fields keep the suffix Raw because they stay in external
        /// units until CalculateInputData converts them with the regression's control unit set.
        /// Flow, temperature and coke thickness are converted in the constructor, and the
        /// steam/hydrocarbon and firing-efficiency values are stored as received.
        /// </summary>
        private double _scheduledControlParameterMaximumOverrideRaw = double.NaN;
        private double _scheduledControlParameterMinimumOverrideRaw = double.NaN;
        private double _scheduledControlParameterOverrideRaw = double.NaN;
        private double _scheduledCokeThickness = double.NaN;
        private double _scheduledFiringEfficiencyOverride = double.NaN;
        private double _scheduledInletTemperature = double.NaN;
        private double _scheduledMassFlowRate = double.NaN;
        private double _scheduledMassFlowRateMaximumOverride = double.NaN;
        private double _scheduledMassFlowRateMinimumOverride = double.NaN;
        private double _scheduledSteamHydrocarbonRatioMaximumOverride = double.NaN;
        private double _scheduledSteamHydrocarbonRatioMinimumOverride = double.NaN;
        private double _scheduledSteamHydrocarbonRatioOverride = double.NaN;
        private double _scheduledRecentTubeMetalTemperature = double.NaN;
        private double _dutyCost = double.NaN;
        /// <summary>
        /// The actual fields stay NaN until CalculateInputData runs with onlyCompositionChanged
        /// false, so their getters return NaN before that call.
        /// </summary>
        private double _actualFiringEfficiency = double.NaN;
        private double _actualMaximumFiredDuty = double.NaN;
        private double _actualMinimumFiredDuty = double.NaN;
        private double _actualLimitingTubeMetalTemperature = double.NaN;
        private double _actualMinimumMassFlowRate = double.NaN;
        private double _actualMaximumMassFlowRate = double.NaN;
        private double _actualMassFlowRate = double.NaN;
        private double _actualInletTemperature = double.NaN;
        private double _actualMinimumControl = double.NaN;
        private double _actualMaximumControl = double.NaN;
        private double _actualControl = double.NaN;
        private double _actualMinimumSteamHydrocarbonRatio = double.NaN;
        private double _actualMaximumSteamHydrocarbonRatio = double.NaN;
        private double _actualSteamHydrocarbonRatio = double.NaN;
        private double _actualCokeThickness = double.NaN;

        /// <summary>
        /// Bank this furnace was built for, stored as given by the constructor.
        /// </summary>
        private FurnaceBankInput _furnaceBankInput;
        private string _furnaceName;
        private FurnaceState _scheduledFurnaceState;
        private int _loadBalanceGroup;
        private bool _adjustTubeMetalTemperatureBias;
        private int _actualNumberOfCoils;
        private CorrelationFormulaSet _correlations;
        /// <summary>
        /// Spyro layout set by CalculateInputData: 0 constant 1.0, 1 flow per coil, 2
        /// steam/hydrocarbon ratio, 3 inlet temperature, 4 coke thickness, 5 hydrocarbon ratio of
        /// the compositions, 6 outlet pressure, 7 control, 8 and 9 derived, then 10 onward the
        /// compositions. It is null until the first full calculation.
        /// </summary>
        private List<double> _spyro;
        private SRFurnace _dbFurnace;
        private RegressionDataSet _dbRegression;
        private FurnaceLineUp _dbFurnaceLineUp;
        private CompositionCollection _inletCompositions;
        /// <summary>
        /// Unlike the actual fields this starts at zero, not NaN.
        /// </summary>
        private double _tubeMetalTemperatureBias;

        /// <summary>
        /// Initializes a new instance of the <see cref="FurnaceInput" /> class.
        /// </summary>
        public FurnaceInput(FurnaceBankInput furnaceBank, ref RFurnaceInput input)
        {
            this._furnaceBankInput = furnaceBank;
            this._inletCompositions = new CompositionCollection();
            // Pre-sizing to 128 NaN entries lets writes by index and the copy in
            // CalculateInputData address positions 0 to 127; a slot never written reaches Spyro as
            // NaN.
            for (int index = 0; index < 128; index++)
            {
                this._inletCompositions.Add(double.NaN);
            }

            this._furnaceName = input.FurnaceName;
            this._scheduledFurnaceState = input.FurnaceState;
            this._scheduledControlParameterMaximumOverrideRaw = input.ControlParameterMaximumOverride;
            this._scheduledControlParameterMinimumOverrideRaw = input.ControlParameterMinimumOverride;
            this._scheduledControlParameterOverrideRaw = input.ControlParameterOverride;
            // The check runs on the converted value, so a negative or NaN thickness becomes 0,
            // e.g. -0.2 gives 0.
            this._scheduledCokeThickness = Units.CokeThickness.Orion.Internal(input.CurrentCokeThickness);
            if (this._scheduledCokeThickness < 0 || double.IsNaN(this._scheduledCokeThickness))
            {
                this._scheduledCokeThickness = 0;
            }

            // Stored without unit conversion; zero means no override when OverrideDefault resolves
            // it.
            this._scheduledFiringEfficiencyOverride = input.FiringEfficiencyOverride;
            this._scheduledInletTemperature = Units.Temperature.Orion.Internal(input.InletTemperature);
            this._scheduledMassFlowRate = Units.MassFlowrate.Orion.Internal(input.MassFlowRate);
            this._scheduledMassFlowRateMaximumOverride = Units.MassFlowrate.Orion.Internal(input.MassFlowRateMaximumOverride);
            this._scheduledMassFlowRateMinimumOverride = Units.MassFlowrate.Orion.Internal(input.MassFlowRateMinimumOverride);
            this._scheduledSteamHydrocarbonRatioMaximumOverride = input.SteamHydrocarbonRatioMaximumOverride;
            this._scheduledSteamHydrocarbonRatioMinimumOverride = input.SteamHydrocarbonRatioMinimumOverride;
            this._scheduledSteamHydrocarbonRatioOverride = input.SteamHydrocarbonRatioOverride;
            this._scheduledRecentTubeMetalTemperature = Units.Temperature.Orion.Internal(input.TubeMetalTemperature);
            // The cost factor is converted with a converter built by FromExistingInverse from the
            // dimensionless and duty unit sets, not with the plain duty converter.
            this._dutyCost = UnitConverter.FromExistingInverse(Units.Unity.Orion, Units.Duty.Orion).Internal(input.DutyCostFactor);
        }

        /// <summary>
        /// Gets the furnace name for this furnace.
        /// </summary>
        public string FurnaceName
        {
            get { return this._furnaceName; }
        }

        /// <summary>
        /// Gets the furnace bank.
        /// </summary>
        public FurnaceBankInput FurnaceBank
        {
            get { return this._furnaceBankInput; }
        }

        /// <summary>
        /// Gets the state of the furnace.
        /// </summary>
        public BelneLia.Ethylene.Furnace.FurnaceState FurnaceState
        {
            get { return this._scheduledFurnaceState; }
        }

        /// <summary>
        /// Gets the number of coils.
        /// </summary>
        public int NumberOfCoils
        {
            // Zero until a full CalculateInputData copies it from the database furnace.
            get { return this._actualNumberOfCoils; }
        }

        /// <summary>
        /// Gets or sets the coke thickness.
        /// </summary>
        public double CokeThickness
        {
            // Setting this does not touch Spyro slot 4, and the next full CalculateInputData
            // resets it to the scheduled thickness.
            get { return this._actualCokeThickness; }
            set { this._actualCokeThickness = value; }
        }

        /// <summary>
        /// Gets the scheduled coke thickness.
        /// </summary>
        public double ScheduledCokeThickness
        {
            get { return this._scheduledCokeThickness; }
        }

        /// <summary>
        /// Gets the duty cost.
        /// </summary>
        public double DutyCost
        {
            get { return this._dutyCost; }
        }

        /// <summary>
        /// Gets or sets the load balance group.
        /// </summary>
        public int LoadBalanceGroup
        {
            get { return this._loadBalanceGroup; }
            set { this._loadBalanceGroup = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [adjust tube metal temperature bias].
        /// </summary>
        public bool AdjustTubeMetalTemperatureBias
        {
            get { return this._adjustTubeMetalTemperatureBias; }
            set { this._adjustTubeMetalTemperatureBias = value; }
        }

        /// <summary>
        /// Gets the minimum flow.
        /// </summary>
        public double MinimumFlow
        {
            get { return this._actualMinimumMassFlowRate; }
        }

        /// <summary>
        /// Gets the maximum flow.
        /// </summary>
        public double MaximumFlow
        {
            get { return this._actualMaximumMassFlowRate; }
        }

        /// <summary>
        /// Gets the minimum control.
        /// </summary>
        public double MinimumControl
        {
            get { return this._actualMinimumControl; }
        }

        /// <summary>
        /// Gets the maximum control.
        /// </summary>
        public double MaximumControl
        {
            get { return this._actualMaximumControl; }
        }

        /// <summary>
        /// Gets the minimum steam hydrocarbon.
        /// </summary>
        public double MinimumSteamHydrocarbon
        {
            get { return this._actualMinimumSteamHydrocarbonRatio; }
        }

        /// <summary>
        /// Gets the maximum steam hydrocarbon.
        /// </summary>
        public double MaximumSteamHydrocarbon
        {
            get { return this._actualMaximumSteamHydrocarbonRatio; }
        }

        /// <summary>
        /// Gets the minimum tube temperature.
        /// </summary>
        public double MinimumTubeTemperature
        {
            // A fixed constant, independent of the input record and the database data.
            get { return 773.15; }
        }

        /// <summary>
        /// Gets the recent tube metal temperature.
        /// </summary>
        public double RecentTubeMetalTemperature
        {
            // Only a scheduled value exists for this temperature; it has no actual counterpart and
            // goes into no Spyro slot.
            get { return this._scheduledRecentTubeMetalTemperature; }
        }

        /// <summary>
        /// Gets the limiting tube metal temperature.
        /// </summary>
        public double LimitingTubeMetalTemperature
        {
            get { return this._actualLimitingTubeMetalTemperature; }
        }

        /// <summary>
        /// Gets the minimum duty.
        /// </summary>
        public double MinimumDuty
        {
            get { return this._actualMinimumFiredDuty; }
        }

        /// <summary>
        /// Gets the maximum duty.
        /// </summary>
        public double MaximumDuty
        {
            get { return this._actualMaximumFiredDuty; }
        }

        /// <summary>
        /// Gets the scheduled mass flow rate.
        /// </summary>
        public double ScheduledMassFlowRate
        {
            // Stays at the input value when MassFlowRate is set.
            get { return this._scheduledMassFlowRate; }
        }

        /// <summary>
        /// Gets the firing efficiency.
        /// </summary>
        public double FiringEfficiency
        {
            get { return this._actualFiringEfficiency; }
        }

        /// <summary>
        /// Gets or sets the mass flow rate.
        /// </summary>
        public double MassFlowRate
        {
            // Setting this does not update Spyro slot 1 or the derived slots 8 and 9.
            get { return this._actualMassFlowRate; }
            set { this._actualMassFlowRate = value; }
        }

        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        public double Control
        {
            // Setting this does not update Spyro slot 7, and Save writes whatever value is here.
            get { return this._actualControl; }
            set { this._actualControl = value; }
        }

        /// <summary>
        /// Gets or sets the steam hydrocarbon ratio.
        /// </summary>
        public double SteamHydrocarbonRatio
        {
            // Setting this does not update Spyro slot 2, and Save writes it unconverted.
            get { return this._actualSteamHydrocarbonRatio; }
            set { this._actualSteamHydrocarbonRatio = value; }
        }

        /// <summary>
        /// Gets or sets the tube metal temperature bias.
        /// </summary>
        public double TubeMetalTemperatureBias
        {
            get { return this._tubeMetalTemperatureBias; }
            set { this._tubeMetalTemperatureBias = value; }
        }

        /// <summary>
        /// Gets a list of the compositions.
        /// </summary>
        public CompositionCollection InletCompositions
        {
            // Returns the live collection, so writes through it are what the next
            // CalculateInputData copies into Spyro.
            get { return this._inletCompositions; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool IsRunning
        {
            get
            {
                // Only OnLine and EndOfRun count as running; every other state returns false. This
                // gates NormaliseSpyroCompositions, Save and the field checks in Delta.
                switch (this._scheduledFurnaceState)
                {
                    case FurnaceState.OnLine:
                    case FurnaceState.EndOfRun:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Logs the feed composition.
        /// </summary>
        public void LogFeedComposition(IMessage log)
        {
            StringBuilder text = new StringBuilder();

            // Builds one line such as "name : A=1.5 B=0" using the current culture, so the decimal
            // separator follows the machine settings. Composition values are read at the same
            // positions as the names list.
            text.Append(this.FurnaceName + " :");
            for (int baby = 0; baby < FurnaceSupport.CompositionNames.Count; baby++)
            {
                text.Append(" " + FurnaceSupport.CompositionNames[baby] + "=" + this.InletCompositions[baby].ToString(System.Globalization.CultureInfo.CurrentCulture));
            }

            // Written at Trace level as a single message.
            log.Log(MessageType.Trace, text.ToString());
        }

        /// <summary>
        /// Gets or sets the correlations.
        /// </summary>
        public CorrelationFormulaSet Correlations
        {
            get { return this._correlations; }
            set { this._correlations = value; }
        }

        /// <summary>
        /// Gets the raw SPYRO inputs.
        /// </summary>
        public List<double> Spyro
        {
            // Null before the first full CalculateInputData.
            get { return this._spyro; }
        }

        /// <summary>
        /// Gets the db furnace.
        /// </summary>
        public SRFurnace DBFurnace
        {
            get { return this._dbFurnace; }
        }

        /// <summary>
        /// Gets the db furnace lineup.
        /// </summary>
        public FurnaceLineUp DBFurnaceLineup
        {
            get { return this._dbFurnaceLineUp; }
        }

        /// <summary>
        /// Gets the db regression.
        /// </summary>
        public RegressionDataSet DBRegression
        {
            get { return this._dbRegression; }
        }

        /// <summary>
        /// Overrides the default.
        /// </summary>
        private static double OverrideDefault(double overrideValue, double defaultValue)
        {
            // Zero means no override. For example, an override of 0.0 with a default of 0.85
            // returns 0.85, while 0.9 returns 0.9. A NaN override is not equal to zero, so it is
            // returned in place of the default.
            if (overrideValue != 0.0)
            {
                return overrideValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Overrides the default.
        /// </summary>
        private static double OverrideDefault(double overrideValue, double defaultValue, UnitSet overrideUnits)
        {
            // Only a non-zero override is converted from external units through overrideUnits; the
            // default is returned unchanged. For example, override 0 returns the regression
            // minimum as given.
            if (overrideValue != 0.0)
            {
                return overrideUnits.Orion.Internal(overrideValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Associates the db furnace.
        /// </summary>
        public void AssociateDBFurnace(SRFurnace dbFurnace)
        {
            // Stored without checks; CalculateInputData reads its Type and furnace data, so this
            // must run first.
            this._dbFurnace = dbFurnace;
        }

        /// <summary>
        /// Associates the db furnace line up.
        /// </summary>
        public void AssociateDBFurnaceLineUp(FurnaceLineUp dbFurnaceLineUp)
        {
            this._dbFurnaceLineUp = dbFurnaceLineUp;
            // A null line-up leaves _dbRegression as it was, either null or the set from an
            // earlier line-up.
            if (this._dbFurnaceLineUp != null)
            {
                this._dbRegression = this._dbFurnaceLineUp.GetRegressionSet();
            }
        }

        /// <summary>
        /// Normalises the spyro compositions.
        /// </summary>
        public void NormaliseSpyroCompositions()
        {
            // A furnace that is not running keeps its Spyro values untouched.
            if (!this.IsRunning)
            {
                return;
            }

            double checkSum = 0;
            // n counts 128 entries while index starts at 10, so this walks the composition slots
            // 10 to 137. Components that the correlations do not use are zeroed, so they add
            // nothing to the sum.
            for (int n = 0, index = 10; n < 128; n++, index++)
            {
                if (this._correlations.IsUsed(index))
                {
                    checkSum += this._spyro[index];
                }
                else
                {
                    this._spyro[index] = 0.0;
                }
            }

            // When the sum is zero the factor stays 0, and the scaling below zeroes every
            // composition slot.
            if (checkSum > 0.0)
            {
                checkSum = 100.0 / checkSum;
            }

            // Scales the used components to total 100. For example, a used sum of 50 gives a
            // factor of 2, so a component at 20 becomes 40.
            for (int n = 0; n < 128; n++)
            {
                this._spyro[10 + n] *= checkSum;
            }
        }

        /// <summary>
        /// Calculates the input data.
        /// </summary>
        public void CalculateInputData(
            double outletPressure, 
            bool onlyCompositionChanged)
        {
            // Read before the branch, so the database furnace is needed even for composition-only
            // calls.
            FurnaceType furnaceType = this._dbFurnace.Type;

            // A full calculation replaces Spyro with a new NaN-filled list sized by
            // StandardFurnaceInputs. A composition-only call reuses the existing list, so it needs
            // an earlier full call.
            if (!onlyCompositionChanged)
            {
                this._spyro = new List<double>();
                for (int n = 0; n < FurnaceSupport.StandardFurnaceInputs.Count; n++)
                {
                    this._spyro.Add(double.NaN);
                }
            }

            // Composition n goes to slot 10 + n, and this is repeated on every call.
            for (int n = 0, spyroIndex = 10; n < 128; n++, spyroIndex++)
            {
                this._spyro[spyroIndex] = this.InletCompositions[n];
            }

            if (!onlyCompositionChanged)
            {
                this._actualNumberOfCoils = this._dbFurnace.NumberOfCoils;
               
                // Each actual value is the scheduled override when non-zero, otherwise the
                // database or furnace-type default.
                this._actualFiringEfficiency = FurnaceInput.OverrideDefault(this._scheduledFiringEfficiencyOverride, this._dbFurnace.FiringEfficiency);
                this._actualMinimumFiredDuty = this._dbFurnace.MinFiredDuty;
                this._actualMaximumFiredDuty = this._dbFurnace.MaxFiredDuty;
                this._actualLimitingTubeMetalTemperature = this._dbFurnace.MaxTmt;
                this._actualMinimumMassFlowRate = FurnaceInput.OverrideDefault(this._scheduledMassFlowRateMinimumOverride, furnaceType.MinFlowrate);
                // The default maximum flow depends on state: EndOfRun uses EndOfLifeFlowrate,
                // every other state uses MaxFlowrate.
                this._actualMaximumMassFlowRate = FurnaceInput.OverrideDefault(this._scheduledMassFlowRateMaximumOverride, this._scheduledFurnaceState == FurnaceState.EndOfRun ? furnaceType.EndOfLifeFlowrate : furnaceType.MaxFlowrate);
                // Actual flow is the scheduled flow as is, with no override or clamping against
                // the minimum and maximum.
                this._actualMassFlowRate = this._scheduledMassFlowRate;
                // A scheduled inlet temperature of zero falls back to the furnace type's default.
                this._actualInletTemperature = FurnaceInput.OverrideDefault(this._scheduledInletTemperature, furnaceType.DefaultCITemp);
                // These three need _dbRegression, so a line-up must have been associated. Their
                // raw overrides are converted with the regression's control unit set, while the
                // regression defaults are used unconverted.
                this._actualMinimumControl = FurnaceInput.OverrideDefault(this._scheduledControlParameterMinimumOverrideRaw, this._dbRegression.ControlMin, this._dbRegression.ControlFunction.UnitSet);
                this._actualMaximumControl = FurnaceInput.OverrideDefault(this._scheduledControlParameterMaximumOverrideRaw, this._dbRegression.ControlMax, this._dbRegression.ControlFunction.UnitSet);
                this._actualControl = FurnaceInput.OverrideDefault(this._scheduledControlParameterOverrideRaw, this._dbRegression.DefaultControlValue, this._dbRegression.ControlFunction.UnitSet);
                // The steam/hydrocarbon limits default to the furnace type values, while the ratio
                // itself defaults to the regression set.
                this._actualMinimumSteamHydrocarbonRatio = FurnaceInput.OverrideDefault(this._scheduledSteamHydrocarbonRatioMinimumOverride, furnaceType.MinSteamHC);
                this._actualMaximumSteamHydrocarbonRatio = FurnaceInput.OverrideDefault(this._scheduledSteamHydrocarbonRatioMaximumOverride, furnaceType.MaxSteamHC);
                this._actualSteamHydrocarbonRatio = FurnaceInput.OverrideDefault(this._scheduledSteamHydrocarbonRatioOverride, this._dbRegression.DefaultSteamHCRatio);
                
                // Resets the actual thickness to the scheduled one, discarding any value set
                // through CokeThickness.
                this._actualCokeThickness = this._scheduledCokeThickness;
                this._spyro[4] = this._actualCokeThickness;
                this._spyro[7] = this._actualControl;
                // Flow is split evenly over the coils. For example, 40 over 8 coils gives 5, and
                // zero coils gives infinity or NaN.
                this._spyro[1] = this._actualMassFlowRate / this._actualNumberOfCoils;
                this._spyro[2] = this._actualSteamHydrocarbonRatio;
                this._spyro[0] = 1.0;
                this._spyro[3] = this._actualInletTemperature;
                this._spyro[6] = outletPressure;
                // Runs after slots 1 and 2 are filled, because the derived slots are computed from
                // them.
                this.CalculateDerivedInputs();
            }   

            // Recomputed on every call, including composition-only ones, from the current inlet
            // compositions.
            this._spyro[5] = FurnaceSupport.CalculateHCRatio(this._inletCompositions);
        }

        /// <summary>
        /// Calculates the derived inputs.
        /// </summary>
        public void CalculateDerivedInputs()
        {
            // Slot 8 is flow per coil times one plus the steam ratio, and slot 9 is its
            // reciprocal. For example, 5 × (1 + 0.5) = 7.5 and 1 / 7.5 ≈ 0.133; a zero slot 8
            // makes slot 9 infinite.
            this._spyro[8] = this._spyro[1] * (1.0 + this._spyro[2]);
            this._spyro[9] = 1.0 / this._spyro[8];
        }

        /// <summary>
        /// Saves the specified output.
        /// </summary>
        public void Save(ref RFurnaceOutput output)
        {
            if (this.IsRunning)
            {
                // Control is converted back to external units with the regression's control unit
                // set. A furnace that is not running outputs zeros whatever its actual values are.
                output.Control = this._dbRegression.ControlFunction.UnitSet.Orion.External(this._actualControl);
                output.SteamHydrocarbonRatio = this._actualSteamHydrocarbonRatio;
            }
            else
            {
                output.Control = 0;
                output.SteamHydrocarbonRatio = 0;
            }
        }

        /// <summary>
        /// Checks the specified furnace input against this one looking for difference.
        /// </summary>
        /// <param name="difference">The difference.</param>
        /// <param name="compare">The compare.</param>
        public void Delta(Delta difference, FurnaceInput compare)
        {
            // Both arguments are required, and a null one throws before any check is recorded.
            if (difference == null)
            {
                throw new ArgumentNullException("difference");
            }

            if (compare == null)
            {
                throw new ArgumentNullException("compare");
            }

            // Pushes the furnace name as the scope for the checks below; Pop closes it. The name
            // is compared whatever the state.
            difference.Push(this._furnaceName);
            difference.Check(compare._furnaceName, this._furnaceName, "furnaceName");
            // Fields are compared only when this instance is running; the state of compare is not
            // consulted. The numbers passed with the correlations are the Spyro slots the values
            // feed: 7 control, 4 coke thickness, 3 inlet temperature, 1 flow and 2 steam ratio.
            if (this.IsRunning)
            {
                difference.Check(compare._scheduledControlParameterMaximumOverrideRaw, this._scheduledControlParameterMaximumOverrideRaw, this._correlations, 7, "scheduledControlParameterMaximumOverrideRaw");
                difference.Check(compare._scheduledControlParameterMinimumOverrideRaw, this._scheduledControlParameterMinimumOverrideRaw, this._correlations, 7, "scheduledControlParameterMinimumOverrideRaw");
                difference.Check(compare._scheduledControlParameterOverrideRaw, this._scheduledControlParameterOverrideRaw, this._correlations, 7, "scheduledControlParameterOverrideRaw");
                difference.Check(compare._scheduledCokeThickness, this._scheduledCokeThickness, this._correlations, 4, "scheduledCokeThickness");
                difference.Check(compare._scheduledFiringEfficiencyOverride, this._scheduledFiringEfficiencyOverride, "scheduledFiringEfficiencyOverride");
                difference.Check(compare._scheduledInletTemperature, this._scheduledInletTemperature, this._correlations, 3, "scheduledInletTemperature");
                difference.Check(compare._scheduledMassFlowRate, this._scheduledMassFlowRate, this._correlations, 1, "scheduledMassFlowRate");
                difference.Check(compare._scheduledMassFlowRateMaximumOverride, this._scheduledMassFlowRateMaximumOverride, this._correlations, 1, "scheduledMassFlowRateMaximumOverride");
                difference.Check(compare._scheduledMassFlowRateMinimumOverride, this._scheduledMassFlowRateMinimumOverride, this._correlations, 1, "scheduledMassFlowRateMinimumOverride");
                difference.Check(compare._scheduledSteamHydrocarbonRatioMaximumOverride, this._scheduledSteamHydrocarbonRatioMaximumOverride, this._correlations, 2, "scheduledSteamHydrocarbonRatioMaximumOverride");
                difference.Check(compare._scheduledSteamHydrocarbonRatioMinimumOverride, this._scheduledSteamHydrocarbonRatioMinimumOverride, this._correlations, 2, "scheduledSteamHydrocarbonRatioMinimumOverride");
                difference.Check(compare._scheduledSteamHydrocarbonRatioOverride, this._scheduledSteamHydrocarbonRatioOverride, this._correlations, 2, "scheduledSteamHydrocarbonRatioOverride");
                // Firing efficiency and tube metal temperature are checked without a correlation
                // slot, as neither is written to Spyro by its own field.
                difference.Check(compare._scheduledRecentTubeMetalTemperature, this._scheduledRecentTubeMetalTemperature, "scheduledRecentTubeMetalTemperature");
            }

            // Balances the Push above, on both the running and not-running paths.
            difference.Pop();
        }
    }
}

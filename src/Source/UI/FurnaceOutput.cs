/*
 * Holds one furnace's calculated results in a list of standard output values that the calculation
 * fills by index. Named properties read fixed positions of that list, and composition values start
 * at position 12. The constructor fills the list with NaN, one entry per
 * FurnaceSupport.StandardFurnaceOutputs, so any value not yet calculated reads as NaN. Save copies
 * the results into an RFurnaceOutput structure in external units, or writes zeros for a furnace
 * whose input is not running; FurnaceBankOutput.Save then overwrites the composition fields with
 * lumped values.
 */
using System;
using System.Collections.Generic;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// <para>FurnaceOutput returns the outlet conditions based upon the FurnaceInput and the calculation of Spyro.</para>
    /// </summary>
    public class FurnaceOutput
    {
        /// <summary>
        /// The input this output was built from; Save reads IsRunning from it, and FiredDuty reads
        /// NumberOfCoils and FiringEfficiency.
        /// </summary>
        private FurnaceInput _input;
        private double _massFlowRate;
        private double _estimatedTimeToNextDecokeRate;
        /// <summary>
        /// Starts as NaN until set through CokeThicknessAtLimitTubeMetalTemperature; Save does not
        /// write it out.
        /// </summary>
        private double _actualCokeThicknessAtMaximumTMT = double.NaN;
		private double _initialCokeThickness;
        private String _furnaceName;

        public double CoilOutletTemperature
        {
            get { return _spyro[3]; }
        }

        private List<double> _spyro;

        public List<double> Spyro
        {
            get { return _spyro; }
        }

		/// <summary>
		/// Index 0 is the first composition, held at _spyro[12]; Lump reaches the same entry
		/// through a CompositionIndex of 1.
		/// </summary>
		public double Composition(int index)
		{
			return _spyro[12 + index];
		}

        public double EstimatedTimeToNextDecokeRate
        {
            get { return _estimatedTimeToNextDecokeRate; }
            set { _estimatedTimeToNextDecokeRate = value; }
        }

        public double MaximumCokingRate
        {
            get { return _spyro[8]; }
        }
        /// <summary>
        /// This property returns the value calculated with the pyband cle
        /// </summary>
        public double CokeThicknessAtLimitTubeMetalTemperature
        {
            get { return _actualCokeThicknessAtMaximumTMT; }
            set { _actualCokeThicknessAtMaximumTMT = value; }
        }

        public double InitialCokeThickness
        {
            get { return _initialCokeThickness; }
            set { _initialCokeThickness = value; }
        }

        public double MaximumTubeMetalTemperature
        {
            get { return _spyro[1]; }
        }

        public double PressureDropAcrossCoil
        {
            get { return _spyro[5]; }
        }

        public double PressureDropInTransferLine
        {
            get { return _spyro[10]; }
        }

        public double CoilDuty
        {
            get { return _spyro[2]; }
        }

        /// <summary>
        /// Scales one coil's duty by the coil count and divides by the firing efficiency: a coil
        /// duty of 2.0 with 4 coils and an efficiency of 0.8 gives 2.0 × 4 / 0.8 = 10.0.
        /// </summary>
        public double FiredDuty
        {
            // Return total firing duty including all coils
            get { return this.CoilDuty * _input.NumberOfCoils / _input.FiringEfficiency; }
        }

        public double TransferLineOutletTemperature
        {
            get { return _spyro[4]; }
        }

        public FurnaceOutput(FurnaceInput input)
        {
            _furnaceName = input.FurnaceName;
            _initialCokeThickness = input.CokeThickness;
            _input = input;
            // One NaN per standard output, giving the list the length that Spyro and the
            // fixed-position getters index into.
            _spyro = new List<double>();
            for (int i = 0; i < FurnaceSupport.StandardFurnaceOutputs.Count; i++)
            {
                _spyro.Add(Double.NaN);
            }
        }

        public double MassFlowRate
        {
            get { return _massFlowRate; }
            set { _massFlowRate = value; }
        }

        public void Save(ref RFurnaceOutput output)
        {
            // Running status comes from the input, not from MassFlowRate.
            if (_input.IsRunning)
            {
                output.CoilOutletTemperature = Units.Temperature.Orion.External(CoilOutletTemperature);

                output.Compositions = new double[128];

                ComponentList lumpingList = ComponentList.LumpingList;

                // NumberCompositions is set to the lumping-list length while the loop copies
                // CompositionNames.Count raw values; when called from FurnaceBankOutput.Save, both
                // are replaced afterwards by lumped values.
                output.NumberCompositions = lumpingList.Components.Count;
                
                for (int i = 0; i < FurnaceSupport.CompositionNames.Count; i++)
                {
                    output.Compositions[i] = Spyro[12 + i];
                }

                for (int i = FurnaceSupport.CompositionNames.Count; i < 128; i++)
                {
                    output.Compositions[i] = 0.0;
                }

                // Severity is the ratio of the C3H6 to the C2H4 composition entry, for example
                // 0.15 / 0.30 = 0.5.
                output.Severity = output.Compositions[FurnaceSupport.CompositionNames.IndexOf("C3H6")] / output.Compositions[FurnaceSupport.CompositionNames.IndexOf("C2H4")];
                output.EstimatedTimeToNextDecokeRate = Units.DecokeTime.Orion.External(_estimatedTimeToNextDecokeRate);
                output.FurnaceName = _furnaceName;
                // Each value goes through its quantity's converter from internal to external
                // units, and FiredDuty is written as TotalDuty.
                output.MassFlowRate = Units.MassFlowrate.Orion.External(MassFlowRate);
                output.MaximumCokingRate = Units.CokingRate.Orion.External(MaximumCokingRate);
                output.MaximumTubeMetalTemperature = Units.Temperature.Orion.External(MaximumTubeMetalTemperature);
                output.PressureDropAcrossCoil = Units.PressureDrop.Orion.External(PressureDropAcrossCoil);
                output.PressureDropInTransferLine = Units.PressureDrop.Orion.External(PressureDropInTransferLine);
                output.TotalDuty = Units.Duty.Orion.External(FiredDuty);
                output.TransferLineOutletTemperature = Units.Temperature.Orion.External(TransferLineOutletTemperature);
                output.InitialCokeThickness = Units.CokeThickness.Orion.External(_initialCokeThickness);
            }
            else
            {
                // A furnace that is not running reports zeros everywhere and a NumberCompositions
                // of 0, but keeps its name in the slot.
                output.CoilOutletTemperature = 0.0;

                output.Compositions = new double[128];
				
                output.NumberCompositions = 0;

				for (int i = 0; i < 128; i++)
                {
                    output.Compositions[i] = 0.0;
                }

                output.Severity = 0.0;
                output.EstimatedTimeToNextDecokeRate = 0.0;
                output.FurnaceName = _furnaceName;
                output.MassFlowRate = 0.0;
                output.MaximumCokingRate = 0.0;
                output.MaximumTubeMetalTemperature = 0.0;
                output.PressureDropAcrossCoil = 0.0;
                output.PressureDropInTransferLine = 0.0;
                output.TotalDuty = 0.0;
                output.TransferLineOutletTemperature = 0.0;
                output.InitialCokeThickness = 0.0;
            }
        }
    }
}

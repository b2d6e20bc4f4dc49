namespace BelneLia.Ethylene.Furnace
{
    using BelneLia.Ethylene.Common;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The names and indices of the SPYRO regression inputs and outputs, and feed helpers.
    /// </summary>
    public static class FurnaceSupport
    {
        /// <summary>
        /// Index of the flow per coil input.
        /// </summary>
        public const int TubeFlowInput = 1;

        /// <summary>
        /// Index of the steam to hydrocarbon ratio input.
        /// </summary>
        public const int SteamHydrocarbonRatioInput = 2;

        /// <summary>
        /// Index of the control (coil outlet temperature set point) input.
        /// </summary>
        public const int ControlInput = 7;

        /// <summary>
        /// Index of the first feed component input.
        /// </summary>
        public const int ExistingFeedstockBase = 10;

        /// <summary>
        /// Number of components in a composition.
        /// </summary>
        public const int MaximumComponents = 128;

        /// <summary>
        /// Index of the maximum tube metal temperature output.
        /// </summary>
        public const int TubeMetalTemperatureOutput = 1;

        /// <summary>
        /// Index of the first component output.
        /// </summary>
        public const int CompositionOutput = 12;

        /// <summary>
        /// Index in the input limits of the coke thickness, whose maximum is the coke limit.
        /// </summary>
        public const int CokeThicknessOutput = 4;

        /// <summary>
        /// Name of the steam component.
        /// </summary>
        public const string CompositionSteam = "H2O";

        /// <summary>
        /// The inputs that precede the components.
        /// </summary>
        private static readonly string[] FixedInputNames = new string[]
        {
            "Constant", "FlowPerCoil", "SteamRatio", "InletTemperature", "CokeThickness",
            "HCRatio", "OutletPressure", "Control", "TotalFlow", "ResTime"
        };

        /// <summary>
        /// The outputs that precede the components.
        /// </summary>
        private static readonly string[] FixedOutputNames = new string[]
        {
            "Conversion", "TMT", "CoilDuty", "COT", "TLEOutletTemperature", "CoilPressureDrop",
            "CoilOutletPressure", "ResidenceTime", "CokingRate", "Severity", "TLEPressureDrop", "RunLength"
        };

        private static readonly List<string> _compositionNames;
        private static readonly List<string> _fixedOutputs;
        private static readonly List<string> _standardFurnaceInputs;
        private static readonly List<string> _standardFurnaceOutputs;
        private static readonly int[] _carbonAtoms;
        private static readonly int[] _hydrogenAtoms;

        /// <summary>
        /// Builds the name lists from the plant database's component list.
        /// </summary>
        static FurnaceSupport()
        {
            _compositionNames = new List<string>();
            _carbonAtoms = new int[MaximumComponents];
            _hydrogenAtoms = new int[MaximumComponents];
            for (int n = 0; n < MaximumComponents; n++)
            {
                string name = ComponentList.GetSpyroComponent(n + 1).Component;
                _compositionNames.Add(name);
                CountAtoms(name, out _carbonAtoms[n], out _hydrogenAtoms[n]);
            }

            _fixedOutputs = new List<string>(FixedOutputNames);

            _standardFurnaceInputs = new List<string>(FixedInputNames);
            _standardFurnaceInputs.AddRange(_compositionNames);

            _standardFurnaceOutputs = new List<string>(_fixedOutputs);
            _standardFurnaceOutputs.AddRange(_compositionNames);
        }

        /// <summary>
        /// Gets the 128 component names, in composition order.
        /// </summary>
        public static List<string> CompositionNames
        {
            get { return _compositionNames; }
        }

        /// <summary>
        /// Gets the 12 outputs that precede the components.
        /// </summary>
        public static List<string> FixedOutputs
        {
            get { return _fixedOutputs; }
        }

        /// <summary>
        /// Gets the 138 regression input names: 10 operating inputs then the components.
        /// </summary>
        public static List<string> StandardFurnaceInputs
        {
            get { return _standardFurnaceInputs; }
        }

        /// <summary>
        /// Gets the 140 regression output names: the fixed outputs then the components.
        /// </summary>
        public static List<string> StandardFurnaceOutputs
        {
            get { return _standardFurnaceOutputs; }
        }

        /// <summary>
        /// Calculates the hydrogen to carbon atom ratio of a feed.
        /// </summary>
        /// <param name="compositions">The 128 component composition in wt%.</param>
        /// <returns>The H/C atom ratio of the hydrocarbons in the feed; NaN if there are none.</returns>
        public static double CalculateHCRatio(CompositionCollection compositions)
        {
            double carbon = 0.0;
            double hydrogen = 0.0;
            for (int n = 0; n < compositions.Count; n++)
            {
                if (_carbonAtoms[n] > 0 && _hydrogenAtoms[n] > 0 && compositions[n] != 0.0)
                {
                    double moles = compositions[n] / ComponentList.GetSpyroComponent(n + 1).MolecularWeight;
                    carbon += moles * _carbonAtoms[n];
                    hydrogen += moles * _hydrogenAtoms[n];
                }
            }

            if (carbon == 0.0)
            {
                return double.NaN;
            }

            return hydrogen / carbon;
        }

        /// <summary>
        /// Counts the carbon and hydrogen atoms of a hydrocarbon named by its formula, such as
        /// CH4, C2H4, NC4H10, IC8H18 or CC6H12; a leading N, I, C or A before a 'C' is a prefix.
        /// </summary>
        /// <param name="name">The component name.</param>
        /// <param name="carbon">The carbon atoms, 0 if the name is not a hydrocarbon formula.</param>
        /// <param name="hydrogen">The hydrogen atoms, 0 if the name is not a hydrocarbon formula.</param>
        private static void CountAtoms(string name, out int carbon, out int hydrogen)
        {
            carbon = 0;
            hydrogen = 0;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            int position = 0;
            if (name.Length > 1 && "NICA".IndexOf(name[0]) >= 0 && name[1] == 'C')
            {
                position = 1;
            }

            int foundCarbon = 0;
            int foundHydrogen = 0;
            while (position < name.Length)
            {
                char element = name[position++];
                int count = 0;
                int digits = 0;
                while (position < name.Length && char.IsDigit(name[position]))
                {
                    count = 10 * count + (name[position++] - '0');
                    digits++;
                }

                if (digits == 0)
                {
                    count = 1;
                }

                if (element == 'C')
                {
                    foundCarbon += count;
                }
                else if (element == 'H')
                {
                    foundHydrogen += count;
                }
                else
                {
                    // Another element or character: not a hydrocarbon formula.
                    return;
                }
            }

            carbon = foundCarbon;
            hydrogen = foundHydrogen;
        }
    }
}

using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// A furnace bank as the host schedules it (host units).
    /// </summary>
    public struct RFurnaceBankInput
    {
        /// <summary>Name of the bank in the plant database.</summary>
        public string FurnaceBankName;
        /// <summary>Optimise the bank (true) or follow the schedule.</summary>
        public bool IsLpEnabled;
        /// <summary>Fraction of the ethane made that is exported.</summary>
        public double EthaneExportRate;
        /// <summary>Value of ethylene per mass.</summary>
        public double EthyeneProductionObjectiveFactor;
        /// <summary>Maximum ethylene production.</summary>
        public double EthyleneMassFlowrateMaximum;
        /// <summary>Name of the lineup in use.</summary>
        public string LineupSelection;
        /// <summary>Coil outlet pressure.</summary>
        public double OutletPressure;
        /// <summary>Fraction of the propane made that is exported.</summary>
        public double PropaneExportRate;
        /// <summary>Maximum propylene production.</summary>
        public double PropyleneMassFlowrateMaximum;
        /// <summary>Value of propylene per mass.</summary>
        public double PropyleneProductionObjectiveFactor;
        /// <summary>Simulation time as an OLE automation date.</summary>
        public double CurrentSimulationTime;
        /// <summary>Number of furnaces used in <see cref="Furnaces"/>.</summary>
        public int NumberFurnaces;
        /// <summary>The furnaces.</summary>
        public RFurnaceInput[] Furnaces;
        /// <summary>Number of streams used in <see cref="InputStreams"/>.</summary>
        public int NumberInputStreams;
        /// <summary>The feed streams.</summary>
        public RFurnaceInputStream[] InputStreams;
    }

    /// <summary>
    /// A furnace as the host schedules it; a zero override means "not given".
    /// </summary>
    public struct RFurnaceInput
    {
        /// <summary>Name of the furnace in the plant database.</summary>
        public string FurnaceName;
        /// <summary>Scheduled state.</summary>
        public FurnaceState FurnaceState;
        /// <summary>Maximum control value override.</summary>
        public double ControlParameterMaximumOverride;
        /// <summary>Minimum control value override.</summary>
        public double ControlParameterMinimumOverride;
        /// <summary>Control value override.</summary>
        public double ControlParameterOverride;
        /// <summary>Current coke thickness.</summary>
        public double CurrentCokeThickness;
        /// <summary>Firing efficiency override.</summary>
        public double FiringEfficiencyOverride;
        /// <summary>Coil inlet temperature.</summary>
        public double InletTemperature;
        /// <summary>Scheduled hydrocarbon flow.</summary>
        public double MassFlowRate;
        /// <summary>Maximum flow override.</summary>
        public double MassFlowRateMaximumOverride;
        /// <summary>Minimum flow override.</summary>
        public double MassFlowRateMinimumOverride;
        /// <summary>Maximum steam ratio override.</summary>
        public double SteamHydrocarbonRatioMaximumOverride;
        /// <summary>Minimum steam ratio override.</summary>
        public double SteamHydrocarbonRatioMinimumOverride;
        /// <summary>Steam ratio override.</summary>
        public double SteamHydrocarbonRatioOverride;
        /// <summary>Recently measured tube metal temperature.</summary>
        public double TubeMetalTemperature;
        /// <summary>Cost per duty.</summary>
        public double DutyCostFactor;
    }

    /// <summary>
    /// A feed stream as the host schedules it.
    /// </summary>
    public struct RFurnaceInputStream
    {
        /// <summary>Name of the stream in the plant database.</summary>
        public string StreamName;
        /// <summary>Greater than zero when <see cref="Compositions"/> holds lumps.</summary>
        public int NumberCompositionLumps;
        /// <summary>Composition (wt%), 128 entries: components, or lumps first.</summary>
        public double[] Compositions;
        /// <summary>Scheduled flow.</summary>
        public double MassFlowRate;
        /// <summary>Minimum flow.</summary>
        public double MassFlowRateMinimum;
        /// <summary>Maximum flow.</summary>
        public double MassFlowRateMaximum;
        /// <summary>Cost per mass.</summary>
        public double FeedCostFactor;
    }

    /// <summary>
    /// The calculated bank, in host units.
    /// </summary>
    public struct RFurnaceBankOutput
    {
        /// <summary>Total hydrocarbon and steam flow.</summary>
        public double TotalMassFlowRate;
        /// <summary>Number of streams used.</summary>
        public int NumberInputStreams;
        /// <summary>Flow of each feed stream.</summary>
        public double[] InputStreamMassFlowRate;
        /// <summary>Number of lumped compositions used.</summary>
        public int NumberCompositions;
        /// <summary>Names of the lumps.</summary>
        public string[] LumpedCompositionNames;
        /// <summary>Lumped composition of the bank's effluent (fraction).</summary>
        public double[] TotalLumpedCompositions;
        /// <summary>Molecular weight of each lump.</summary>
        public double[] TotalLumpedMolecularWeights;
        /// <summary>Number of furnaces used.</summary>
        public int NumberFurnaces;
        /// <summary>The furnaces.</summary>
        public RFurnaceOutput[] Furnaces;
    }

    /// <summary>
    /// A calculated furnace, in host units.
    /// </summary>
    public struct RFurnaceOutput
    {
        /// <summary>Name of the furnace.</summary>
        public string FurnaceName;
        /// <summary>Hydrocarbon and steam flow.</summary>
        public double MassFlowRate;
        /// <summary>Control value.</summary>
        public double Control;
        /// <summary>Steam to hydrocarbon ratio.</summary>
        public double SteamHydrocarbonRatio;
        /// <summary>Coil outlet temperature.</summary>
        public double CoilOutletTemperature;
        /// <summary>Transfer line outlet temperature.</summary>
        public double TransferLineOutletTemperature;
        /// <summary>Maximum tube metal temperature.</summary>
        public double MaximumTubeMetalTemperature;
        /// <summary>Maximum coking rate.</summary>
        public double MaximumCokingRate;
        /// <summary>Coke thickness at the start.</summary>
        public double InitialCokeThickness;
        /// <summary>Estimated time to the next decoke.</summary>
        public double EstimatedTimeToNextDecokeRate;
        /// <summary>Pressure drop across the coil.</summary>
        public double PressureDropAcrossCoil;
        /// <summary>Pressure drop in the transfer line.</summary>
        public double PressureDropInTransferLine;
        /// <summary>Total fired duty.</summary>
        public double TotalDuty;
        /// <summary>Propylene to ethylene ratio.</summary>
        public double Severity;
        /// <summary>Number of compositions used.</summary>
        public int NumberCompositions;
        /// <summary>Effluent composition (lumped fractions).</summary>
        public double[] Compositions;
    }
}

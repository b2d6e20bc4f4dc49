namespace BelneLia.Ethylene.Furnace.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelneLia.Ethylene.Furnace.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AnalysisPass {
            get {
                return ResourceManager.GetString("AnalysisPass", resourceCulture);
            }
        }
        
        internal static string Checks {
            get {
                return ResourceManager.GetString("Checks", resourceCulture);
            }
        }
        
        internal static string ClampedVariables {
            get {
                return ResourceManager.GetString("ClampedVariables", resourceCulture);
            }
        }
        
        internal static string CompositionNegativeError {
            get {
                return ResourceManager.GetString("CompositionNegativeError", resourceCulture);
            }
        }
        
        internal static string CompositionNegativeWarning {
            get {
                return ResourceManager.GetString("CompositionNegativeWarning", resourceCulture);
            }
        }
        
        internal static string CompositionPositiveError {
            get {
                return ResourceManager.GetString("CompositionPositiveError", resourceCulture);
            }
        }
        
        internal static string CompositionPositiveWarning {
            get {
                return ResourceManager.GetString("CompositionPositiveWarning", resourceCulture);
            }
        }
        
        internal static string ConstantTermInObjective {
            get {
                return ResourceManager.GetString("ConstantTermInObjective", resourceCulture);
            }
        }
        
        internal static string DebrilateVariable {
            get {
                return ResourceManager.GetString("DebrilateVariable", resourceCulture);
            }
        }
        
        internal static string DecokeCalculationFailed {
            get {
                return ResourceManager.GetString("DecokeCalculationFailed", resourceCulture);
            }
        }
        
        internal static string DecokeCalculationWrong {
            get {
                return ResourceManager.GetString("DecokeCalculationWrong", resourceCulture);
            }
        }
        
        internal static string DecokeClamped {
            get {
                return ResourceManager.GetString("DecokeClamped", resourceCulture);
            }
        }
        
        internal static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        internal static string DefibrillateData {
            get {
                return ResourceManager.GetString("DefibrillateData", resourceCulture);
            }
        }
        
        internal static string DuplicateEquation {
            get {
                return ResourceManager.GetString("DuplicateEquation", resourceCulture);
            }
        }
        
        internal static string DuplicateVariable {
            get {
                return ResourceManager.GetString("DuplicateVariable", resourceCulture);
            }
        }
        
        internal static string Equation {
            get {
                return ResourceManager.GetString("Equation", resourceCulture);
            }
        }
        
        internal static string EquationCreatedNoRename {
            get {
                return ResourceManager.GetString("EquationCreatedNoRename", resourceCulture);
            }
        }
        
        internal static string EquationDefines {
            get {
                return ResourceManager.GetString("EquationDefines", resourceCulture);
            }
        }
        
        internal static string EquationOverspecified {
            get {
                return ResourceManager.GetString("EquationOverspecified", resourceCulture);
            }
        }
        
        internal static string Equations {
            get {
                return ResourceManager.GetString("Equations", resourceCulture);
            }
        }
        
        internal static string EquationsDefiningVariables {
            get {
                return ResourceManager.GetString("EquationsDefiningVariables", resourceCulture);
            }
        }
        
        internal static string EquationSetInInvalidState {
            get {
                return ResourceManager.GetString("EquationSetInInvalidState", resourceCulture);
            }
        }
        
        internal static string ErrorSolvingManifoldLP {
            get {
                return ResourceManager.GetString("ErrorSolvingManifoldLP", resourceCulture);
            }
        }
        
        internal static string EthaneExportHigh {
            get {
                return ResourceManager.GetString("EthaneExportHigh", resourceCulture);
            }
        }
        
        internal static string EthaneExportLow {
            get {
                return ResourceManager.GetString("EthaneExportLow", resourceCulture);
            }
        }
        
        internal static string FailedOnPenalties {
            get {
                return ResourceManager.GetString("FailedOnPenalties", resourceCulture);
            }
        }
        
        internal static string Fallback {
            get {
                return ResourceManager.GetString("Fallback", resourceCulture);
            }
        }
        
        internal static string FeedNormalisation {
            get {
                return ResourceManager.GetString("FeedNormalisation", resourceCulture);
            }
        }
        
        internal static string FixedVariables {
            get {
                return ResourceManager.GetString("FixedVariables", resourceCulture);
            }
        }
        
        internal static string Formula {
            get {
                return ResourceManager.GetString("Formula", resourceCulture);
            }
        }
        
        internal static string IndexOutOfRange {
            get {
                return ResourceManager.GetString("IndexOutOfRange", resourceCulture);
            }
        }
        
        internal static string InitialCokeThicknessWarning {
            get {
                return ResourceManager.GetString("InitialCokeThicknessWarning", resourceCulture);
            }
        }
        
        internal static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }
        
        internal static string InputHighWarning {
            get {
                return ResourceManager.GetString("InputHighWarning", resourceCulture);
            }
        }
        
        internal static string InputLowWarning {
            get {
                return ResourceManager.GetString("InputLowWarning", resourceCulture);
            }
        }
        
        internal static string Inputs {
            get {
                return ResourceManager.GetString("Inputs", resourceCulture);
            }
        }
        
        internal static string InputWrongFeed {
            get {
                return ResourceManager.GetString("InputWrongFeed", resourceCulture);
            }
        }
        
        internal static string Internal {
            get {
                return ResourceManager.GetString("Internal", resourceCulture);
            }
        }
        
        internal static string InvalidFurnace {
            get {
                return ResourceManager.GetString("InvalidFurnace", resourceCulture);
            }
        }
        
        internal static string InvalidFurnaceBank {
            get {
                return ResourceManager.GetString("InvalidFurnaceBank", resourceCulture);
            }
        }
        
        internal static string InvalidModifier {
            get {
                return ResourceManager.GetString("InvalidModifier", resourceCulture);
            }
        }
        
        internal static string InvalidNonLinearTermType {
            get {
                return ResourceManager.GetString("InvalidNonLinearTermType", resourceCulture);
            }
        }
        
        internal static string InvalidRegressionSet {
            get {
                return ResourceManager.GetString("InvalidRegressionSet", resourceCulture);
            }
        }
        
        internal static string InvalidStream {
            get {
                return ResourceManager.GetString("InvalidStream", resourceCulture);
            }
        }
        
        internal static string InvalidStreamComposition {
            get {
                return ResourceManager.GetString("InvalidStreamComposition", resourceCulture);
            }
        }
        
        internal static string LineupUnknown {
            get {
                return ResourceManager.GetString("LineupUnknown", resourceCulture);
            }
        }
        
        internal static string ManifoldFeed1 {
            get {
                return ResourceManager.GetString("ManifoldFeed1", resourceCulture);
            }
        }
        
        internal static string ManifoldFeed2 {
            get {
                return ResourceManager.GetString("ManifoldFeed2", resourceCulture);
            }
        }
        
        internal static string ManifoldLPDoesNotHaveASolution {
            get {
                return ResourceManager.GetString("ManifoldLPDoesNotHaveASolution", resourceCulture);
            }
        }
        
        internal static string ManifoldLPHasNotBeenSolved {
            get {
                return ResourceManager.GetString("ManifoldLPHasNotBeenSolved", resourceCulture);
            }
        }
        
        internal static string ManifoldLPSolutionIsNotBounded {
            get {
                return ResourceManager.GetString("ManifoldLPSolutionIsNotBounded", resourceCulture);
            }
        }
        
        internal static string ManifoldSplitMismatch {
            get {
                return ResourceManager.GetString("ManifoldSplitMismatch", resourceCulture);
            }
        }
        
        internal static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        internal static string Messages {
            get {
                return ResourceManager.GetString("Messages", resourceCulture);
            }
        }
        
        internal static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        internal static string MismatchedEquationType {
            get {
                return ResourceManager.GetString("MismatchedEquationType", resourceCulture);
            }
        }
        
        internal static string MultipleObjectiveEquations {
            get {
                return ResourceManager.GetString("MultipleObjectiveEquations", resourceCulture);
            }
        }
        
        internal static string NoCorrelation {
            get {
                return ResourceManager.GetString("NoCorrelation", resourceCulture);
            }
        }
        
        internal static string NoLPLowerBound {
            get {
                return ResourceManager.GetString("NoLPLowerBound", resourceCulture);
            }
        }
        
        internal static string NoLPUpperBound {
            get {
                return ResourceManager.GetString("NoLPUpperBound", resourceCulture);
            }
        }
        
        internal static string NormalisationHighError {
            get {
                return ResourceManager.GetString("NormalisationHighError", resourceCulture);
            }
        }
        
        internal static string NormalisationHighWarning {
            get {
                return ResourceManager.GetString("NormalisationHighWarning", resourceCulture);
            }
        }
        
        internal static string NormalisationLowError {
            get {
                return ResourceManager.GetString("NormalisationLowError", resourceCulture);
            }
        }
        
        internal static string NormalisationLowWarning {
            get {
                return ResourceManager.GetString("NormalisationLowWarning", resourceCulture);
            }
        }
        
        internal static string NoSolverForUpdate {
            get {
                return ResourceManager.GetString("NoSolverForUpdate", resourceCulture);
            }
        }
        
        internal static string NoSolverObjectPresent {
            get {
                return ResourceManager.GetString("NoSolverObjectPresent", resourceCulture);
            }
        }
        
        internal static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        internal static string OutputReused {
            get {
                return ResourceManager.GetString("OutputReused", resourceCulture);
            }
        }
        
        internal static string Outputs {
            get {
                return ResourceManager.GetString("Outputs", resourceCulture);
            }
        }
        
        internal static string OverspecifiedEquations {
            get {
                return ResourceManager.GetString("OverspecifiedEquations", resourceCulture);
            }
        }
        
        internal static string PenaltyVariable {
            get {
                return ResourceManager.GetString("PenaltyVariable", resourceCulture);
            }
        }
        
        internal static string PIMSInformation {
            get {
                return ResourceManager.GetString("PIMSInformation", resourceCulture);
            }
        }
        
        internal static string PredictionHighWarning {
            get {
                return ResourceManager.GetString("PredictionHighWarning", resourceCulture);
            }
        }
        
        internal static string PredictionLowWarning {
            get {
                return ResourceManager.GetString("PredictionLowWarning", resourceCulture);
            }
        }
        
        internal static string PropaneExportHigh {
            get {
                return ResourceManager.GetString("PropaneExportHigh", resourceCulture);
            }
        }
        
        internal static string PropaneExportLow {
            get {
                return ResourceManager.GetString("PropaneExportLow", resourceCulture);
            }
        }
        
        internal static string Pruned {
            get {
                return ResourceManager.GetString("Pruned", resourceCulture);
            }
        }
        
        internal static string Recalculating {
            get {
                return ResourceManager.GetString("Recalculating", resourceCulture);
            }
        }
        
        internal static string RegressionCrossTerm {
            get {
                return ResourceManager.GetString("RegressionCrossTerm", resourceCulture);
            }
        }
        
        internal static string Scale {
            get {
                return ResourceManager.GetString("Scale", resourceCulture);
            }
        }
        
        internal static string Scaling {
            get {
                return ResourceManager.GetString("Scaling", resourceCulture);
            }
        }
        
        internal static string Solution {
            get {
                return ResourceManager.GetString("Solution", resourceCulture);
            }
        }
        
        internal static string Solved {
            get {
                return ResourceManager.GetString("Solved", resourceCulture);
            }
        }
        
        internal static string StreamHighWarning {
            get {
                return ResourceManager.GetString("StreamHighWarning", resourceCulture);
            }
        }
        
        internal static string StreamLowWarning {
            get {
                return ResourceManager.GetString("StreamLowWarning", resourceCulture);
            }
        }
        
        internal static string StreamNormalisationHighError {
            get {
                return ResourceManager.GetString("StreamNormalisationHighError", resourceCulture);
            }
        }
        
        internal static string StreamNormalisationHighWarning {
            get {
                return ResourceManager.GetString("StreamNormalisationHighWarning", resourceCulture);
            }
        }
        
        internal static string StreamNormalisationLowError {
            get {
                return ResourceManager.GetString("StreamNormalisationLowError", resourceCulture);
            }
        }
        
        internal static string StreamNormalisationLowWarning {
            get {
                return ResourceManager.GetString("StreamNormalisationLowWarning", resourceCulture);
            }
        }
        
        internal static string TextBank {
            get {
                return ResourceManager.GetString("TextBank", resourceCulture);
            }
        }
        
        internal static string TextControl {
            get {
                return ResourceManager.GetString("TextControl", resourceCulture);
            }
        }
        
        internal static string TextDuty {
            get {
                return ResourceManager.GetString("TextDuty", resourceCulture);
            }
        }
        
        internal static string TextEthyleneProduction {
            get {
                return ResourceManager.GetString("TextEthyleneProduction", resourceCulture);
            }
        }
        
        internal static string TextFlowRate {
            get {
                return ResourceManager.GetString("TextFlowRate", resourceCulture);
            }
        }
        
        internal static string TextFurnace {
            get {
                return ResourceManager.GetString("TextFurnace", resourceCulture);
            }
        }
        
        internal static string TextPropyleneProduction {
            get {
                return ResourceManager.GetString("TextPropyleneProduction", resourceCulture);
            }
        }
        
        internal static string TextSteamHydrocarbon {
            get {
                return ResourceManager.GetString("TextSteamHydrocarbon", resourceCulture);
            }
        }
        
        internal static string TextStream {
            get {
                return ResourceManager.GetString("TextStream", resourceCulture);
            }
        }
        
        internal static string TextTubeTemperature {
            get {
                return ResourceManager.GetString("TextTubeTemperature", resourceCulture);
            }
        }
        
        internal static string TotalEquationSetContains {
            get {
                return ResourceManager.GetString("TotalEquationSetContains", resourceCulture);
            }
        }
        
        internal static string TubeMetalTemperatureBias {
            get {
                return ResourceManager.GetString("TubeMetalTemperatureBias", resourceCulture);
            }
        }
        
        internal static string UnknownEquation {
            get {
                return ResourceManager.GetString("UnknownEquation", resourceCulture);
            }
        }
        
        internal static string UnknownVariable {
            get {
                return ResourceManager.GetString("UnknownVariable", resourceCulture);
            }
        }
        
        internal static string Unmatched {
            get {
                return ResourceManager.GetString("Unmatched", resourceCulture);
            }
        }
        
        internal static string UnusedEquations {
            get {
                return ResourceManager.GetString("UnusedEquations", resourceCulture);
            }
        }
        
        internal static string UnusedVariables {
            get {
                return ResourceManager.GetString("UnusedVariables", resourceCulture);
            }
        }
        
        internal static string UsedIn {
            get {
                return ResourceManager.GetString("UsedIn", resourceCulture);
            }
        }
        
        internal static string Variable {
            get {
                return ResourceManager.GetString("Variable", resourceCulture);
            }
        }
        
        internal static string VariableCannotBeRenamed {
            get {
                return ResourceManager.GetString("VariableCannotBeRenamed", resourceCulture);
            }
        }
        
        internal static string Variables {
            get {
                return ResourceManager.GetString("Variables", resourceCulture);
            }
        }
        
        internal static string VariablesDefinedByEquation {
            get {
                return ResourceManager.GetString("VariablesDefinedByEquation", resourceCulture);
            }
        }
        
        internal static string VariablesSpecifiedByEquations {
            get {
                return ResourceManager.GetString("VariablesSpecifiedByEquations", resourceCulture);
            }
        }
        
        internal static string XlpModelTitle {
            get {
                return ResourceManager.GetString("XlpModelTitle", resourceCulture);
            }
        }
        
        internal static string XlpSolverIterationLimit {
            get {
                return ResourceManager.GetString("XlpSolverIterationLimit", resourceCulture);
            }
        }
        
        internal static string XlpSolverNlpError {
            get {
                return ResourceManager.GetString("XlpSolverNlpError", resourceCulture);
            }
        }
        
        internal static string XlpSolverNlpIterationLimit {
            get {
                return ResourceManager.GetString("XlpSolverNlpIterationLimit", resourceCulture);
            }
        }
        
        internal static string XlpSolverNlpNotFeasible {
            get {
                return ResourceManager.GetString("XlpSolverNlpNotFeasible", resourceCulture);
            }
        }
        
        internal static string XlpSolverNotBounded {
            get {
                return ResourceManager.GetString("XlpSolverNotBounded", resourceCulture);
            }
        }
        
        internal static string XlpSolverNotFeasible {
            get {
                return ResourceManager.GetString("XlpSolverNotFeasible", resourceCulture);
            }
        }
        
        internal static string XlpSolverReference {
            get {
                return ResourceManager.GetString("XlpSolverReference", resourceCulture);
            }
        }
        
        internal static string XlpSolverXprsLicence {
            get {
                return ResourceManager.GetString("XlpSolverXprsLicence", resourceCulture);
            }
        }
        
        internal static string XlpSolverXslpException {
            get {
                return ResourceManager.GetString("XlpSolverXslpException", resourceCulture);
            }
        }
        
        internal static string XlpSolverXslpException1 {
            get {
                return ResourceManager.GetString("XlpSolverXslpException1", resourceCulture);
            }
        }
        
        internal static string XlpSolverXslpFailed {
            get {
                return ResourceManager.GetString("XlpSolverXslpFailed", resourceCulture);
            }
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.ProcessTools.Rules;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// <see cref="LimitReviewControl" /> for the <see cref="Ethylene.Furnace.Furnace"/> application.
    /// </summary>
    public class FurnaceLimitReviewControl : LimitReviewControl
    {
        #region Private Fields

        /// <summary>
        /// The <see cref="FurnaceBankInput" /> to be checked.
        /// </summary>
        private FurnaceBankInput _inputBank;

        /// <summary>
        /// The <see cref="FurnaceBankOutput" /> to be checked.
        /// </summary>
        private FurnaceBankOutput _outputBank;

        /// <summary>
        /// The advice rule engine schema file.
        /// </summary>
        private String _fileSchema;

        /// <summary>
        /// The advice rule engine rules file.
        /// </summary>
        private String _fileRules;
        #endregion

        #region Infrastructure

        /// <summary>
        /// Initializes a new instance of the <see cref="FurnaceLimitReviewControl" /> class with
        /// the specified <paramref name="input" /> and <paramref name="output"/>.
        /// </summary>
        /// <param name="input">An instance of <see cref="FurnaceBankInput" />.</param>
        /// <param name="output">An instance of <see cref="FurnaceBankOutput" />.</param>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="input" /> cannot be <see langword="null"/>.
        /// </para>
        /// 	<para>-or-</para>
        /// 	<para><paramref name="output" /> cannot be <see langword="null"/>.
        /// </para>
        /// </exception>
        public FurnaceLimitReviewControl(FurnaceBankInput input, FurnaceBankOutput output)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (output == null) { throw new ArgumentNullException("output"); }
            #region Initialise the Advice Engine
            Assembly assembly = Assembly.GetExecutingAssembly();
            _fileSchema = Support.RelativeFile(assembly, "FurnaceLimits.Schema.Xml");
            _fileRules = Support.RelativeFile(assembly, "FurnaceLimits.Rules.Xml");
            #endregion
            // Store the input furnace configurations.
            _inputBank = input;
            // Store the output furnace results.
            _outputBank = output;
            #region Initialise the Base Class and Checker
            // Set the root element and attribute names.
            this.XmlRootElementName = "furnaceLimits";
            this.XmlRootAttributeName = "furnaceBank";
            this.XmlRootAttributeValue = _inputBank.FurnaceBankName;
            // Create the root element.
            XmlElement root = this.Document.CreateElement("FurnaceCheck");
            this.Document.AppendChild(root);
            // Create the first child element.
            XmlElement element = this.AddElement(root, "FurnaceBank");
            // Furnace Limits Checker.
            LimitCheck(element);
            #endregion
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Determines the ability to provide advice to the
        /// user to resolve data related issues.
        /// </summary>
        /// <returns><see langword="true" /> if the Advice Engine schema
        /// and rule files are present; otherwise, <see langword="false" />.
        /// </returns>
        /// <seealso cref="InitAdviceEngine(AdviceRuleEngine)"/>
        public override Boolean CanAdvise()
        {
            return File.Exists(_fileSchema) && File.Exists(_fileRules);
        }

        /// <summary>
        /// Initialise the properties of the advice rule engine.
        /// </summary>
        /// <param name="engine">The advice rule engine.</param>
        /// <exception cref="ArgumentNullException"><paramref name="engine" />
        /// cannot be <see langword="null"/>.</exception>
        /// <seealso cref="CanAdvise" />
        public override void InitAdviceEngine(AdviceRuleEngine engine)
        {
            if (engine == null) { throw new ArgumentNullException("engine"); }
            engine.Schema = new XPathDocument(_fileSchema).CreateNavigator();
            engine.Rules = new XPathDocument(_fileRules).CreateNavigator();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Check input and output limits.
        /// </summary>
        /// <param name="root">The root element to add lines to.</param>
        private void LimitCheck(XmlElement root)
        {
            this.ListView.BeginUpdate();
            try
            {
                // Initialise the total production.
                Double ethylene = 0.0;
                Double propylene = 0.0;
                // Update the title for easier identification.
                this.Text += " - " + _inputBank.FurnaceBankName;
                // Update the root element with the furnace bank name.
                this.AddElementValue(root, "FurnaceBankName", _inputBank.FurnaceBankName);
                // Enumerate the furnaces.
                for (Int32 index = 0; index < _inputBank.Furnaces.Count; index++)
                {
                    // Fetch the input and output furnace.
                    FurnaceInput furnaceInput = _inputBank.Furnaces[index];
                    FurnaceOutput furnaceOutput = _outputBank.Furnaces[index];
                    // Check only running furnaces.
                    if (furnaceInput.IsRunning)
                    {
                        // Create a new furnace element.
                        XmlElement furnace = this.AddElement(root, "Furnace");
                        // Update the furnace element with the furnace name and the furnace and control limits.
                        this.AddElementValue(furnace, "FurnaceName", furnaceInput.FurnaceName);
                        this.AddElementValue(furnace, "FurnaceType", furnaceInput.DBFurnace.IsRecycleFurnace ? "Recycle" : "Normal");
                        this.AddElementValue(furnace, "ControlType",
                            furnaceInput.DBRegression != null && furnaceInput.DBRegression.ControlFunction != null ?
                            furnaceInput.DBRegression.ControlFunction.Name : String.Empty);

                        this.CheckLimit(furnaceOutput.MaximumTubeMetalTemperature, 0.0f, furnaceInput.LimitingTubeMetalTemperature,
                            Properties.Resources.TextFurnace, furnaceInput.FurnaceName, Properties.Resources.TextTubeTemperature, Units.Temperature.Display,
                            furnace, "TubeTemperature");
                        this.CheckLimit(furnaceOutput.FiredDuty, furnaceInput.MinimumDuty, furnaceInput.MaximumDuty,
                            Properties.Resources.TextFurnace, furnaceInput.FurnaceName, Properties.Resources.TextDuty, Units.Duty.Display,
                            furnace, "Duty");
                        this.CheckLimit(furnaceInput.Control, furnaceInput.MinimumControl, furnaceInput.MaximumControl,
                            Properties.Resources.TextFurnace, furnaceInput.FurnaceName, Properties.Resources.TextControl,
                            furnaceInput.DBRegression != null && furnaceInput.DBRegression.ControlFunction != null ?
                            furnaceInput.DBRegression.ControlFunction.UnitSet.Display : Units.Unity.Display, furnace, "ControlValue");
                        this.CheckLimit(furnaceOutput.MassFlowRate / (1.0 + furnaceInput.SteamHydrocarbonRatio), furnaceInput.MinimumFlow, furnaceInput.MaximumFlow,
                            Properties.Resources.TextFurnace, furnaceInput.FurnaceName, Properties.Resources.TextFlowRate, Units.MassFlowrate.Display,
                            furnace, "FlowRate");
                        this.CheckLimit(furnaceInput.SteamHydrocarbonRatio, furnaceInput.MinimumSteamHydrocarbon, furnaceInput.MaximumSteamHydrocarbon,
                            Properties.Resources.TextFurnace, furnaceInput.FurnaceName, Properties.Resources.TextSteamHydrocarbon, Units.Unity.Display,
                            furnace, "SteamHydrocarbon");
                        ethylene += furnaceOutput.MassFlowRate * furnaceOutput.Composition(FurnaceSupport.CompositionNames.IndexOf("C2H4"));
                        propylene += furnaceOutput.MassFlowRate * furnaceOutput.Composition(FurnaceSupport.CompositionNames.IndexOf("C3H6"));
                        // Check the regression input limits.
                        CheckRegressionLimit(furnaceInput, furnace);
                    }
                }
                // Enumerate the feed streams.
                for (Int32 index = 0; index < _inputBank.Streams.Count; index++)
                {
                    // Create a new stream element.
                    XmlElement stream = this.AddElement(root, "Stream");
                    // Fetch the input stream.
                    InputStream inputStream = _inputBank.Streams[index];
                    // Update the stream element with the stream name and the stream limits.
                    this.AddElementValue(stream, "StreamName", inputStream.StreamName);
                    // Check the stream mass flow rate limit.
                    this.CheckLimit(_outputBank.InputStreamMassFlowRate[index], inputStream.MinimumMassFlowRate, inputStream.MaximumMassFlowRate,
                        Properties.Resources.TextStream, inputStream.StreamName, Properties.Resources.TextFlowRate, Units.MassFlowrate.Display,
                        stream, "FlowRate");
                }
                // Check the bank ethylene limit.
                this.CheckLimit(ethylene, 0, _inputBank.MaximumEthyleneMassFlowrate,
                    Properties.Resources.TextBank, _inputBank.FurnaceBankName, Properties.Resources.TextEthyleneProduction, Units.MassFlowrate.Display,
                    root, "EthyleneProduction");
                // Check the bank propylene limit.
                this.CheckLimit(propylene, 0, _inputBank.MaximumPropyleneMassFlowrate,
                    Properties.Resources.TextBank, _inputBank.FurnaceBankName, Properties.Resources.TextPropyleneProduction, Units.MassFlowrate.Display,
                    root, "PropyleneProduction");
            }
            finally
            {
                this.ListView.EndUpdate();
            }
            // Refresh the list.
            ListViewSupport.ResizeColumns(this.ListView, true);
        }

        /// <summary>
        /// Check regression input limits.
        /// </summary>
        /// <param name="input">The <see cref="FurnaceInput"/> to check.</param>
        /// <param name="root">The root element to add the lines to.</param>
        private void CheckRegressionLimit(FurnaceInput input, XmlElement root)
        {
            // Create element containers for composition and parameter data.
            XmlElement composition = this.AddElement(root, "Composition");
            XmlElement parameter = this.AddElement(root, "Parameter");
            // Enumerate through the Spyro inputs.
            for (Int32 index = 0; index < input.Spyro.Count; index++)
            {
                // Test if the input is present in the equation.
                if (input.Correlations.IsPresent[index])
                {
                    // Locate the minimum and maximum for this spyro parameter.
                    Double minimum = input.Correlations.Minimum[index];
                    Double maximum = input.Correlations.Maximum[index];
                    // Initialise the warning band.
                    Double range = maximum - minimum;
                    // Initialise the display unit.
                    UnitConverter unit = Units.Unity.Display;
                    // Check on data type.
                    XmlElement element;
                    if (index == 7)
                    {
                        // Use the process control units.
                        if (input.DBRegression != null && input.DBRegression.ControlFunction != null)
                        {
                            unit = input.DBRegression.ControlFunction.UnitSet.Display;
                        }
                        element = parameter;
                    }
                    else if (index < 10)
                    {
                        // Find the matching Spyro input/output name.
                        String name = input.Correlations.Inputs[index];
                        SpyroIOParam param = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, name);
                        if (param == null)
                        {
                            param = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroOutputs, name);
                        }
                        if (param != null)
                        {
                            unit = param.UnitSet.Display;
                        }
                        element = parameter;
                    }
                    else
                    {
                        // Composition inputs.
                        element = composition;
                    }
                    // Add the text line.
                    this.AddLine(Properties.Resources.TextFurnace, input.FurnaceName,
                        String.Format(Properties.Resources.Input, input.Correlations.Inputs[index]),
                        minimum, input.Spyro[index] < minimum - range * CalculationSettings.InputLowWarning ? State.CheckError : State.Success,
                        input.Spyro[index],
                        maximum, input.Spyro[index] > maximum + range * CalculationSettings.InputHighWarning ? State.CheckError : State.Success,
                        unit, true,
                        element, input.Correlations.Inputs[index]);
                }
            }
        }
        #endregion

        #region IDisposable Override
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> if managed resources
        /// should be disposed; otherwise, <see langword="false"/>.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FurnaceLimitReviewControl));
            this.SuspendLayout();
            // 
            // FurnaceLimitReviewControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "FurnaceLimitReviewControl";
            this.ResumeLayout(false);

        }
        #endregion
    }
}

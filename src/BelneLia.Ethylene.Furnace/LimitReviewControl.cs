using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.ProcessTools.Rules;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// The state of a checked limit.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// The limit is met.
        /// </summary>
        Success,

        /// <summary>
        /// The limit is broken, shown as a warning.
        /// </summary>
        CheckWarning,

        /// <summary>
        /// The limit is broken.
        /// </summary>
        CheckError
    }

    /// <summary>
    /// A list of limit lines (type, name, parameter, minimum, value, maximum, unit), coloured
    /// by their <see cref="State" />, with the same lines in the XML <see cref="Document" />
    /// for the advice rule engine. A derived class fills both and says where its advice
    /// rules are.
    /// </summary>
    public abstract class LimitReviewControl : UserControl
    {
        #region Public Fields

        /// <summary>
        /// The background colour of a value in <see cref="State.CheckWarning" /> state.
        /// </summary>
        public static readonly Color ColourWarning = Color.FromArgb(255, 235, 156);

        /// <summary>
        /// The background colour of a value in <see cref="State.CheckError" /> state.
        /// </summary>
        public static readonly Color ColourError = Color.FromArgb(255, 180, 180);
        #endregion

        #region Private Fields

        /// <summary>
        /// The relative tolerance of <see cref="CheckLimit" />, so that a value that an
        /// optimiser holds at its limit does not show as broken.
        /// </summary>
        private const Double Tolerance = 1.0e-6;

        /// <summary>
        /// The index of the minimum column.
        /// </summary>
        private const Int32 ColumnMinimum = 3;

        /// <summary>
        /// The index of the value column.
        /// </summary>
        private const Int32 ColumnValue = 4;

        /// <summary>
        /// The index of the maximum column.
        /// </summary>
        private const Int32 ColumnMaximum = 5;

        /// <summary>
        /// The limit lines as XML, for the advice rule engine.
        /// </summary>
        private XmlDocument _document = new XmlDocument();

        /// <summary>
        /// The root element name of <see cref="GetDataString" />.
        /// </summary>
        private String _xmlRootElementName = "limits";

        /// <summary>
        /// The root attribute name of <see cref="GetDataString" />.
        /// </summary>
        private String _xmlRootAttributeName = "name";

        /// <summary>
        /// The root attribute value of <see cref="GetDataString" />.
        /// </summary>
        private String _xmlRootAttributeValue = String.Empty;
        #endregion

        #region Infrastructure

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitReviewControl" /> class.
        /// </summary>
        protected LimitReviewControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the list of limit lines (report mode).
        /// </summary>
        public ListView ListView
        {
            get { return listView; }
        }

        /// <summary>
        /// Gets the limit lines as XML, the document that the advice rules run over.
        /// </summary>
        public XmlDocument Document
        {
            get { return _document; }
        }

        /// <summary>
        /// Gets or sets the root element name of <see cref="GetDataString" />.
        /// </summary>
        public String XmlRootElementName
        {
            get { return _xmlRootElementName; }
            set { _xmlRootElementName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the attribute of the root element of <see cref="GetDataString" />.
        /// </summary>
        public String XmlRootAttributeName
        {
            get { return _xmlRootAttributeName; }
            set { _xmlRootAttributeName = value; }
        }

        /// <summary>
        /// Gets or sets the value of the attribute of the root element of <see cref="GetDataString" />.
        /// </summary>
        public String XmlRootAttributeValue
        {
            get { return _xmlRootAttributeValue; }
            set { _xmlRootAttributeValue = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines the ability to provide advice to the user on the limit lines.
        /// </summary>
        /// <returns><see langword="true" /> if the advice rule engine can be set up; otherwise,
        /// <see langword="false" />.</returns>
        /// <seealso cref="InitAdviceEngine(AdviceRuleEngine)" />
        public abstract Boolean CanAdvise();

        /// <summary>
        /// Initialise the properties (<see cref="AdviceRuleEngine.Schema" /> and
        /// <see cref="AdviceRuleEngine.Rules" />) of the advice rule engine.
        /// </summary>
        /// <param name="engine">The advice rule engine.</param>
        /// <seealso cref="CanAdvise" />
        public abstract void InitAdviceEngine(AdviceRuleEngine engine);

        /// <summary>
        /// Gets the limit lines as XML: a root element <see cref="XmlRootElementName" /> with the
        /// attribute <see cref="XmlRootAttributeName" /> = <see cref="XmlRootAttributeValue" />,
        /// a <c>header</c> element (attributes <c>name</c> and <c>align</c>) for each column, and
        /// a <c>row</c> element for each line holding a <c>col</c> element for each column (its
        /// text, attribute <c>state</c>: <c>success</c>, <c>warning</c> or <c>error</c>).
        /// </summary>
        /// <returns>The XML text, as <see cref="UserGridControl" /> reads it.</returns>
        public String GetDataString()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (XmlWriter xml = XmlWriter.Create(text, settings))
                {
                    xml.WriteStartElement(_xmlRootElementName);
                    xml.WriteAttributeString(_xmlRootAttributeName, _xmlRootAttributeValue);
                    foreach (ColumnHeader column in listView.Columns)
                    {
                        xml.WriteStartElement("header");
                        xml.WriteAttributeString("name", column.Text);
                        xml.WriteAttributeString("align", column.TextAlign == HorizontalAlignment.Right ? "right" :
                            column.TextAlign == HorizontalAlignment.Center ? "centre" : "left");
                        xml.WriteEndElement();
                    }
                    foreach (ListViewItem item in listView.Items)
                    {
                        State[] states = (State[])item.Tag;
                        xml.WriteStartElement("row");
                        for (Int32 index = 0; index < item.SubItems.Count; index++)
                        {
                            xml.WriteStartElement("col");
                            xml.WriteAttributeString("state", StateText(states[index]));
                            xml.WriteString(item.SubItems[index].Text);
                            xml.WriteEndElement();
                        }
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                return text.ToString();
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Adds an empty element to <see cref="Document" />.
        /// </summary>
        /// <param name="parent">The parent element.</param>
        /// <param name="name">The element name (encoded to a valid XML name).</param>
        /// <returns>The new element.</returns>
        protected XmlElement AddElement(XmlElement parent, String name)
        {
            if (parent == null) { throw new ArgumentNullException("parent"); }
            XmlElement element = _document.CreateElement(XmlConvert.EncodeLocalName(name));
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Adds an element holding <paramref name="value" /> to <see cref="Document" />.
        /// </summary>
        /// <param name="parent">The parent element.</param>
        /// <param name="name">The element name (encoded to a valid XML name).</param>
        /// <param name="value">The element text.</param>
        /// <returns>The new element.</returns>
        protected XmlElement AddElementValue(XmlElement parent, String name, String value)
        {
            XmlElement element = AddElement(parent, name);
            element.InnerText = value;
            return element;
        }

        /// <summary>
        /// Checks <paramref name="value" /> against <paramref name="minimum" /> and
        /// <paramref name="maximum" /> and adds the line (see <see cref="AddLine" />); a broken
        /// limit is an error.
        /// </summary>
        /// <param name="value">The value (internal units).</param>
        /// <param name="minimum">The minimum (internal units).</param>
        /// <param name="maximum">The maximum (internal units).</param>
        /// <param name="type">The type of the line, e.g. "Furnace".</param>
        /// <param name="name">The name of the object, e.g. the furnace name.</param>
        /// <param name="parameter">The parameter checked.</param>
        /// <param name="unit">The unit to show the numbers in.</param>
        /// <param name="parent">The element of <see cref="Document" /> to add the line to.</param>
        /// <param name="elementName">The name of the line's element.</param>
        protected void CheckLimit(Double value, Double minimum, Double maximum,
            String type, String name, String parameter, UnitConverter unit,
            XmlElement parent, String elementName)
        {
            State minimumState = value < minimum - Math.Abs(minimum) * Tolerance ? State.CheckError : State.Success;
            State maximumState = value > maximum + Math.Abs(maximum) * Tolerance ? State.CheckError : State.Success;
            AddLine(type, name, parameter, minimum, minimumState, value, maximum, maximumState, unit, false, parent, elementName);
        }

        /// <summary>
        /// Adds a limit line to the list and an element for it to <see cref="Document" />.
        /// </summary>
        /// <param name="type">The type of the line, e.g. "Furnace".</param>
        /// <param name="name">The name of the object, e.g. the furnace name.</param>
        /// <param name="parameter">The parameter checked.</param>
        /// <param name="minimum">The minimum (internal units).</param>
        /// <param name="minimumState">The state of the minimum.</param>
        /// <param name="value">The value (internal units).</param>
        /// <param name="maximum">The maximum (internal units).</param>
        /// <param name="maximumState">The state of the maximum.</param>
        /// <param name="unit">The unit to show the numbers in.</param>
        /// <param name="warning"><see langword="true" /> to show a broken limit
        /// (<see cref="State.CheckError" />) as a warning (<see cref="State.CheckWarning" />).</param>
        /// <param name="parent">The element of <see cref="Document" /> to add the line to.</param>
        /// <param name="elementName">The name of the line's element (encoded to a valid XML name);
        /// it gets the attributes <c>parameter</c>, <c>minimum</c>, <c>value</c>, <c>maximum</c>,
        /// <c>unit</c> (numbers in that unit), <c>minimumState</c> and <c>maximumState</c>.</param>
        protected void AddLine(String type, String name, String parameter,
            Double minimum, State minimumState, Double value, Double maximum, State maximumState,
            UnitConverter unit, Boolean warning, XmlElement parent, String elementName)
        {
            if (unit == null) { throw new ArgumentNullException("unit"); }
            if (warning)
            {
                minimumState = minimumState == State.CheckError ? State.CheckWarning : minimumState;
                maximumState = maximumState == State.CheckError ? State.CheckWarning : maximumState;
            }
            State valueState = minimumState > maximumState ? minimumState : maximumState;
            Double minimumShown = unit.External(minimum);
            Double valueShown = unit.External(value);
            Double maximumShown = unit.External(maximum);
            // Add the line to the list.
            ListViewItem item = new ListViewItem(type);
            item.UseItemStyleForSubItems = false;
            item.SubItems.Add(name);
            item.SubItems.Add(parameter);
            item.SubItems.Add(minimumShown.ToString("G6", CultureInfo.InvariantCulture));
            item.SubItems.Add(valueShown.ToString("G6", CultureInfo.InvariantCulture));
            item.SubItems.Add(maximumShown.ToString("G6", CultureInfo.InvariantCulture));
            item.SubItems.Add(unit.Name);
            State[] states = new State[item.SubItems.Count];
            states[ColumnMinimum] = minimumState;
            states[ColumnValue] = valueState;
            states[ColumnMaximum] = maximumState;
            for (Int32 index = 0; index < states.Length; index++)
            {
                if (states[index] != State.Success)
                {
                    item.SubItems[index].BackColor = states[index] == State.CheckError ? ColourError : ColourWarning;
                }
            }
            item.Tag = states;
            listView.Items.Add(item);
            // Add the line to the document.
            XmlElement element = AddElement(parent, elementName);
            element.SetAttribute("parameter", parameter);
            element.SetAttribute("minimum", XmlConvert.ToString(Math.Round(minimumShown, 4)));
            element.SetAttribute("value", XmlConvert.ToString(Math.Round(valueShown, 4)));
            element.SetAttribute("maximum", XmlConvert.ToString(Math.Round(maximumShown, 4)));
            element.SetAttribute("unit", unit.Name);
            element.SetAttribute("minimumState", minimumState.ToString());
            element.SetAttribute("maximumState", maximumState.ToString());
        }

        /// <summary>
        /// Enables the advice action when <see cref="CanAdvise" /> allows it.
        /// </summary>
        /// <param name="e">The information passed from the event.</param>
        protected override void OnLoad(EventArgs e)
        {
            adviceButton.Enabled = CanAdvise();
            base.OnLoad(e);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the text of <paramref name="state" /> in <see cref="GetDataString" />.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns><c>success</c>, <c>warning</c> or <c>error</c>.</returns>
        private static String StateText(State state)
        {
            switch (state)
            {
                case State.CheckError:
                    return "error";
                case State.CheckWarning:
                    return "warning";
                default:
                    return "success";
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-arrange the items when a column header is clicked.
        /// </summary>
        /// <param name="sender">The <see cref="System.Object"/> firing the event.</param>
        /// <param name="e">The information passed from the event.</param>
        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListViewSupport.ColumnSorter(this.listView, e.Column);
        }

        /// <summary>
        /// Show the limit lines as a report.
        /// </summary>
        /// <param name="sender">The <see cref="System.Object"/> firing the event.</param>
        /// <param name="e">The information passed from the event.</param>
        private void reportButton_Click(object sender, EventArgs e)
        {
            ListViewSupport.Report(this.listView, this.Text, false);
        }

        /// <summary>
        /// Run the advice rules over <see cref="Document" /> and show the advice.
        /// </summary>
        /// <param name="sender">The <see cref="System.Object"/> firing the event.</param>
        /// <param name="e">The information passed from the event.</param>
        private void adviceButton_Click(object sender, EventArgs e)
        {
            String text;
            try
            {
                AdviceRuleEngine engine = new AdviceRuleEngine();
                InitAdviceEngine(engine);
                IList<String> advice = engine.Advise(_document);
                text = advice.Count == 0 ? "No advice: every limit is met." : String.Join(Environment.NewLine + Environment.NewLine, advice);
            }
            catch (XmlSchemaException ex)
            {
                text = "The limits do not match the advice schema: " + ex.Message;
            }
            catch (XmlException ex)
            {
                text = "The advice files cannot be read: " + ex.Message;
            }
            catch (XPathException ex)
            {
                text = "An advice rule is not valid: " + ex.Message;
            }
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                box.Multiline = true;
                box.ReadOnly = true;
                box.ScrollBars = ScrollBars.Vertical;
                box.Dock = DockStyle.Fill;
                box.Text = text;
                box.Select(0, 0);
                form.Text = "Advice - " + this.Text;
                form.Size = new Size(640, 320);
                form.StartPosition = FormStartPosition.CenterParent;
                form.Controls.Add(box);
                form.ShowDialog(this);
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
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.reportButton = new System.Windows.Forms.ToolStripButton();
            this.adviceButton = new System.Windows.Forms.ToolStripButton();
            this.listView = new System.Windows.Forms.ListView();
            this.columnType = new System.Windows.Forms.ColumnHeader();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnParameter = new System.Windows.Forms.ColumnHeader();
            this.columnMinimum = new System.Windows.Forms.ColumnHeader();
            this.columnValue = new System.Windows.Forms.ColumnHeader();
            this.columnMaximum = new System.Windows.Forms.ColumnHeader();
            this.columnUnit = new System.Windows.Forms.ColumnHeader();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // toolStrip
            //
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reportButton,
            this.adviceButton});
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.TabIndex = 1;
            //
            // reportButton
            //
            this.reportButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.reportButton.Name = "reportButton";
            this.reportButton.Text = "Report";
            this.reportButton.ToolTipText = "Show the limits as a report";
            this.reportButton.Click += new System.EventHandler(this.reportButton_Click);
            //
            // adviceButton
            //
            this.adviceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.adviceButton.Enabled = false;
            this.adviceButton.Name = "adviceButton";
            this.adviceButton.Text = "Advice";
            this.adviceButton.ToolTipText = "Advise on the broken limits";
            this.adviceButton.Click += new System.EventHandler(this.adviceButton_Click);
            //
            // listView
            //
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnType,
            this.columnName,
            this.columnParameter,
            this.columnMinimum,
            this.columnValue,
            this.columnMaximum,
            this.columnUnit});
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.Name = "listView";
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            //
            // columns
            //
            this.columnType.Text = "Type";
            this.columnName.Text = "Name";
            this.columnParameter.Text = "Parameter";
            this.columnMinimum.Text = "Minimum";
            this.columnMinimum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnValue.Text = "Value";
            this.columnValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnMaximum.Text = "Maximum";
            this.columnMaximum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnUnit.Text = "Unit";
            //
            // LimitReviewControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Controls.Add(this.toolStrip);
            this.Name = "LimitReviewControl";
            this.Size = new System.Drawing.Size(640, 400);
            this.Text = "Limit Review";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton reportButton;
        private System.Windows.Forms.ToolStripButton adviceButton;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader columnType;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnParameter;
        private System.Windows.Forms.ColumnHeader columnMinimum;
        private System.Windows.Forms.ColumnHeader columnValue;
        private System.Windows.Forms.ColumnHeader columnMaximum;
        private System.Windows.Forms.ColumnHeader columnUnit;
    }
}

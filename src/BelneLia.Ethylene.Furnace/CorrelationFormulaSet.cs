namespace BelneLia.Ethylene.Furnace
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// A regression set: the limits of its inputs and a correlation for each output it predicts.
    /// </summary>
    /// <remarks>
    /// The XML of a set:
    /// <code>
    /// &lt;Correlations&gt;
    ///   &lt;Input name="FlowPerCoil" minimum="0.9" maximum="1.6"/&gt;
    ///   &lt;Formula output="TMT" minimum="1200" maximum="1430"&gt;
    ///     &lt;Factor coefficient="60" term1="FlowPerCoil" modifier1="value" term2="Constant" modifier2="value"/&gt;
    ///   &lt;/Formula&gt;
    /// &lt;/Correlations&gt;
    /// </code>
    /// Numbers are invariant (XmlConvert). A term names an input, or another output as NAME_Output;
    /// a missing modifier is "value".
    /// </remarks>
    public class CorrelationFormulaSet
    {
        private readonly List<string> _inputList;
        private readonly List<string> _outputList;
        private readonly string[] _inputs;
        private readonly double[] _minimum;
        private readonly double[] _maximum;
        private readonly bool[] _isPresent;
        private readonly bool[] _isUsed;
        private readonly CorrelationFormula[] _formulas;
        private readonly double[] _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrelationFormulaSet"/> class.
        /// </summary>
        /// <param name="inputs">The input names, in the order of the data given to <see cref="SetData"/>.</param>
        /// <param name="outputs">The output names, in the order of <see cref="NormalisedValues"/>.</param>
        public CorrelationFormulaSet(List<string> inputs, List<string> outputs)
        {
            this._inputList = inputs;
            this._outputList = outputs;
            this._inputs = inputs.ToArray();
            this._minimum = new double[inputs.Count];
            this._maximum = new double[inputs.Count];
            this._isPresent = new bool[inputs.Count];
            this._isUsed = new bool[inputs.Count];
            this._data = new double[inputs.Count];
            this._formulas = new CorrelationFormula[outputs.Count];
            for (int i = 0; i < inputs.Count; i++)
            {
                // No limit until the regression gives one.
                this._minimum[i] = double.NegativeInfinity;
                this._maximum[i] = double.PositiveInfinity;
            }
        }

        /// <summary>
        /// Gets the input names.
        /// </summary>
        public string[] Inputs
        {
            get { return this._inputs; }
        }

        /// <summary>
        /// Gets the lowest value of each input in the regression.
        /// </summary>
        public double[] Minimum
        {
            get { return this._minimum; }
        }

        /// <summary>
        /// Gets the highest value of each input in the regression.
        /// </summary>
        public double[] Maximum
        {
            get { return this._maximum; }
        }

        /// <summary>
        /// Gets, for each input, whether the regression gives its limits or uses it.
        /// </summary>
        public bool[] IsPresent
        {
            get { return this._isPresent; }
        }

        /// <summary>
        /// Tells whether an input is used in some correlation.
        /// </summary>
        /// <param name="index">The input index.</param>
        /// <returns><c>true</c> if a term names the input.</returns>
        public bool IsUsed(int index)
        {
            return this._isUsed[index];
        }

        /// <summary>
        /// Reads the input limits and the correlations.
        /// </summary>
        /// <param name="xml">The XML text of the set, or the path of a file holding it.</param>
        /// <param name="isFile"><c>true</c> if <paramref name="xml"/> is a file path.</param>
        public void ReadRegressionSet(string xml, bool isFile)
        {
            XmlDocument document = new XmlDocument();
            if (isFile)
            {
                document.Load(xml);
            }
            else
            {
                document.LoadXml(xml);
            }

            List<CorrelationTerm> outputTerms = new List<CorrelationTerm>();
            List<int> outputIndices = new List<int>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }

                if (element.Name == "Input")
                {
                    int index = this.InputIndex(element.GetAttribute("name"));
                    this._minimum[index] = ReadDouble(element, "minimum");
                    this._maximum[index] = ReadDouble(element, "maximum");
                    this._isPresent[index] = true;
                }
                else if (element.Name == "Formula")
                {
                    string output = element.GetAttribute("output");
                    int outputIndex = this._outputList.IndexOf(output);
                    if (outputIndex < 0)
                    {
                        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Correlation for unknown output '{0}'.", output));
                    }

                    CorrelationFormula formula = new CorrelationFormula(this, output, ReadDouble(element, "minimum"), ReadDouble(element, "maximum"));
                    foreach (XmlNode factorNode in element.ChildNodes)
                    {
                        XmlElement factor = factorNode as XmlElement;
                        if (factor == null)
                        {
                            continue;
                        }

                        if (factor.Name != "Factor")
                        {
                            throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unexpected element '{0}' in the correlation for '{1}'.", factor.Name, output));
                        }

                        CorrelationTerm term1 = this.ReadTerm(factor, "1", outputTerms, outputIndices);
                        CorrelationTerm term2 = this.ReadTerm(factor, "2", outputTerms, outputIndices);
                        formula.Factor.Add(new CorrelationFactor(ReadDouble(factor, "coefficient"), term1, term2));
                    }

                    this._formulas[outputIndex] = formula;
                }
                else
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unexpected element '{0}' in a regression set.", element.Name));
                }
            }

            for (int i = 0; i < outputTerms.Count; i++)
            {
                if (this._formulas[outputIndices[i]] == null)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Correlation term '{0}' names an output that has no correlation.", outputTerms[i].Name));
                }
            }
        }

        /// <summary>
        /// Sets the input values the correlations are evaluated on.
        /// </summary>
        /// <param name="data">The input values, in the order of the input names.</param>
        public void SetData(List<double> data)
        {
            data.CopyTo(this._data);
        }

        /// <summary>
        /// Evaluates every output; the component outputs are scaled to total 100.
        /// </summary>
        /// <param name="normalisation">The total of the component outputs before scaling.</param>
        /// <returns>The output values, in the order of the output names; 0 where there is no correlation.</returns>
        public double[] NormalisedValues(out double normalisation)
        {
            double[] values = new double[this._formulas.Length];
            double total = 0.0;
            for (int i = 0; i < this._formulas.Length; i++)
            {
                if (this._formulas[i] != null)
                {
                    values[i] = this._formulas[i].Value();
                }

                if (i >= FurnaceSupport.CompositionOutput)
                {
                    total += values[i];
                }
            }

            if (total != 0.0)
            {
                double scale = 100.0 / total;
                for (int i = FurnaceSupport.CompositionOutput; i < values.Length; i++)
                {
                    values[i] *= scale;
                }
            }

            normalisation = total;
            return values;
        }

        /// <summary>
        /// Gets the correlation of an output.
        /// </summary>
        /// <param name="outputIndex">The output index.</param>
        /// <returns>The correlation, or null if the set has none for the output.</returns>
        public CorrelationFormula Correlation(int outputIndex)
        {
            return this._formulas[outputIndex];
        }

        /// <summary>
        /// Gets the correlation of an output.
        /// </summary>
        /// <param name="outputName">The output name.</param>
        /// <returns>The correlation, or null if the set has none for the output.</returns>
        public CorrelationFormula Correlation(string outputName)
        {
            int index = this._outputList.IndexOf(outputName);
            if (index < 0)
            {
                return null;
            }

            return this._formulas[index];
        }

        /// <summary>
        /// Gets the current value of an input.
        /// </summary>
        /// <param name="index">The input index.</param>
        /// <returns>The value last given by <see cref="SetData"/>.</returns>
        internal double InputValue(int index)
        {
            return this._data[index];
        }

        /// <summary>
        /// Reads a number attribute.
        /// </summary>
        private static double ReadDouble(XmlElement element, string attribute)
        {
            if (!element.HasAttribute(attribute))
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Regression element '{0}' has no '{1}'.", element.OuterXml, attribute));
            }

            return XmlConvert.ToDouble(element.GetAttribute(attribute));
        }

        /// <summary>
        /// Finds an input by name.
        /// </summary>
        private int InputIndex(string name)
        {
            int index = this._inputList.IndexOf(name);
            if (index < 0)
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unknown regression input '{0}'.", name));
            }

            return index;
        }

        /// <summary>
        /// Reads term 1 or 2 of a factor, marking the input it uses.
        /// </summary>
        private CorrelationTerm ReadTerm(XmlElement factor, string number, List<CorrelationTerm> outputTerms, List<int> outputIndices)
        {
            string name = factor.GetAttribute("term" + number);
            string modifier = factor.GetAttribute("modifier" + number);
            CorrelationFunction function = new CorrelationFunction(modifier.Length == 0 ? "value" : modifier);
            CorrelationTerm term;
            if (name.EndsWith(CorrelationTerm.OutputSuffix, StringComparison.OrdinalIgnoreCase))
            {
                string output = name.Substring(0, name.Length - CorrelationTerm.OutputSuffix.Length);
                int outputIndex = this._outputList.IndexOf(output);
                if (outputIndex < 0)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Correlation term '{0}' names an unknown output.", name));
                }

                term = new CorrelationTerm(this, name, function, -1, outputIndex);
                outputTerms.Add(term);
                outputIndices.Add(outputIndex);
            }
            else
            {
                int inputIndex = this.InputIndex(name);
                this._isUsed[inputIndex] = true;
                this._isPresent[inputIndex] = true;
                term = new CorrelationTerm(this, name, function, inputIndex, -1);
            }

            return term;
        }
    }
}

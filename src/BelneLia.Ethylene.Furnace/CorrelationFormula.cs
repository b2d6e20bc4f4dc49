namespace BelneLia.Ethylene.Furnace
{
    using System.Collections.Generic;

    /// <summary>
    /// The regression correlation of one output: a sum of factors, each coefficient * term1 * term2.
    /// </summary>
    public class CorrelationFormula
    {
        private readonly CorrelationFormulaSet _owner;
        private readonly string _output;
        private readonly double _minimum;
        private readonly double _maximum;
        private readonly List<CorrelationFactor> _factor = new List<CorrelationFactor>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrelationFormula"/> class.
        /// </summary>
        /// <param name="owner">The set the formula belongs to.</param>
        /// <param name="output">The output name.</param>
        /// <param name="minimum">The lowest value of the output in the regression.</param>
        /// <param name="maximum">The highest value of the output in the regression.</param>
        internal CorrelationFormula(CorrelationFormulaSet owner, string output, double minimum, double maximum)
        {
            this._owner = owner;
            this._output = output;
            this._minimum = minimum;
            this._maximum = maximum;
        }

        /// <summary>
        /// Gets the set the formula belongs to.
        /// </summary>
        public CorrelationFormulaSet Owner
        {
            get { return this._owner; }
        }

        /// <summary>
        /// Gets the output name.
        /// </summary>
        public string Output
        {
            get { return this._output; }
        }

        /// <summary>
        /// Gets the lowest value of the output in the regression.
        /// </summary>
        public double Minimum
        {
            get { return this._minimum; }
        }

        /// <summary>
        /// Gets the highest value of the output in the regression.
        /// </summary>
        public double Maximum
        {
            get { return this._maximum; }
        }

        /// <summary>
        /// Gets the number of factors.
        /// </summary>
        public int Count
        {
            get { return this._factor.Count; }
        }

        /// <summary>
        /// Gets the factors.
        /// </summary>
        public List<CorrelationFactor> Factor
        {
            get { return this._factor; }
        }

        /// <summary>
        /// Evaluates the formula on the owner's current data.
        /// </summary>
        /// <returns>The sum of the factors.</returns>
        public double Value()
        {
            double result = 0.0;
            for (int i = 0; i < this._factor.Count; i++)
            {
                result += this._factor[i].Value();
            }

            return result;
        }
    }

    /// <summary>
    /// One factor of a correlation: coefficient * term1 * term2.
    /// </summary>
    public class CorrelationFactor
    {
        private readonly double _coefficient;
        private readonly CorrelationTerm _term1;
        private readonly CorrelationTerm _term2;

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrelationFactor"/> class.
        /// </summary>
        /// <param name="coefficient">The coefficient.</param>
        /// <param name="term1">The first term.</param>
        /// <param name="term2">The second term.</param>
        internal CorrelationFactor(double coefficient, CorrelationTerm term1, CorrelationTerm term2)
        {
            this._coefficient = coefficient;
            this._term1 = term1;
            this._term2 = term2;
        }

        /// <summary>
        /// Gets the coefficient.
        /// </summary>
        public double Coefficient
        {
            get { return this._coefficient; }
        }

        /// <summary>
        /// Gets the first term.
        /// </summary>
        public CorrelationTerm Term1
        {
            get { return this._term1; }
        }

        /// <summary>
        /// Gets the second term.
        /// </summary>
        public CorrelationTerm Term2
        {
            get { return this._term2; }
        }

        /// <summary>
        /// Evaluates the factor on the owner's current data.
        /// </summary>
        /// <returns>coefficient * term1 * term2.</returns>
        internal double Value()
        {
            return this._coefficient * this._term1.Value() * this._term2.Value();
        }
    }

    /// <summary>
    /// A term of a correlation factor: an input or component of the set, or another output
    /// named NAME_Output, with a modifier.
    /// </summary>
    public class CorrelationTerm
    {
        /// <summary>
        /// The suffix that makes a term name another output.
        /// </summary>
        internal const string OutputSuffix = "_Output";

        private readonly CorrelationFormulaSet _owner;
        private readonly string _name;
        private readonly CorrelationFunction _modifier;
        private readonly int _inputIndex;
        private readonly int _outputIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrelationTerm"/> class.
        /// </summary>
        /// <param name="owner">The set whose data the term reads.</param>
        /// <param name="name">The term name as written.</param>
        /// <param name="modifier">The function applied to the value.</param>
        /// <param name="inputIndex">The input index, or -1 for an output term.</param>
        /// <param name="outputIndex">The output index, or -1 for an input term.</param>
        internal CorrelationTerm(CorrelationFormulaSet owner, string name, CorrelationFunction modifier, int inputIndex, int outputIndex)
        {
            this._owner = owner;
            this._name = name;
            this._modifier = modifier;
            this._inputIndex = inputIndex;
            this._outputIndex = outputIndex;
        }

        /// <summary>
        /// Gets the term name as written (an input name or NAME_Output).
        /// </summary>
        public string Name
        {
            get { return this._name; }
        }

        /// <summary>
        /// Gets the function applied to the value.
        /// </summary>
        public CorrelationFunction Modifier
        {
            get { return this._modifier; }
        }

        /// <summary>
        /// Evaluates the term on the owner's current data.
        /// </summary>
        /// <returns>The modified input value, or the modified value of the other output's formula.</returns>
        public double Value()
        {
            double value;
            if (this._inputIndex >= 0)
            {
                value = this._owner.InputValue(this._inputIndex);
            }
            else
            {
                value = this._owner.Correlation(this._outputIndex).Value();
            }

            return this._modifier.Apply(value);
        }
    }
}

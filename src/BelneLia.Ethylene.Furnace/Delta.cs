using System;


namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// A delta value with prefix support.
    /// </summary>
    public class Delta
    {
        #region Private Fields

        /// <summary>
        /// The maximum percentage difference.
        /// </summary>
        private Double _value;

        /// <summary>
        /// The maximum percentage difference parameter name.
        /// </summary>
        private String _name;

        /// <summary>
        /// The prefix for the parameter name.
        /// </summary>
        private String _prefix;
        #endregion

        #region Infrastructure
        /// <summary>
        /// Gets the maximum percentage difference.
        /// </summary>
        /// <value>The maximum percentage difference.</value>
        public Double Value { get { return _value; } }

        /// <summary>
        /// Gets the maximum percentage difference parameter name.
        /// </summary>
        /// <value>The maximum percentage difference parameter name.</value>
        public String Name { get { return _name; } }
        #endregion

        #region Public Methods

        /// <summary>
        /// Add a prefix to the parameter name.
        /// </summary>
        /// <param name="prefix">The prefix to add.</param>
        public void Push(String prefix)
        {
            _prefix += prefix + ".";
        }

        /// <summary>
        /// Remove the last prefix from the parameter name.
        /// </summary>
        public void Pop()
        {
            if (!String.IsNullOrEmpty(_prefix))
            {
                Int32 index = _prefix.LastIndexOf('.', _prefix.Length - 2);
                if (index < 0)
                {
                    _prefix = String.Empty;
                }
                else
                {
                    _prefix = _prefix.Substring(0, index + 1);
                }
            }
        }

        /// <summary>
        /// Check the specified value.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="name">The parameter name.</param>
        public void Check(Double value, String name)
        {
            if (String.IsNullOrEmpty(name)) { return; }
            value = Math.Abs(value);
            if (value > 0 && value > _value)
            {
                _value = value;
                _name = _prefix + name;
            }
        }

        /// <summary>
        /// Perform a percentage difference check between the first and second values.
        /// </summary>
        /// <param name="value1">The double value.</param>
        /// <param name="value2">The double value.</param>
        /// <param name="name">The parameter name.</param>
        public void Check(Double value1, Double value2, String name)
        {
            Double score = (value1 - value2) / (0.5 * (value1 + value2));
            this.Check(score, name);
        }
        /// <summary>
        /// Perform a composition difference check between the first and second values.
        /// </summary>
        /// <param name="value1">The double value.</param>
        /// <param name="value2">The double value.</param>
        /// <param name="name">The parameter name.</param>
        public void CheckComposition(Double value1, Double value2, String name)
        {
            Double score = (value1 - value2) / 100.0;
            this.Check(score, name);
        }

        /// <summary>
        /// Perform a scaled difference check between the first and second values using minimum and maximum lookups.
        /// </summary>
        /// <param name="value1">The double value.</param>
        /// <param name="value2">The double value.</param>
        /// <param name="name">The parameter name.</param>
        /// <param name="correlation"> <see cref="CorrelationFormulaSet"/> where the minimum and maximum values are to be searched for.</param>
        /// <param name="inputIndex"> index to select the correct value from min/max arrays within the correlation object - corresponds to the specific input.</param>
        public void Check(Double value1, Double value2, CorrelationFormulaSet correlation, Int32 inputIndex, String name)
        {
            if (value1 != value2)
            {
                Double score = (value1 - value2) / (correlation.Maximum[inputIndex] - correlation.Minimum[inputIndex]);
                this.Check(score, name);
            }
        }
        /// <summary>
        /// Perform a difference check between the first and second values.
        /// </summary>
        /// <param name="value1">The string value.</param>
        /// <param name="value2">The string value.</param>
        /// <param name="name">The parameter name.</param>
        public void Check(String value1, String value2, String name)
        {
            if (value1 != value2)
            {
                this.Check(1.0, name);
            }
        }
        /// <summary>
        /// Perform a difference check between the first and second values.
        /// </summary>
        /// <param name="value1">The boolean value.</param>
        /// <param name="value2">The boolean value.</param>
        /// <param name="name">The parameter name.</param>
        public void Check(Boolean value1, Boolean value2, String name)
        {
            if (value1 != value2)
            {
                this.Check(1.0, name);
            }
        }
        #endregion
    }
}

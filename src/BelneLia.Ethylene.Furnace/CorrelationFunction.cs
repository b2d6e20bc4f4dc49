namespace BelneLia.Ethylene.Furnace
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The function a correlation term applies to the value it names: "value" (the value itself)
    /// or "sqr" (its square).
    /// </summary>
    public class CorrelationFunction
    {
        /// <summary>
        /// The modifier that leaves the value as it is.
        /// </summary>
        private const string ValueModifier = "value";

        /// <summary>
        /// The modifier that squares the value.
        /// </summary>
        private const string SquareModifier = "sqr";

        private readonly string _modifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrelationFunction"/> class.
        /// </summary>
        /// <param name="modifier">"value" or "sqr".</param>
        internal CorrelationFunction(string modifier)
        {
            if (modifier != ValueModifier && modifier != SquareModifier)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown correlation modifier '{0}': use '{1}' or '{2}'.", modifier, ValueModifier, SquareModifier), "modifier");
            }

            this._modifier = modifier;
        }

        /// <summary>
        /// Gets the modifier name, "value" or "sqr".
        /// </summary>
        public string Modifier
        {
            get { return this._modifier; }
        }

        /// <summary>
        /// Applies the function to a value.
        /// </summary>
        /// <param name="value">The value the term names.</param>
        /// <returns>The value or its square.</returns>
        internal double Apply(double value)
        {
            if (this._modifier == SquareModifier)
            {
                return value * value;
            }

            return value;
        }
    }
}

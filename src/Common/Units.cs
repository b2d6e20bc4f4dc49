using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Converts between the internal SI value and an external unit: internal = external * factor + offset.
    /// </summary>
    public class UnitConverter
    {
        private readonly string _symbol;
        private readonly double _factor;
        private readonly double _offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConverter"/> class.
        /// </summary>
        /// <param name="symbol">The external unit's symbol.</param>
        /// <param name="factor">SI value of one external unit.</param>
        /// <param name="offset">SI value of the external zero.</param>
        public UnitConverter(string symbol, double factor, double offset)
        {
            _symbol = symbol;
            _factor = factor;
            _offset = offset;
        }

        /// <summary>
        /// Gets the external unit's symbol.
        /// </summary>
        public string Name
        {
            get { return _symbol; }
        }

        /// <summary>
        /// Converts an external value to SI.
        /// </summary>
        /// <param name="value">The external value.</param>
        /// <returns>The SI value.</returns>
        public double Internal(double value)
        {
            return value * _factor + _offset;
        }

        /// <summary>
        /// Converts an SI value to the external unit.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>The external value.</returns>
        public double External(double value)
        {
            return (value - _offset) / _factor;
        }

        /// <summary>
        /// Formats an SI value in the external unit, with its symbol.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>The text.</returns>
        public string ExternalPretty(double value)
        {
            return External(value).ToString("G4", CultureInfo.CurrentCulture) + " " + _symbol;
        }

        /// <summary>
        /// Creates the converter of "a per b".
        /// </summary>
        /// <param name="a">The numerator's unit.</param>
        /// <param name="b">The denominator's unit.</param>
        /// <returns>The converter of the ratio.</returns>
        public static UnitConverter FromExistingInverse(UnitConverter a, UnitConverter b)
        {
            return new UnitConverter(a._symbol + "/" + b._symbol, a._factor / b._factor, 0.0);
        }
    }

    /// <summary>
    /// The units of one quantity: the host's and the screen's.
    /// </summary>
    public class UnitSet
    {
        private readonly UnitConverter _orion;
        private readonly UnitConverter _display;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitSet"/> class.
        /// </summary>
        /// <param name="orion">The host's unit (no offset).</param>
        /// <param name="display">The screen's unit.</param>
        public UnitSet(UnitConverter orion, UnitConverter display)
        {
            _orion = orion;
            _display = display;
        }

        /// <summary>
        /// Gets the host's unit.
        /// </summary>
        public UnitConverter Orion
        {
            get { return _orion; }
        }

        /// <summary>
        /// Gets the screen's unit.
        /// </summary>
        public UnitConverter Display
        {
            get { return _display; }
        }
    }

    /// <summary>
    /// The quantities of the furnace model; internal values are SI.
    /// </summary>
    public static class Units
    {
        /// <summary>Mass flow rate (kg/s), t/h outside.</summary>
        public static readonly UnitSet MassFlowrate = Same("t/h", 1000.0 / 3600.0);
        /// <summary>Mass (kg), t outside.</summary>
        public static readonly UnitSet Mass = Same("t", 1000.0);
        /// <summary>Temperature (K), K for the host and degrees C on screen.</summary>
        public static readonly UnitSet Temperature = new UnitSet(new UnitConverter("K", 1.0, 0.0), new UnitConverter("C", 1.0, 273.15));
        /// <summary>Duty (W), MW outside.</summary>
        public static readonly UnitSet Duty = Same("MW", 1.0e6);
        /// <summary>Pressure (Pa), bar outside.</summary>
        public static readonly UnitSet Pressure = Same("bar", 1.0e5);
        /// <summary>Pressure drop (Pa), bar outside.</summary>
        public static readonly UnitSet PressureDrop = Same("bar", 1.0e5);
        /// <summary>Coke thickness (m), mm outside.</summary>
        public static readonly UnitSet CokeThickness = Same("mm", 1.0e-3);
        /// <summary>Coking rate (m/s), mm/d outside.</summary>
        public static readonly UnitSet CokingRate = Same("mm/d", 1.0e-3 / 86400.0);
        /// <summary>Time to decoke (s), days outside.</summary>
        public static readonly UnitSet DecokeTime = Same("d", 86400.0);
        /// <summary>Dimensionless.</summary>
        public static readonly UnitSet Unity = Same("", 1.0);

        private static UnitSet Same(string symbol, double factor)
        {
            return new UnitSet(new UnitConverter(symbol, factor, 0.0), new UnitConverter(symbol, factor, 0.0));
        }
    }
}

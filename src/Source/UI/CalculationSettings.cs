/*
 * Loads a fixed set of model calculation settings once per process from the "calculationSettings"
 * app-settings section of the executing assembly's configuration file, and exposes them through
 * read-only static properties. The static constructor runs before the first access to any member.
 * It parses every numeric entry with XmlConvert and maps the LPMessages text onto an
 * LPMessageBehaviour value. Every setting is then fixed, so edits to the file take effect only
 * after a restart. If the section or any key is absent, or a value does not parse, the constructor
 * throws, and the runtime reports a TypeInitializationException on this and every later access to
 * the class.
 */
using System;
using System.Configuration;
using System.Reflection;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// Superset of all the calculation settings relevant to the model.  Each object derived
    /// from this class should define all relevant settings.
    /// </summary>
    public static class CalculationSettings
    {
        // Validation limits
        private static double _normalisationLowWarning;
        private static double _normalisationLowError;
        private static double _normalisationHighWarning;
        private static double _normalisationHighError;
        private static double _negativeWarning;
        private static double _negativeError;
        private static double _positiveWarning;
        private static double _positiveError;
        private static double _inputLowWarning;
        private static double _inputHighWarning;
        private static double _inputLowError;
        private static double _inputHighError;
        private static double _inputWrongFeed;
        private static double _outputWarning;
        private static double _feedNormalisationThreshold;
        /// <summary>
        /// Integer selector read from "nonLPAlgorithm"; what each value means is decided by the
        /// code that reads NonLPAlgorithm.
        /// </summary>
        private static int _nonLPAlgorithm;
        private static int   _nonLPIterations;
        /// <summary>
        /// Set only by the switch in the static constructor: Debug, Last, or All for any other
        /// text.
        /// </summary>
        private static LPMessageBehaviour _LPMessages;
        private static double _reuseResults;
		/// <summary>
		/// Entries of the comma-separated "defibrillate" value, in file order and without trimming,
		/// so "a, b" yields "a" and " b".
		/// </summary>
		private static string[] _defibrillate;

        /// <summary>
        /// The properties below only return the values cached by the static constructor and have no
        /// setters.
        /// </summary>
        public static LPMessageBehaviour LPMessages
        {
            get { return _LPMessages; }
        }

        public static int NonLPAlgorithm
        {
            get { return CalculationSettings._nonLPAlgorithm; }
        }

        public static int NonLPIterations
        {
            get { return CalculationSettings._nonLPIterations; }
        }

        public static double NormalisationLowWarning
        {
            get { return CalculationSettings._normalisationLowWarning; }
        }

        public static double NormalisationLowError
        {
            get { return CalculationSettings._normalisationLowError; }
        }

        public static double NormalisationHighWarning
        {
            get { return CalculationSettings._normalisationHighWarning; }
        }

        public static double NormalisationHighError
        {
            get { return CalculationSettings._normalisationHighError; }
        }

        public static double NegativeWarning
        {
            get { return CalculationSettings._negativeWarning; }
        }

        public static double NegativeError
        {
            get { return CalculationSettings._negativeError; }
        }

        public static double PositiveWarning
        {
            get { return CalculationSettings._positiveWarning; }
        }

        public static double PositiveError
        {
            get { return CalculationSettings._positiveError; }
        }

        public static double InputHighWarning
        {
            get { return CalculationSettings._inputHighWarning; }
        }

        public static double InputLowWarning
        {
            get { return CalculationSettings._inputLowWarning; }
        }

        public static double InputHighError
        {
            get { return CalculationSettings._inputHighError; }
        }

        public static double InputLowError
        {
            get { return CalculationSettings._inputLowError; }
        }

        public static double InputWrongFeed
        {
            get { return CalculationSettings._inputWrongFeed; }
        }

        public static double FeedNormalisationThreshold
        {
            get { return CalculationSettings._feedNormalisationThreshold; }
        }

        public static double OutputWarning
        {
            get { return CalculationSettings._outputWarning; }
        }

        public static double ReuseResults
        {
            get { return CalculationSettings._reuseResults; }
        }

		/// <summary>
		/// Variables that contain the names of the calculation method parameters
		/// that should be recalculated from scratch.
		/// </summary>
		public static string[] Defibrillate
		{
			get { return _defibrillate; }
		}

        /// <summary>
        /// Static constructor loading the calculation settings from the configuration file.
        /// </summary>
        static CalculationSettings()
        {
            // Get the reference to the configuration file
            AppSettingsSection local= (AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(Assembly.GetExecutingAssembly())).GetSection("calculationSettings");
            // The key indexer of KeyValueConfigurationCollection returns null for a missing key,
            // so each .Value below throws a NullReferenceException when its key is absent.
            KeyValueConfigurationCollection calculationSettings = local.Settings;

            // Load the values into the static class members
            _normalisationLowWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["normalisationLowWarning"].Value);
            // XmlConvert parses in the culture-independent XML Schema format, so "0.05" reads the
            // same on any locale while "0,05" is rejected with a FormatException; "INF" and "-INF"
            // are accepted for infinity.
            _normalisationLowError = System.Xml.XmlConvert.ToDouble(calculationSettings["normalisationLowError"].Value);
            _normalisationHighWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["normalisationHighWarning"].Value);
            _normalisationHighError = System.Xml.XmlConvert.ToDouble(calculationSettings["normalisationHighError"].Value);
            _negativeWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["negativeWarning"].Value);
            _negativeError = System.Xml.XmlConvert.ToDouble(calculationSettings["negativeError"].Value);
            _positiveWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["positiveWarning"].Value);
            _positiveError = System.Xml.XmlConvert.ToDouble(calculationSettings["positiveError"].Value);
            _inputLowWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["inputLowWarning"].Value);
            _inputHighWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["inputHighWarning"].Value);
            _inputLowError = System.Xml.XmlConvert.ToDouble(calculationSettings["inputLowError"].Value);
            _inputHighError = System.Xml.XmlConvert.ToDouble(calculationSettings["inputHighError"].Value);
            _inputWrongFeed = System.Xml.XmlConvert.ToDouble(calculationSettings["inputWrongFeed"].Value);
			_reuseResults = System.Xml.XmlConvert.ToDouble(calculationSettings["reuseResults"].Value);
			// nonLPAlgorithm and nonLPIterations are parsed as Int32 with XmlConvert, so a value
			// such as "10.0" throws rather than being truncated.
			_nonLPAlgorithm = System.Xml.XmlConvert.ToInt32(calculationSettings["nonLPAlgorithm"].Value);
			_nonLPIterations = System.Xml.XmlConvert.ToInt32(calculationSettings["nonLPIterations"].Value);
			_outputWarning = System.Xml.XmlConvert.ToDouble(calculationSettings["outputWarning"].Value);
            _feedNormalisationThreshold = System.Xml.XmlConvert.ToDouble(calculationSettings["feedNormalisationThreshold"].Value);

			// Matching ignores case because the text is lower-cased with the invariant culture
			// first, so "DEBUG" and "Debug" both select Debug.
			switch (calculationSettings["LPMessages"].Value.ToLowerInvariant())
			{
				case "debug":
					_LPMessages = LPMessageBehaviour.Debug;
					break;
				case "last":
					_LPMessages = LPMessageBehaviour.Last;
					break;
				// Any unrecognised value, including "all" or a misspelling, falls back to All
				// rather than failing.
				default:
					_LPMessages = LPMessageBehaviour.All;
					break;
			}
			// Split keeps empty entries, so a trailing comma adds an empty name to the array.
			_defibrillate = calculationSettings["defibrillate"].Value.Split(',');
        }
    }
}

/*
 * Holds manifold penalty weights and a flow value for one configuration. Each field starts from a
 * built-in default and is replaced by the matching key from the manifoldSettings section when that
 * key exists.
 */
using System.Configuration;
using System.Xml;

namespace BelneLia.Ethylene.Furnace
{
    public class ManifoldSettings
    {
        public readonly double PenaltyFurnaceMinMax;
        public readonly double PenaltyFurnaceScheduled;
        public readonly double PenaltyStreamMinMax;
        public readonly double PenaltyStreamScheduled;
        public readonly double PenaltySplitPreferFlow;
        public readonly double PenaltyBalance;
        public readonly double ValueFlow;
        public ManifoldSettings(Configuration config)
        {
            // observe that settings in main configuration file are usually absent
            PenaltyFurnaceMinMax = 1000.0;
            PenaltyFurnaceScheduled = 100.0;
            PenaltyStreamMinMax = 10000.0;
            PenaltyStreamScheduled = 1000.0;
            PenaltySplitPreferFlow = 1.0;
            PenaltyBalance = 10.0;
            ValueFlow = -2.0;
            // A null configuration leaves every field at its default.
            if (config != null)
            {
                // Any exception is swallowed, such as one from a missing section or from a value
                // XmlConvert cannot read. Fields read before the exception keep their new values
                // and the rest keep their defaults, so a bad penaltyStreamMinMax leaves the two
                // furnace penalties as configured and the last five fields at their defaults.
                try
                {
                    KeyValueConfigurationCollection settings = ((AppSettingsSection)config.GetSection("manifoldSettings")).Settings;
                    if (settings["penaltyFurnaceMinMax"] != null)
                        PenaltyFurnaceMinMax = XmlConvert.ToDouble(settings["penaltyFurnaceMinMax"].Value);
                    if (settings["penaltyFurnaceScheduled"] != null)
                        PenaltyFurnaceScheduled = XmlConvert.ToDouble(settings["penaltyFurnaceScheduled"].Value);
                    if (settings["penaltyStreamMinMax"] != null)
                        PenaltyStreamMinMax = XmlConvert.ToDouble(settings["penaltyStreamMinMax"].Value);
                    if (settings["penaltyStreamScheduled"] != null)
                        PenaltyStreamScheduled = XmlConvert.ToDouble(settings["penaltyStreamScheduled"].Value);
                    if (settings["penaltySplitPreferFlow"] != null)
                        PenaltySplitPreferFlow = XmlConvert.ToDouble(settings["penaltySplitPreferFlow"].Value);
                    if (settings["penaltyBalance"] != null)
                        PenaltyBalance = XmlConvert.ToDouble(settings["penaltyBalance"].Value);
                    if (settings["valueFlow"] != null)
                        ValueFlow = XmlConvert.ToDouble(settings["valueFlow"].Value);
                }
                catch { /* ignore error */ }
            }
        }
    }
}

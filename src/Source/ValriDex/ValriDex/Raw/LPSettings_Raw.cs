/*
 * Loads the economics and limit-handling options once, in the static constructor, from the
 * lpSettings section of the configuration file opened for this assembly's location, and exposes
 * them as read-only static fields. Numbers are parsed with the invariant culture and flags with
 * Boolean.Parse, and each limit mode is true only when its setting reads soft. All of this runs on
 * first use of the type, so a missing key, a missing section or an unparsable value throws from
 * the static constructor. The runtime then reports a TypeInitializationException on that access
 * and on every later one.
 */
using System;
using System.Configuration;
using BelneLia.ProcessTools.Maths;
using System.Reflection;
using BelneLia.Common.Library;
using System.Globalization;

namespace BelneLia.Ethylene.Furnace
{
	// static values for controlling the economics approach
	public static class LPSettings
	{
		// accessor functions for app.config, which is read only once at start up
		public static readonly double PenaltyProductionValue;
		public static readonly double PenaltyOperationValue;
		public static readonly double PenaltySplitValue;
		public static readonly double PenaltyRegressionValue;
		public static readonly double PenaltyRecycleValue;
		public static readonly double EconomicValue;
		public static readonly double CostDuty;
		public static readonly double LoadBalanceFlowPenalty;
		public static readonly double LoadBalanceControlPenalty;
		public static readonly double LoadBalanceSteamHydrocarbonPenalty;
		/// <summary>
		/// Comes from costFeed split on commas without trimming, so "a, b" gives "a" and " b", and
		/// an empty value gives one empty string.
		/// </summary>
		public static readonly string[] CostFeed;
		public static readonly bool UsePenalty;
		public static readonly bool UsePenaltySquared;
		public static readonly bool UseRegressionLimitPenalty;
		public static readonly bool UseSplitPenalty;
		public static readonly bool UseScaling;
		public static readonly bool NonLPOnFail;
		public static readonly bool IsSoftTubeFlowLimit;
		public static readonly bool IsSoftSteamHydrocarbonLimit;
		public static readonly bool IsSoftControlLimit;
		public static readonly bool IsSoftTmtLimit;
		public static readonly bool IsSoftDutyLimit;
		public static readonly bool IsInitialCached;
		public static readonly bool IsEquationsCached;
		public static readonly int ManifoldChangedResolveCount;
		public static readonly double ManifoldChangeMinimum;
		/// <summary>
		/// Uses a case-insensitive invariant match, so "soft", "Soft" and "SOFT" all count, and any
		/// other value, including "hard", gives false.
		/// </summary>
		private static bool CompareSetting(KeyValueConfigurationElement setting, string value)
		{
			return String.Compare(setting.Value, value, true, CultureInfo.InvariantCulture) == 0;
		}
		// constructor
		static LPSettings()
		{
			KeyValueConfigurationCollection settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(Assembly.GetExecutingAssembly())).GetSection("lpSettings")).Settings;
			// Double.Parse with default styles also accepts group separators, so under the
			// invariant culture "1,5" reads as 15 rather than 1.5.
			PenaltyProductionValue = Double.Parse(settings["penaltyProductionValue"].Value, CultureInfo.InvariantCulture);
			PenaltyOperationValue = Double.Parse(settings["penaltyOperationValue"].Value, CultureInfo.InvariantCulture);
			PenaltySplitValue = Double.Parse(settings["penaltySplitValue"].Value, CultureInfo.InvariantCulture);
			PenaltyRegressionValue = Double.Parse(settings["penaltyRegressionValue"].Value, CultureInfo.InvariantCulture);
			PenaltyRecycleValue = Double.Parse(settings["penaltyRecycleValue"].Value, CultureInfo.InvariantCulture);
			EconomicValue = Double.Parse(settings["economicValue"].Value, CultureInfo.InvariantCulture);
			LoadBalanceFlowPenalty = Double.Parse(settings["loadBalanceFlowPenalty"].Value, CultureInfo.InvariantCulture);
			LoadBalanceControlPenalty = Double.Parse(settings["loadBalanceControlPenalty"].Value, CultureInfo.InvariantCulture);
			LoadBalanceSteamHydrocarbonPenalty = Double.Parse(settings["loadBalanceSteamHydrocarbonPenalty"].Value, CultureInfo.InvariantCulture);
			// Boolean.Parse accepts only true or false, in any letter case and with surrounding
			// white space.
			UseScaling = Boolean.Parse(settings["useScaling"].Value);
			UsePenalty = Boolean.Parse(settings["usePenalty"].Value);
			UsePenaltySquared = Boolean.Parse(settings["usePenaltySquared"].Value);
			UseRegressionLimitPenalty = Boolean.Parse(settings["useRegressionLimitPenalty"].Value);
			// The split penalty is on only when usePenalty is true and splitLimit is soft.
			UseSplitPenalty = UsePenalty && CompareSetting(settings["splitLimit"], "soft");
			NonLPOnFail = Boolean.Parse(settings["nonLpOnFail"].Value);
			IsSoftTubeFlowLimit = CompareSetting(settings["tubeFlowLimit"], "soft");
			IsSoftSteamHydrocarbonLimit = CompareSetting(settings["steamHydrocarbonLimit"], "soft");
			IsSoftControlLimit = CompareSetting(settings["controlLimit"], "soft");
			IsSoftTmtLimit = CompareSetting(settings["tmtLimit"], "soft");
			IsSoftDutyLimit = CompareSetting(settings["dutyLimit"], "soft");
			// Parsed as a 32-bit integer, so a value with a decimal point, such as "2.0", fails.
			ManifoldChangedResolveCount = Int32.Parse(settings["manifoldChangedResolveCount"].Value, CultureInfo.InvariantCulture);
			ManifoldChangeMinimum = Double.Parse(settings["manifoldChangeMinimum"].Value, CultureInfo.InvariantCulture);
			IsInitialCached = Boolean.Parse(settings["cacheInitial"].Value);
			IsEquationsCached = Boolean.Parse(settings["cacheEquations"].Value);
			CostDuty = Double.Parse(settings["costDuty"].Value, CultureInfo.InvariantCulture);
			CostFeed = settings["costFeed"].Value.Split(new char[] { ',' });
		}
	}
}

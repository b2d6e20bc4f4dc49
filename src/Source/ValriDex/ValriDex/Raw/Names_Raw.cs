/*
 * Builds the variable and constraint names used in the optimisation model, and turns such names
 * back into readable text. Names follow a Furnace{n}… or Stream{n}… pattern formatted with the
 * invariant culture. Pretty relies on this pattern: it finds the number after a prefix, replaces
 * it with the furnace or stream name from the input data, and splits the remaining camel-case
 * words with spaces.
 */
using System;
using System.Linq;
using System.Text;

namespace BelneLia.Ethylene.Furnace
{
	// Names of objects in the NLP underlying the optimization
	internal static class Names
	{
		// objective function (integral unit values)
		public const string Objective = "Objective";
		public const string ObjectiveInternal = "OBJFN";
		// totals (derived from regression results)
		public const string TotalEthyleneFlow = "TotalEthyleneFlow";
		public const string TotalPropyleneFlow = "TotalPropyleneFlow";
		public const string TotalEthaneFlow = "TotalEthaneFlow";
		public const string TotalPropaneFlow = "TotalPropaneFlow";
		// load balance penalty limits
		public const string PenaltyLoadBalance = "penaltyLoadBalance";
		public const string PenaltyLoadFlow = "Flow";
		public const string PenaltyLoadControl = "Control";
		public const string PenaltyLoadSteamHydrocarbon = "SteamHydrocarbon";
		// basic penalty limits
		public const string PenaltyProductionLimits = "penaltyProductionLimits";
		public const string PenaltyRegressionLimits = "penaltyRegressionLimits";
		public const string PenaltyOperationLimits = "penaltyOperationLimits";
		public const string PenaltySplitRequest = "penaltySplitRequest";
		public const string PenaltyRecycleMatch = "penaltyRecycleMatch";
		// do not use penalty for manifold problems
		public const string Economics = "economics";
		// convert virtual infinity to physical infinity
		public const string PenaltyDefibrillate = "penaltyDefibrillate";
		// cost of duty and feed for profit calc
		public const string CostDuty = "costDuty";
		public const string CostFeed = "costFeed";
		// convert in form A123B to A,123,B and also return the prefix that was found
		private static int? Number(string text, string prefix, out string left, out string right)
		{
			int index = text.IndexOf(prefix);
			if (index >= 0 && index + prefix.Length < text.Length && Char.IsDigit(text, index + prefix.Length))
			{
				int val = 0;
				int place = index + prefix.Length;
				for (; place < text.Length; place++)
				{
					if (!Char.IsNumber(text, place))
						break;
					val = val * 10 + Int16.Parse(text[place].ToString(), System.Globalization.CultureInfo.InvariantCulture);
				}
				left = text.Substring(0, index);
				right = text.Substring(place);
				return val;
			}
			else
			{
				left = null;
				right = null;
				return null;
			}
		}
		public static string Pretty(FurnaceBankInput inputData, string text)
		{
			int? number;
			string left, right;
			if ((number = Number(text, "Furnace", out left, out right)) != null)
			{
				// The number is used directly as an index into Furnaces, so it must be in range
				// for the input data.
				text = left + " " + inputData.Furnaces[(int)number].FurnaceName + " " + right;
			}
			if ((number = Number(text, "Stream", out left, out right)) != null)
			{
				text = left + " " + inputData.Streams[(int)number].StreamName + " " + right;
			}
			// Recycle numbers are looked up in Streams, just as Stream numbers are.
			if ((number = Number(text, "Recycle", out left, out right)) != null)
			{
				text = left + " " + inputData.Streams[(int)number].StreamName + " " + right;
			}
			// expand literals such as LoadBalanceFlow into Load Balance Flow
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '_')
				{
					builder.Append(' ');
				}
				else if (Char.IsUpper(text[i]))
				{
					if (builder.Length > 0 && builder[builder.Length - 1] != ' ')
						builder.Append(' ');
					builder.Append(text[i]);
				}
				else
				{
					builder.Append(text[i]);
				}
			}
			// Trim removes the spaces added around a substitution at either end, but inner runs of
			// several spaces are left as they are.
			return builder.ToString().Trim();
		}
		/// <summary>
		/// ManifoldSplit(2, 5) gives "Furnace2Stream5Split", which Pretty resolves into both the
		/// furnace name and the stream name.
		/// </summary>
		public static string ManifoldSplit(int furnaceIndex, int streamIndex)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}Stream{1}Split", furnaceIndex, streamIndex);
		}
		public static string FurnaceFlow(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}Flow", index);
		}
		public static string FurnaceFlowPerCoil(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}CoilFlow", index);
		}
		/// <summary>
		/// Appends the correlation name directly after the index, so FurnaceCorrelation(3, "C2H4")
		/// gives "Furnace3C2H4". The digit scan in Number stops at the "C", so the index still
		/// reads back as 3.
		/// </summary>
		public static string FurnaceCorrelation(int index, string name)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}{1}", index, name);
		}
		public static string FurnaceTotalFlowPerCoil(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}TotalFlow", index);
		}
		public static string FurnaceResidenceTimePerCoil(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}ResTime", index);
		}
		public static string FurnaceControl(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}Control", index);
		}
		public static string FurnaceSteamHydrocarbon(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}SH", index);
		}
		public static string StreamFlow(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Stream{0}Flow", index);
		}
		/// <summary>
		/// Uses the second entry of FurnaceSupport.FixedOutputs as the correlation name, while
		/// FurnaceTubeDuty uses the third.
		/// </summary>
		public static string FurnaceTubeMetalTemperature(int index)
		{
			return FurnaceCorrelation(index, FurnaceSupport.FixedOutputs[1]);
		}
		public static string FurnaceTubeDuty(int index)
		{
			return FurnaceCorrelation(index, FurnaceSupport.FixedOutputs[2]);
		}
		public static string FurnaceFiredDuty(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}FiredDuty", index);
		}
		public static string FurnaceEthyleneComposition(int index)
		{
			return FurnaceCorrelation(index, "C2H4");
		}
		public static string FurnacePropyleneComposition(int index)
		{
			return FurnaceCorrelation(index, "C3H6");
		}
		public static string FurnaceEthaneComposition(int index)
		{
			return FurnaceCorrelation(index, "C2H6");
		}
		public static string FurnacePropaneComposition(int index)
		{
			return FurnaceCorrelation(index, "C3H8");
		}
		public static string FurnaceEthyleneFlow(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}EthyleneFlow", index);
		}
		public static string FurnacePropyleneFlow(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}PropyleneFlow", index);
		}
		public static string FurnaceEthaneFlow(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}EthaneFlow", index);
		}
		public static string FurnacePropaneFlow(int index)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}PropaneFlow", index);
		}
		public static string SplitSum(int furnaceIndex)
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Furnace{0}SplitSum", furnaceIndex);
		}
		
	}
}

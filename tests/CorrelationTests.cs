/*
 * Checks the sample bank calculation against the plant database's regression formulas evaluated by
 * hand, and checks that solving the tube-metal-temperature correlation for coke thickness gives
 * that temperature back. Each test reads bank-schedule.xml, runs Sample.Calculate and compares one
 * furnace's outputs with ByHand sums, or with its correlation set re-fed through SetData. SetData
 * changes the furnace's Correlations in place, so Value and NormalisedValues read whatever data
 * was set last. The last test checks that an input above its regression range is reported through
 * the log's messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// Regression correlations of the sample plant, furnace outputs and coke thickness.
    /// </summary>
    public class CorrelationTests
    {
        // evaluates a formula of the plant database by hand: sum of coefficient * term1 * term2
        private static double ByHand(string regressionSet, string output, List<double> spyro)
        {
            // The plant file is loaded again on every call; the XPath takes every Factor of the
            // Formula with the given output under the RegressionDataSet with the given name.
            XmlDocument plant = new XmlDocument();
            plant.Load("EthylenePlant.Xml");
            double sum = 0.0;
            foreach (XmlElement factor in plant.SelectNodes("//RegressionDataSet[@name='" + regressionSet + "']/Correlations/Formula[@output='" + output + "']/Factor"))
            {
                // Each factor is its coefficient times two inputs, each looked up by name in the
                // standard input list and squared when its modifier is "sqr"; e.g. coefficient 2,
                // a squared term of 3 and a plain term of 4 give 2 * 9 * 4 = 72.
                double product = XmlConvert.ToDouble(factor.GetAttribute("coefficient"));
                for (int term = 1; term <= 2; term++)
                {
                    double value = spyro[FurnaceSupport.StandardFurnaceInputs.IndexOf(factor.GetAttribute("term" + term.ToString(CultureInfo.InvariantCulture)))];
                    product *= factor.GetAttribute("modifier" + term.ToString(CultureInfo.InvariantCulture)) == "sqr" ? value * value : value;
                }
                sum += product;
            }
            return sum;
        }

        [Fact]
        public void FurnaceOutputsFollowTheRegressionSet()
        {
            Sample log = new Sample();
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            FurnaceBankInput input;
            FurnaceBankOutput output = log.Calculate(host, out input);

            FurnaceInput furnace = input.Furnaces[2];
            FurnaceOutput result = output.Furnaces[2];
            Assert.Equal(ByHand("LiquidFeed", "TMT", furnace.Spyro), result.MaximumTubeMetalTemperature, 6);
            // The test expects the fired duty to be the hand-evaluated CoilDuty multiplied by 8
            // and divided by 0.9.
            Assert.Equal(ByHand("LiquidFeed", "CoilDuty", furnace.Spyro) * 8 / 0.9, result.FiredDuty, 3);

            double normalisation;
            // The correlation set must be loaded with the furnace's inputs before NormalisedValues
            // is called; the normalisation divisor is returned through the out parameter.
            furnace.Correlations.SetData(furnace.Spyro);
            double[] values = furnace.Correlations.NormalisedValues(out normalisation);
            double yields = 0.0;
            // Only the outputs from CompositionOutput to the end are yields, and after
            // normalisation they must sum to 100.
            for (int i = FurnaceSupport.CompositionOutput; i < values.Length; i++)
            {
                yields += values[i];
            }
            Assert.Equal(100.0, yields, 9);
            double ethylene = ByHand("LiquidFeed", "C2H4", furnace.Spyro) * 100.0 / normalisation;
            // The expected composition is the normalised ethylene yield divided by 100 + 100 *
            // SteamHydrocarbonRatio; with a ratio of 0.5 that divisor is 150.
            Assert.Equal(ethylene / (100.0 + 100.0 * furnace.SteamHydrocarbonRatio), result.Composition(FurnaceSupport.CompositionNames.IndexOf("C2H4")), 9);

            // The remaining coke growth divided by the maximum coking rate must be positive and
            // match the reported time to the next decoke.
            double time = (result.CokeThicknessAtLimitTubeMetalTemperature - result.InitialCokeThickness) / result.MaximumCokingRate;
            Assert.True(time > 0.0);
            Assert.Equal(time, result.EstimatedTimeToNextDecokeRate, 6);
        }

        [Fact]
        public void CokeThicknessForATubeMetalTemperatureGivesThatTemperatureBack()
        {
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            FurnaceBankInput input;
            new Sample().Calculate(host, out input);
            FurnaceInput furnace = input.Furnaces[2];
            CorrelationFormula tmt = furnace.Correlations.Correlation(FurnaceSupport.TubeMetalTemperatureOutput);

            // The coke thickness found for 1320 is written into input 4, the same index whose
            // regression maximum is checked, and the TMT formula fetched before SetData must then
            // evaluate back to 1320.
            double coke = CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(furnace, 1320.0);
            List<double> spyro = new List<double>(furnace.Spyro);
            spyro[4] = coke;
            furnace.Correlations.SetData(spyro);
            Assert.InRange(coke, 0.0, furnace.Correlations.Maximum[4]);
            Assert.Equal(1320.0, tmt.Value(), 4);

            // A temperature too low to be reached gives NaN, while one too high gives the top of
            // the coke range.
            Assert.True(double.IsNaN(CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(furnace, 900.0)));
            Assert.Equal(furnace.Correlations.Maximum[4], CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(furnace, 2000.0));

            // a wide coke range: TMT = 1000 + 1000 * coke is first bracketed at the tenth trial (0.512)
            CorrelationFormulaSet wide = new CorrelationFormulaSet(FurnaceSupport.StandardFurnaceInputs, FurnaceSupport.StandardFurnaceOutputs);
            wide.ReadRegressionSet("<Correlations><Input name=\"CokeThickness\" minimum=\"0\" maximum=\"1\"/>"
                + "<Formula output=\"TMT\" minimum=\"1000\" maximum=\"2000\">"
                + "<Factor coefficient=\"1000\" term1=\"Constant\" term2=\"Constant\"/>"
                + "<Factor coefficient=\"1000\" term1=\"CokeThickness\" term2=\"Constant\"/></Formula></Correlations>", false);
            List<double> inputs = new List<double>(new double[FurnaceSupport.StandardFurnaceInputs.Count]);
            inputs[0] = 1.0;
            // Solving 1000 + 1000 * coke = 1400 gives coke = 400 / 1000 = 0.4.
            Assert.Equal(0.4, CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(wide, inputs, 1400.0, 0.0), 6);
        }

        [Fact]
        public void MeasuredTubeTemperatureSetsTheInitialCokeAndLaterTheBias()
        {
            Sample log = new Sample();
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            FurnaceBankOutput first = log.Calculate(host);
            Assert.True(first.Furnaces[0].InitialCokeThickness > 0.0);
            Assert.Equal(1320.0, first.Furnaces[0].MaximumTubeMetalTemperature, 3);

            // given coke and a measured temperature, the correlation is biased to the measurement
            host.Furnaces[1].TubeMetalTemperature = 1330.0;
            FurnaceBankInput input;
            FurnaceBankOutput second = log.Calculate(host, out input);
            string text = Properties.Resources.TubeMetalTemperatureBias;
            // The expected text is the resource message cut off before its "{1" placeholder, with
            // "F2" filled into {0}, so the test only checks the start of the logged message.
            Assert.True(log.Has(MessageType.Information, string.Format(CultureInfo.CurrentCulture, text.Substring(0, text.IndexOf("{1", StringComparison.Ordinal)), "F2")));
            Assert.Equal(1330.0, second.Furnaces[1].MaximumTubeMetalTemperature, 6);

            // the coke thickness at the limit brings the biased correlation to the limit
            FurnaceInput furnace = input.Furnaces[1];
            List<double> spyro = new List<double>(furnace.Spyro);
            // Putting the limit coke thickness into input 4 must bring the unbiased correlation
            // plus the bias to the limiting temperature.
            spyro[4] = second.Furnaces[1].CokeThicknessAtLimitTubeMetalTemperature;
            furnace.Correlations.SetData(spyro);
            Assert.Equal(furnace.LimitingTubeMetalTemperature, furnace.Correlations.Correlation(FurnaceSupport.TubeMetalTemperatureOutput).Value() + furnace.TubeMetalTemperatureBias, 3);
        }

        [Fact]
        public void InputsOutsideTheRegressionRangeAreReported()
        {
            Sample log = new Sample();
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            host.Furnaces[0].SteamHydrocarbonRatioOverride = 2.0;
            FurnaceBankInput input;
            log.Calculate(host, out input);

            // The expected warning names the bank, the furnace and the input, then gives the given
            // value and the regression maximum of input 2, both formatted by ExternalPretty.
            string expected = string.Format(CultureInfo.CurrentCulture, Properties.Resources.InputHighWarning, "Bank1", "F1", "SteamRatio",
                Units.Unity.Display.ExternalPretty(2.0), Units.Unity.Display.ExternalPretty(input.Furnaces[0].Correlations.Maximum[2]), "value");
            Assert.True(log.Has(MessageType.Warning, expected));
        }
    }
}

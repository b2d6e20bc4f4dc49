/*
 * Runs the sample bank from bank-optimise.xml through the bank calculation with optimisation on,
 * using Sample both to calculate and to collect the log lines that Lines and Has check. Most tests
 * change a host input between two runs and compare outputs, objectives or log messages. Static
 * settings are swapped through reflection and put back in a finally block, so a failing test does
 * not leave them changed for the others.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// The bank calculation with optimisation on: LpConnector's NLP solved through XlpSolver and the adaptor stand-in.
    /// </summary>
    public class OptimiseTests
    {
        // sets a static setting read from the library's config, returning the old value
        private static object Set(Type type, string name, object value)
        {
            // Static fields of either visibility are searched; a misspelt name makes GetField
            // return null and the next line throw a NullReferenceException.
            FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // The old value is returned so the caller can restore it in its finally block.
            object old = field.GetValue(null);
            field.SetValue(null, value);
            return old;
        }

        /// <summary>
        /// Sums each furnace's mass flow times its composition entry at the index of the name C2H4,
        /// giving one bank-wide ethylene figure that two runs can be compared on.
        /// </summary>
        private static double Ethylene(FurnaceBankOutput output)
        {
            double total = 0.0;
            foreach (FurnaceOutput furnace in output.Furnaces)
            {
                total += furnace.MassFlowRate * furnace.Composition(FurnaceSupport.CompositionNames.IndexOf("C2H4"));
            }
            return total;
        }

        [Fact]
        public void SampleBankSolvesWithinItsLimits()
        {
            Sample log = new Sample();
            RFurnaceBankInput host = Sample.Read("bank-optimise.xml");
            FurnaceBankInput input;
            FurnaceBankOutput output = log.Calculate(host, out input);

            // Any log line starting with "Error", compared ordinally, fails the run even when an
            // output is produced.
            Assert.DoesNotContain(log.Lines, line => line.StartsWith("Error", StringComparison.Ordinal));
            Assert.True(log.Has(MessageType.Optimization, "Objective value"));
            Assert.True(log.Has(MessageType.Optimization, "Penalty : Load balance"));
            Assert.True(log.Has(MessageType.Information, Properties.Resources.Recalculating));
            Assert.True(output.Objective > 0.0);
            foreach (FurnaceInput furnace in input.Furnaces)
            {
                // The flow bounds use a relative slack of one part in a million, so they scale
                // with the flow; the control bounds use a fixed slack of 1e-6.
                Assert.InRange(furnace.MassFlowRate, furnace.MinimumFlow * 0.999999, furnace.MaximumFlow * 1.000001);
                Assert.InRange(furnace.Control, furnace.MinimumControl - 1e-6, furnace.MaximumControl + 1e-6);
            }
            // Furnaces 0 and 2 are expected to end at the same flow, to three decimals.
            Assert.Equal(input.Furnaces[0].MassFlowRate, input.Furnaces[2].MassFlowRate, 3);
            // Only the maximum gets a relative slack; the minimum must hold exactly.
            Assert.InRange(output.InputStreamMassFlowRate[0], input.Streams[0].MinimumMassFlowRate, input.Streams[0].MaximumMassFlowRate * 1.000001);
        }

        [Fact]
        public void DearerEthyleneMakesMoreEthylene()
        {
            RFurnaceBankInput host = Sample.Read("bank-optimise.xml");
            // Both production maxima are set to 100 and the propylene factor is held at 2000, so
            // only the ethylene factor differs between the runs: 500, then tenfold at 5000.
            host.EthyleneMassFlowrateMaximum = 100.0;
            host.PropyleneMassFlowrateMaximum = 100.0;
            host.PropyleneProductionObjectiveFactor = 2000.0;
            host.EthyeneProductionObjectiveFactor = 500.0;
            FurnaceBankInput cheap;
            FurnaceBankOutput cheapOutput = new Sample().Calculate(host, out cheap);
            host.EthyeneProductionObjectiveFactor = 5000.0;
            FurnaceBankInput dear;
            FurnaceBankOutput dearOutput = new Sample().Calculate(host, out dear);

            // Raising the ethylene factor must lift furnace 0's control by more than 10 and total
            // ethylene by more than 5 percent.
            Assert.True(dear.Furnaces[0].Control > cheap.Furnaces[0].Control + 10.0);
            Assert.True(Ethylene(dearOutput) > Ethylene(cheapOutput) * 1.05);
        }

        [Fact]
        public void SoftLimitsThatCannotHoldWarnAndHardOnesFallBackToTheSchedule()
        {
            RFurnaceBankInput host = Sample.Read("bank-optimise.xml");
            host.Furnaces[0].FiringEfficiencyOverride = 0.3;
            Sample soft = new Sample();
            soft.Calculate(host);
            // Only the first 20 characters of the resource are matched, so whatever text follows
            // them in the logged warning does not affect the check.
            Assert.Contains(soft.Lines, line => line.StartsWith("Warning: " + Properties.Resources.FailedOnPenalties.Substring(0, 20), StringComparison.Ordinal));
            Assert.Contains(soft.Lines, line => line.StartsWith("Warning: ", StringComparison.Ordinal) && line.Contains("F1 Fired Duty"));

            // The host is read again so the lowered efficiency from the first half does not carry
            // into the second.
            host = Sample.Read("bank-optimise.xml");
            host.Furnaces[1].CurrentCokeThickness = 20.0;
            Sample hard = new Sample();
            FurnaceBankOutput output = hard.Calculate(host);
            Assert.True(hard.Has(MessageType.Error, Properties.Resources.XlpSolverNlpNotFeasible));
            Assert.True(hard.Has(MessageType.Information, Properties.Resources.Fallback));
            // The host rate is scaled by 1000/3600 and the output divided by 1 + 0.5 to remove
            // steam, as in feed = mass flow / (1 + ratio); a host rate of 36 gives 10, matching an
            // output of 15.
            Assert.Equal(host.Furnaces[1].MassFlowRate * 1000.0 / 3600.0, output.Furnaces[1].MassFlowRate / (1.0 + 0.5), 3);
        }

        [Fact]
        public void CachedEquationSetIsRebuiltInPlaceAndSolvesAgain()
        {
            Sample log = new Sample();
            FurnaceBankInput input;
            log.Calculate(Sample.Read("bank-optimise.xml"), out input);
            double[,] manifold = input.GetManifold(input.LineupSelection);
            FurnaceBankOutput first = new FurnaceBankOutput(input);
            FurnaceBankOutput second = new FurnaceBankOutput(input);

            // the second connector finds the first one's equations and solver still cached under the bank's id
            using (LpConnector built = new LpConnector(log, false, input, manifold))
            {
                // Build, Solve and Extract are called in that order on each connector, and Solve's
                // result is asserted before anything is extracted.
                built.Build(true, null, null);
                Assert.True(built.Solve(manifold));
                built.Extract(input, first);
                // The nested using keeps the first connector alive while the second is built from
                // the same input and manifold.
                using (LpConnector rebuilt = new LpConnector(log, false, input, manifold))
                {
                    rebuilt.Build(true, null, null);
                    Assert.True(rebuilt.Solve(manifold));
                    rebuilt.Extract(input, second);
                }
            }

            // Both objectives must agree to four decimals.
            Assert.Equal(first.Objective, second.Objective, 4);
        }

        [Fact]
        public void DebugWritesTheMpsFileAndDumpsTheEquations()
        {
            string mps = DBSupport.TemporaryFile("EthyleneFurnace.mps");
            // The file is deleted first, so File.Exists can only pass if this run wrote it.
            File.Delete(mps);
            Sample log = new Sample();
            log.Calculate(Sample.Read("bank-optimise.xml"), true);

            Assert.True(File.Exists(mps));
            Assert.True(log.Has(MessageType.All, "Equation\tActual\tFormula"));
            Assert.True(log.Has(MessageType.All, "Furnace0TMT"));
            Assert.True(log.Has(MessageType.Debug, "Flow split : Furnace F1"));
        }

        [Fact]
        public void UnchangedInputReusesTheLastResult()
        {
            Sample log = new Sample();
            RFurnaceBankInput host = Sample.Read("bank-optimise.xml");
            FurnaceBankOutput first = log.Calculate(host);
            host.InputStreams[0].MassFlowRateMaximum *= 1.00001;
            // The stream maximum rises by one part in 100000 (100 becomes 100.001) before the
            // second calculation runs with the same log. OutputReused must then be logged and the
            // very same output object returned.
            FurnaceBankOutput second = new FurnaceBankCalculate().Calculate(new FurnaceBankInput(ref host), log, false);

            Assert.True(log.Has(MessageType.Information, Properties.Resources.OutputReused));
            Assert.Same(first, second);
        }

        [Theory]
        [InlineData("flow,0.01,100", MessageType.Optimization, "Penalty : Defibrilation")]
        [InlineData("control,0.01", MessageType.Error, "control")]
        [InlineData("pressure", MessageType.Error, "pressure")]
        public void DefibrillationHoldsAgainstTheLastInputs(string setting, MessageType type, string text)
        {
            // The setting becomes the comma-split pieces, e.g. "flow,0.01,100" gives {"flow",
            // "0.01", "100"}.
            object old = Set(typeof(CalculationSettings), "_defibrillate", setting.Split(','));
            try
            {
                Sample log = new Sample();
                RFurnaceBankInput host = Sample.Read("bank-optimise.xml");
                // The first run records the inputs that the second run, with the ethylene factor
                // raised by 20 percent, is held against.
                log.Calculate(host);
                host.EthyeneProductionObjectiveFactor *= 1.2;
                new FurnaceBankCalculate().Calculate(new FurnaceBankInput(ref host), log, false);

                Assert.True(log.Has(type, text));
                if (type == MessageType.Error)
                {
                    // A control error is formatted from DefibrillateData and a pressure error from
                    // DebrilateVariable, each with the setting's name.
                    string expected = text == "control" ? Properties.Resources.DefibrillateData : Properties.Resources.DebrilateVariable;
                    Assert.True(log.Has(type, string.Format(CultureInfo.CurrentCulture, expected, text)));
                }
            }
            finally
            {
                Set(typeof(CalculationSettings), "_defibrillate", old);
            }
        }

        [Fact]
        public void FeedAndDutyCostsEnterTheObjective()
        {
            RFurnaceBankInput host = Sample.Read("bank-optimise.xml");
            // The same host is reused, so the costly run differs from the free one only in the
            // feed cost of stream 0 and the duty cost of every furnace.
            FurnaceBankOutput free = new Sample().Calculate(host);
            host.InputStreams[0].FeedCostFactor = 600.0;
            for (int i = 0; i < host.NumberFurnaces; i++)
            {
                host.Furnaces[i].DutyCostFactor = 0.01;
            }
            Sample log = new Sample();
            FurnaceBankOutput costly = log.Calculate(host);

            Assert.True(log.Has(MessageType.Optimization, "Penalty : Feed cost"));
            Assert.True(log.Has(MessageType.Optimization, "Penalty : Duty cost"));
            // The costs must cut stream 0's flow by more than 5 percent.
            Assert.True(costly.InputStreamMassFlowRate[0] < free.InputStreamMassFlowRate[0] * 0.95);
        }
    }
}

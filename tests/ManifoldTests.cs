using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace.Properties;
using BelneLia.ProcessTools.Maths;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// ManifoldCalc (pass-through, Powell, anneal, the LP of each type), the LP's own error messages,
    /// the bank's schedule algorithms when optimisation is off, and the maths they rest on.
    /// </summary>
    public class ManifoldTests
    {
        /// <summary>
        /// Three furnaces, two streams. F0 and F1 are load-balance group 1, fed by S0 only; F2 takes S0 and
        /// all of S1 and is scheduled at 40, above its maximum of 35. S0 (90) and S1 (10) can both be met.
        /// The S0 split to F2 is locked at 10/80 of S0 (the manifold's S0 column is 35, 35, 10).
        /// </summary>
        private static ManifoldCalc Case(ManifoldSettings settings)
        {
            ManifoldCalc calc = settings == null
                ? new ManifoldCalc(3, 2, new Sample())
                : new ManifoldCalc(3, 2, new Sample(), settings);
            double[] schedule = { 35.0, 35.0, 40.0 };
            double[] maximum = { 40.0, 40.0, 35.0 };
            for (int i = 0; i < 3; i++)
            {
                calc.InputFurnaceFlow[i] = schedule[i];
                calc.InputFurnaceMinimumFlow[i] = 20.0;
                calc.InputFurnaceMaximumFlow[i] = maximum[i];
            }
            calc.InputFurnaceLoadBalanceGroup[0] = 1;
            calc.InputFurnaceLoadBalanceGroup[1] = 1;
            calc.InputStreamFlow[0] = 90.0;
            calc.InputStreamMinimumFlow[0] = 80.0;
            calc.InputStreamMaximumFlow[0] = 100.0;
            calc.InputStreamFlow[1] = 10.0;
            calc.InputStreamMinimumFlow[1] = 0.0;
            calc.InputStreamMaximumFlow[1] = 20.0;
            calc.InputManifold[0, 0] = 35.0;
            calc.InputManifold[1, 0] = 35.0;
            calc.InputManifold[2, 0] = 10.0;
            calc.InputManifold[2, 1] = 10.0;
            calc.InputManifoldLocks[2, 0] = true;
            return calc;
        }

        /// <summary>Every furnace within its limits, every stream at its schedule (both can be met).</summary>
        private static void AssertLimitsAndSchedules(ManifoldCalc calc, double tolerance)
        {
            for (int i = 0; i < calc.NumberFurnaces; i++)
            {
                Assert.InRange(calc.OutputFurnaceFlow[i], calc.InputFurnaceMinimumFlow[i] - tolerance,
                    calc.InputFurnaceMaximumFlow[i] + tolerance);
            }
            for (int j = 0; j < calc.NumberStreams; j++)
            {
                Assert.Equal(calc.InputStreamFlow[j], calc.OutputStreamFlow[j], tolerance);
            }
        }

        [Fact]
        public void CalculatePassThroughSplitsEachFurnaceScheduleByItsFractions()
        {
            ManifoldCalc calc = Case(null);
            calc.CalculatePassThrough();
            Assert.Equal(35.0, calc.OutputManifoldFlows[0, 0], 9);
            Assert.Equal(20.0, calc.OutputManifoldFlows[2, 0], 9);
            Assert.Equal(20.0, calc.OutputManifoldFlows[2, 1], 9);
            Assert.Equal(90.0, calc.OutputStreamFlow[0], 9);
            Assert.Equal(20.0, calc.OutputStreamFlow[1], 9);
            Assert.Equal(0.5, calc.OutputManifoldFractions[2, 1], 9);
        }

        [Fact]
        public void CalculateOptimumMovesFlowIntoTheLimits()
        {
            // Powell starts from S0 shared equally (F2 at 40, above its maximum). It stalls on the
            // objective's kinks with the group unequal (35 and 30), so the group is not asserted here.
            ManifoldCalc calc = Case(null);
            calc.CalculateOptimum();
            AssertLimitsAndSchedules(calc, 1.0E-3);
        }

        [Fact]
        public void CalculateAnnealMovesFlowIntoTheLimitsAndBalancesTheGroup()
        {
            // Random search: the group's balance is a weak (squared, relative) penalty, so near-equal only
            ManifoldCalc calc = Case(null);
            calc.CalculateAnneal();
            AssertLimitsAndSchedules(calc, 0.05);
            Assert.Equal(calc.OutputFurnaceFlow[0], calc.OutputFurnaceFlow[1], 2.0);
        }

        [Theory]
        [InlineData(ManifoldCalc.LPType.Furnace)]
        [InlineData(ManifoldCalc.LPType.FeedMaxFlow)]
        [InlineData(ManifoldCalc.LPType.FeedHonourSplit)]
        public void CalculateLPMeetsLimitsLocksAndGroups(ManifoldCalc.LPType lpType)
        {
            // NaN: no schedule for the group, so only the balance keeps it equal and only the lock holds F2 back
            ManifoldCalc calc = Case(null);
            calc.InputFurnaceFlow[0] = double.NaN;
            calc.InputFurnaceFlow[1] = double.NaN;
            calc.CalculateLP(lpType);
            AssertLimitsAndSchedules(calc, 1.0E-6);
            Assert.Equal(calc.OutputFurnaceFlow[0], calc.OutputFurnaceFlow[1], 6);
            if (lpType != ManifoldCalc.LPType.Furnace)
            {
                // The lock holds F2's share of S0 at 10/80 although F2 wants more (unlocked, FeedMaxFlow gives it 25)
                Assert.Equal(90.0 * 10.0 / 80.0, calc.OutputManifoldFlows[2, 0], 6);
            }

            // The solved splits go back into the input, and a later pass starts from them
            calc.ReloadOutputManifold();
            double[,] solved = (double[,])calc.OutputManifoldFractions.Clone();
            for (int i = 0; i < calc.NumberFurnaces; i++)
            {
                for (int j = 0; j < calc.NumberStreams; j++)
                {
                    Assert.Equal(calc.OutputManifoldFractions[i, j], calc.InputManifoldFractions[i, j]);
                }
            }
            calc.InputFurnaceFlow[0] = 35.0;
            calc.InputFurnaceFlow[1] = 35.0;
            calc.CalculatePassThrough();
            for (int i = 0; i < calc.NumberFurnaces; i++)
            {
                for (int j = 0; j < calc.NumberStreams; j++)
                {
                    Assert.Equal(solved[i, j], calc.OutputManifoldFractions[i, j], 9);
                }
            }
        }

        [Fact]
        public void CalculateLPReportsUnboundedAndErrorLPs()
        {
            // A flow value that outweighs every penalty for exceeding a limit makes the LP unbounded
            string path = Path.Combine(Path.GetTempPath(), "tmanifold-" + Guid.NewGuid().ToString("N") + ".config");
            try
            {
                File.WriteAllText(path,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>"
                    + "<section name=\"manifoldSettings\" type=\"System.Configuration.AppSettingsSection, System.Configuration, "
                    + "Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\"/></configSections>"
                    + "<manifoldSettings><add key=\"valueFlow\" value=\"-100000\"/></manifoldSettings></configuration>");
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = path;
                ManifoldSettings settings = new ManifoldSettings(
                    ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
                ArithmeticException unbounded = Assert.Throws<ArithmeticException>(
                    () => Case(settings).CalculateLP(ManifoldCalc.LPType.FeedMaxFlow));
                Assert.Equal(Resources.ManifoldLPSolutionIsNotBounded, unbounded.Message);
            }
            finally
            {
                File.Delete(path);
            }

            // NaN means "no limit"; an infinite limit cannot go into the LP
            ManifoldCalc calc = Case(null);
            calc.InputFurnaceMaximumFlow[0] = double.PositiveInfinity;
            ArithmeticException error = Assert.Throws<ArithmeticException>(() => calc.CalculateLP(ManifoldCalc.LPType.Furnace));
            Assert.Equal(Resources.ErrorSolvingManifoldLP, error.Message);
        }

        [Fact]
        public void SimpleLPFindsAnInfeasibleModel()
        {
            // ManifoldCalc's rows always admit zero flows, so its infeasible message needs SimpleLP itself
            SimpleLP set = new SimpleLP();
            SimpleLP.Variable x = set.CreateVariable("x");
            set.CreateObjective("Objective").Add(1, x);
            set.CreateEquation("Negative", SimpleLP.EquationType.LessThan, -1).Add(1, x);
            set.Solve();
            Assert.Equal(SimpleLP.SolveStatus.Infeasible, set.Status);
        }

        [Theory]
        [InlineData(1, "Normal")]
        [InlineData(2, "CoCrack")]
        [InlineData(3, "CoCrack")]
        [InlineData(4, "CoCrack")]
        [InlineData(4, "Normal")]
        public void ScheduleWithoutOptimisationKeepsFurnacesInLimitsAndCarriesTheNaphtha(int algorithm, string lineup)
        {
            FieldInfo field = typeof(CalculationSettings).GetField("_nonLPAlgorithm", BindingFlags.Static | BindingFlags.NonPublic);
            int saved = (int)field.GetValue(null);
            try
            {
                field.SetValue(null, algorithm);
                RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
                host.LineupSelection = lineup;
                FurnaceBankInput input;
                FurnaceBankOutput output = new Sample().Calculate(host, out input);

                double furnaceTotal = 0;
                for (int i = 0; i < input.Furnaces.Count; i++)
                {
                    FurnaceInput furnace = input.Furnaces[i];
                    double feed = output.Furnaces[i].MassFlowRate / (1.0 + furnace.SteamHydrocarbonRatio);
                    Assert.InRange(feed, furnace.MinimumFlow - 1.0E-6, furnace.MaximumFlow + 1.0E-6);
                    furnaceTotal += feed;
                }
                double streamTotal = 0;
                for (int j = 0; j < input.Streams.Count; j++)
                {
                    streamTotal += output.InputStreamMassFlowRate[j];
                }
                Assert.Equal("Naphtha", input.Streams[0].StreamName);
                Assert.Equal(input.Streams[0].ScheduledMassFlowRate, output.InputStreamMassFlowRate[0], 3);
                Assert.Equal(streamTotal, furnaceTotal, 3);
                if (algorithm == 4 && lineup == "CoCrack")
                {
                    // Only the LP schedule honours the lineup's lock: F3 takes 0.3 of the propane recycle
                    Assert.Equal(0.3 * output.InputStreamMassFlowRate[2], output.FeedStreamFlowsToFurnaces()[2, 2], 6);
                }
            }
            finally
            {
                field.SetValue(null, saved);
            }
        }

        [Fact]
        public void RootBrentFindsABracketedRootAndNaNOtherwise()
        {
            RootBrent brent = new RootBrent();
            Func<double, double> f = delegate(double x) { return x * x - 2.0; };
            Assert.Equal(Math.Sqrt(2.0), brent.FindRoot(f, 0.0, 2.0), 7);
            Assert.True(double.IsNaN(brent.FindRoot(f, 2.0, 3.0)));
        }

        [Fact]
        public void PowellReachesTheMinimumOfTheRosenbrockValley()
        {
            RootN optimizer = new RootN();
            double[] x = { -1.2, 1.0 };
            double value = optimizer.Powell(delegate(double[] p)
                {
                    return 100.0 * (p[1] - p[0] * p[0]) * (p[1] - p[0] * p[0]) + (1.0 - p[0]) * (1.0 - p[0]);
                }, x);
            Assert.Equal(1.0, x[0], 3);
            Assert.Equal(1.0, x[1], 3);
            Assert.True(value < 1.0E-6);
        }
    }
}

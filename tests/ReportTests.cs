/*
 * Tests that build a small nonlinear model, solve it with the Xlp solver, and check what the
 * reporting methods of EquationCheck produce from it: the HTML solution report, the text and log
 * dumps, the square-system report and the PIMS checkout text. Model and Solved supply a maximised,
 * solved model. Load and Row parse an HTML report and find table cells by section heading and row
 * name. Each test gets its own temporary folder, created in the constructor and removed in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using BelneLia.Ethylene.Furnace.Properties;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Maths.Xlp;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// HTML reports on the NLP (EquationCheck.ReportOnSolution, ReportSquare), its dumps and the PIMS checkout.
    /// </summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// Unique to each test instance, because xUnit creates a new instance for each test, so
        /// tests never share or overwrite each other's files.
        /// </summary>
        private readonly string _folder;

        public ReportTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so folders from parallel or
            // repeated runs never collide.
            _folder = Path.Combine(Path.GetTempPath(), "treport-" + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive flag removes the files the test wrote; without it Delete throws
            // because the folder is not empty.
            Directory.Delete(_folder, true);
        }

        // maximise total = x + y + 5  with  45 + constant >= x + k*y + constant, x in [0, 40] (scaling 10),
        // y in [0, 10], k fixed at 2, p = x*y, spare used nowhere: x = 40, y = 2.5, total = 47.5, p = 100
        private static NlpEquationSet Model(double constant)
        {
            NlpEquationSet set = new NlpEquationSet();
            set.BeginBuild();
            NlpVariable x = set.CreateVariable("x", 0.0, 40.0, 20.0);
            NlpVariable y = set.CreateVariable("y", 0.0, 10.0, 1.0);
            // Equal minimum, maximum and initial value make k fixed at 2.
            NlpVariable k = set.CreateVariable("k", 2.0, 2.0, 2.0);
            NlpVariable total = set.CreateVariable("total", 0.0, 1000.0, 20.0);
            NlpVariable p = set.CreateVariable("p", 0.0, 1000.0, 20.0);
            set.CreateVariable("spare", 0.0, 1.0, 0.5);
            // Stored as -total + x + y + 5 = 0, which the formula prints back as total = x + y +
            // 5.
            set.CreateEquation("Plant_Total", NlpEquationType.Equal, 0.0).AddTerm(-1.0, total).AddTerm(1.0, x).AddTerm(1.0, y).AddTermConstant(5.0);
            set.CreateEquation("Plant_Product", NlpEquationType.Equal, 0.0).AddTerm(-1.0, p).AddTerm(1.0, x, y);
            // The constant sits on both sides, so the feasible region never depends on it: with x
            // at 40 the bound leaves 45 - 40 = 5 for 2y, giving y = 2.5 for any constant.
            set.CreateEquation("Plant_Limit", NlpEquationType.GreaterOrEqual, 45.0 + constant).AddTerm(1.0, x).AddTerm(1.0, k, y).AddTermConstant(constant);
            set.CreateEquation("Objective", NlpEquationType.Objective, 0.0).AddTerm(1.0, total);
            set.CreateCollection("Feeds", NlpDictionary.TransferDirection.Input).Add(x);
            set.CreateCollection("Products", NlpDictionary.TransferDirection.Output).Add(total);
            set.EndBuild();
            set.SetScale(ScalingMode.NearestDecade, false, ScalingMode.NearestDecade);
            return set;
        }

        private static XlpSolver Solved(NlpEquationSet set)
        {
            XlpSolver solver = new XlpSolver("ReportTests");
            // Maximising total = x + y + 5 pushes x to its upper bound of 40 before y takes up
            // what the limit leaves.
            solver.Settings["SENSE"] = "maximise";
            solver.Build(set, null);
            // A zero status is required here, so every caller receives a solver that already holds
            // a solution.
            Assert.Equal(0, solver.Solve());
            return solver;
        }

        private static string G4(double value)
        {
            // Expected strings use the current culture, so they match numbers formatted in that
            // same culture whatever the decimal separator is.
            return value.ToString("G4", CultureInfo.CurrentCulture);
        }

        private static XmlDocument Load(string fileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // With Ignore, a DOCTYPE in the report is skipped; the reader's default setting would
            // throw on it.
            settings.DtdProcessing = DtdProcessing.Ignore;
            XmlDocument document = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                document.Load(reader);
            }
            return document;
        }

        // the cells of the table row headed by name, under the section whose heading is section
        private static XmlNodeList Row(XmlDocument document, string section, string name)
        {
            // Matches a div whose h2 text equals section, then any tr beneath it whose first th
            // equals name.
            XmlNode row = document.SelectSingleNode("//div[h2='" + section + "']//tr[th[1]='" + name + "']");
            Assert.True(row != null, "no row " + name + " under " + section);
            // Cells come back in document order with the header cell first, so index 0 is the name
            // and the data cells start at index 1.
            return row.SelectNodes("th|td");
        }

        [Fact]
        public void ReportOnSolution_SavesVariablesSolvedValuesAndFormulas()
        {
            NlpEquationSet set = Model(2.0);
            using (XlpSolver solver = Solved(set))
            {
                string algebraic = Path.Combine(_folder, "model.txt");
                // The algebraic text must exist on disk before the report is written, because the
                // report reads it in as a section.
                solver.RenderAlgebraic(algebraic);
                string fileName = Path.Combine(_folder, "solution.html");
                // The final two arguments give the heading and the file whose text appears under
                // that heading.
                EquationCheck.ReportOnSolution("Bank NLP", fileName, set, null, false, null, solver, "Algebraic", algebraic);

                XmlDocument document = Load(fileName);
                Assert.Equal("Bank NLP", document.SelectSingleNode("/html/head/title").InnerText);

                // Checks: NlpEquationSet.Check finds the unused variable
                XmlNode checks = document.SelectSingleNode("//div[h2='" + Resources.Checks + "']");
                Assert.Contains("spare not used in any equations", checks.SelectSingleNode("ul").InnerText);

                // variables: collection x (an input) in solver terms x/10 times its scaling, at its maximum
                XmlNodeList x = Row(document, Resources.Variables, "x");
                // x[4] and x[5] are the fifth and sixth cells of the row; the sixth is the solved
                // value 40, at the bound of 40.
                Assert.Equal(G4(10.0), x[4].InnerText);
                Assert.Equal(G4(40.0), x[5].InnerText);
                Assert.Contains("LightBlue", x[5].Attributes["style"].Value);
                Assert.Equal("Plant_Limit, Plant_Product, Plant_Total", x[6].InnerText);
                XmlNodeList total = Row(document, Resources.Variables, "total");
                Assert.Equal(G4(47.5), total[5].InnerText);
                XmlNodeList p = Row(document, Resources.Variables, "p");
                Assert.Equal(G4(100.0), p[5].InnerText);

                // equations: the solved value adds the constant terms back; formula names link to the variables
                XmlNodeList limit = Row(document, Resources.Equations, "Plant_Limit");
                // Traced: x + k*y = 40 + 2*2.5 = 45, plus the constant term 2, gives 47.
                Assert.Equal(G4(47.0), limit[2].InnerText);
                Assert.Equal("47 >= x + k*y + 2", limit[3].InnerText);
                // Variable names in the formula become links to anchors of the form V_ plus the
                // variable name.
                Assert.NotNull(limit[3].SelectSingleNode("span/a[@href='#V_y']"));
                XmlNodeList product = Row(document, Resources.Equations, "Plant_Product");
                Assert.Equal("p = x*y", product[3].InnerText);
                Assert.Equal("total = x + y + 5", Row(document, Resources.Equations, "Plant_Total")[3].InnerText);

                // the additional file is included as a section of its own
                XmlNode included = document.SelectSingleNode("//div[h2='Algebraic']/pre");
                Assert.Contains("Plant_Limit", included.InnerText);
            }
        }

        [Fact]
        public void Formula_KeepsConstantTermOfOne()
        {
            // NlpEquationTerm.ToString drops a coefficient of 1, so a constant term of 1 prints as nothing
            NlpEquationSet set = Model(1.0);
            // With constant 1 the right-hand side is 45 + 1 = 46.
            Assert.Equal("46 >= x + k*y + 1", set.Equations["Plant_Limit"].Formula);
        }

        [Fact]
        public void Dump_ListsSolvedValuesToLogAndFile()
        {
            NlpEquationSet set = Model(2.0);
            using (XlpSolver solver = Solved(set))
            {
                Sample log = new Sample();
                // The same dump goes once to the log and once to a file, so the two can be
                // compared line for line.
                EquationCheck.Dump(log, set, solver);
                string fileName = Path.Combine(_folder, "dump.txt");
                EquationCheck.Dump(fileName, set, solver);
                string[] lines = File.ReadAllLines(fileName);

                // The fields are tab-separated, with numbers in the same G4 format as the report.
                string variable = "x\t" + G4(0.0) + "\t" + G4(40.0) + "\t" + G4(20.0) + "\t" + G4(10.0) + "\t" + G4(40.0);
                // the equation's value is the row activity, without its constant term
                string equation = "Plant_Limit\t" + G4(45.0) + "\t47 >= x + k*y + 2\t1";
                Assert.Contains(variable, lines);
                Assert.Contains(equation, lines);
                // Every line written to the file has exactly one matching log entry.
                Assert.Equal(lines.Length, log.Lines.Count);
                Assert.True(log.Has(MessageType.Debug, variable));
                Assert.True(log.Has(MessageType.Debug, equation));
            }
        }

        [Fact]
        public void ReportSquare_ListsOverspecifiedEquation()
        {
            NlpEquationSet set = new NlpEquationSet();
            set.BeginBuild();
            NlpVariable z = set.CreateVariable("z", 0.0, 10.0, 1.0);
            NlpVariable w = set.CreateVariable("w", 0.0, 10.0, 1.0);
            NlpVariable v = set.CreateVariable("v", 0.0, 10.0, 1.0);
            // FixA and FixB both fix z, at 3 and 4; the report names FixB as defining z and FixA
            // as overspecified.
            set.CreateEquation("FixA", NlpEquationType.Equal, 3.0).AddTerm(1.0, z);
            set.CreateEquation("FixB", NlpEquationType.Equal, 4.0).AddTerm(1.0, z);
            set.CreateEquation("Link", NlpEquationType.Equal, 0.0).AddTerm(-1.0, w).AddTerm(1.0, v);
            set.EndBuild();

            // ReportSquare always shows its report: xdg-open is stood in for by /bin/true
            string opener = Path.Combine(_folder, "xdg-open");
            // Waiting for ln to exit makes sure the symlink exists before PATH points at the
            // folder.
            using (Process link = Process.Start("/bin/ln", "-s /bin/true \"" + opener + "\""))
            {
                link.WaitForExit();
            }
            // A snapshot of the existing reports, so only files created during this call are
            // considered.
            List<string> before = new List<string>(Directory.GetFiles(Path.GetTempPath(), "Report*.html"));
            string path = Environment.GetEnvironmentVariable("PATH");
            // A unique title picks out this test's report among any others in the shared temporary
            // folder.
            string title = "Square " + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            string shown = null;
            try
            {
                // Prepending the folder means a lookup of xdg-open on PATH finds the symlink to
                // /bin/true first.
                Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + path);
                EquationCheck.ReportSquare(title, set, new List<string> { "PIMS line" });
            }
            finally
            {
                // PATH belongs to the whole process, so it is restored in finally even if
                // ReportSquare throws.
                Environment.SetEnvironmentVariable("PATH", path);
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), "Report*.html"))
                {
                    // only this test's report (other runs may show theirs meanwhile)
                    if (!before.Contains(file) && File.ReadAllText(file).Contains(title))
                    {
                        shown = File.ReadAllText(file);
                        // The report lies outside _folder, so Dispose would not remove it.
                        File.Delete(file);
                    }
                }
            }

            Assert.NotNull(shown);
            XmlDocument document = new XmlDocument();
            // Parsing starts at the html element, so anything written before it is not given to
            // LoadXml.
            document.LoadXml(shown.Substring(shown.IndexOf("<html", StringComparison.Ordinal)));
            string defining = document.SelectSingleNode("//div[h2='" + Resources.EquationsDefiningVariables + "']").InnerText;
            Assert.Contains(string.Format(CultureInfo.CurrentCulture, Resources.EquationDefines, "FixB", "z"), defining);
            Assert.Contains(string.Format(CultureInfo.CurrentCulture, Resources.EquationOverspecified, "FixA"), defining);
            // Link involves only w and v, which no other equation touches, so it is not listed.
            Assert.DoesNotContain("Link", defining);
            Assert.Contains("PIMS line", document.SelectSingleNode("//div[h2='" + Resources.PIMSInformation + "']/pre").InnerText);
        }

        [Fact]
        public void PimsCheckout_ReturnsStandInDegreesOfFreedom()
        {
            NlpEquationSet set = Model(2.0);
            using (XlpSolver solver = new XlpSolver("ReportTests"))
            {
                solver.Build(set, null);
                // XlpSolver has no SaveToFile: the adaptor's model is reached through its private manager
                FieldInfo field = typeof(XlpSolver).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Instance);
                string model = Path.Combine(_folder, "bank.xlp");
                XlpConnector.SaveToFile((XlpManagerReference)field.GetValue(solver), model);

                // The oomf directory is looked up beside the assembly that contains EquationCheck.
                string oomf = Path.Combine(Path.GetDirectoryName(typeof(EquationCheck).Assembly.Location), "oomf");
                List<string> info = new List<string>();
                EquationCheck.PimsCheckout(model, oomf, info);

                // 6 variables, k fixed, 2 equalities (Plant_Total, Plant_Product): 5 - 2 = 3
                Assert.Contains("Block b1 (xlpadap): model bank.xlp loaded, 6 variables, 4 equations.", info);
                // Lines that contain "analysis" are excluded so that only the line carrying the
                // count matches.
                string dof = info.Find(line => line.TrimStart().StartsWith("Degrees of freedom ", StringComparison.Ordinal) && !line.Contains("analysis"));
                Assert.NotNull(dof);
                string[] words = dof.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting "Degrees of freedom 3" on spaces gives Degrees, of, freedom, 3, so the
                // count is at index 3.
                Assert.Equal(3, int.Parse(words[3], CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public void RebuildingTheSameSetChangesTheSolversModelInPlace()
        {
            NlpEquationSet set = Model(0.0);
            using (XlpSolver solver = Solved(set))
            {
                // With constant 0 the first solve puts x at its bound of 40.
                Assert.Equal(40.0, set.Variables.Get("x").VariableValue(solver), 4);
                set.Variables.Get("x").Maximum = 30.0;
                // The same set is built again after its bound changed, and the next solve reflects
                // the new maximum.
                solver.Build(set, null);
                Assert.Equal(0, solver.Solve());
                Assert.Equal(30.0, set.Variables.Get("x").VariableValue(solver), 4);
                // With x capped at 30, the limit leaves 45 - 30 = 15 for 2y, so y = 7.5; the last
                // argument compares to 4 decimal places.
                Assert.Equal(7.5, set.Variables.Get("y").VariableValue(solver), 4);
            }
        }
    }
}

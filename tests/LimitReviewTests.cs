/*
 * Runs the sample bank with furnace F1 pushed past its limits, then checks the constraint XML that
 * FurnaceBankCalculate builds for a bank. It also checks the list grid and the tabbed review form
 * built from that XML, and the advice the rule engine gives on the review control's document.
 * FurnaceBankCalculate keeps the results of the last calculation in static state, which
 * GetConstraintData, CanShowFurnaceBankConstraints and AddFurnaceBankConstraints read and Release
 * clears. For that reason each test calculates before it reads, and two tests call Release to
 * check the empty case. Rows are matched by the furnace text in column 1 and the parameter text in
 * column 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;
using BelneLia.ProcessTools.Rules;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// The limit review of a calculated bank: the constraint data, the grid that shows it, the review form and the advice.
    /// </summary>
    public class LimitReviewTests
    {
        /// <summary>
        /// Column 2 texts that identify the flow-rate row and the inlet-temperature range row.
        /// </summary>
        private const String FlowLine = "Flow rate";
        private const String InletLine = "Input InletTemperature";

        /// <summary>
        /// The scheduled sample bank with F1 given a maximum flow (30 t/h) below its scheduled 36 t/h, and an inlet
        /// temperature of 930 K (656.85 C), 10 % of the regression range above its top (646.85 C): a warning band.
        /// </summary>
        private static void CalculateBroken()
        {
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            // Schedule F1 at 36 t/h but cap it at 30, so the flow row breaks its maximum.
            host.Furnaces[0].MassFlowRateMaximumOverride = 30.0;
            host.Furnaces[0].InletTemperature = 930.0;
            new Sample().Calculate(host);
        }

        /// <summary>
        /// Scans the rows in document order and returns the first whose column 1 and column 2
        /// match, or null; callers use the result directly, so a missing row fails the test with a
        /// null reference.
        /// </summary>
        private static XmlElement Row(XmlDocument data, String furnace, String parameter)
        {
            foreach (XmlElement row in data.SelectNodes("/furnaceLimits/row"))
            {
                XmlNodeList cols = row.SelectNodes("col");
                if (cols[1].InnerText == furnace && cols[2].InnerText == parameter)
                {
                    return row;
                }
            }
            return null;
        }

        private static FurnaceLimitReviewControl ReviewControl(TabPage page)
        {
            // The review control is expected to be the first control on each bank's tab page.
            return (FurnaceLimitReviewControl)page.Controls[0];
        }

        [Fact]
        public void ConstraintDataMarksTheFurnacePastItsLimitAsError()
        {
            // Clearing first shows that a bank with no stored calculation gives null rather than
            // an empty document.
            FurnaceBankCalculate.Release();
            Assert.Null(FurnaceBankCalculate.GetConstraintData("Bank1"));
            CalculateBroken();
            Assert.Null(FurnaceBankCalculate.GetConstraintData("Bank2"));
            XmlDocument data = new XmlDocument();
            data.LoadXml(FurnaceBankCalculate.GetConstraintData("Bank1"));
            Assert.Equal("furnaceLimits", data.DocumentElement.Name);
            Assert.Equal("Bank1", data.DocumentElement.GetAttribute("furnaceBank"));
            // Seven header elements, one for each of the seven grid columns checked in the next
            // test.
            Assert.Equal(7, data.SelectNodes("/furnaceLimits/header").Count);
            XmlNodeList flow = Row(data, "F1", FlowLine).SelectNodes("col");
            // Column 3 of the flow row keeps success while columns 4 and 5 are errors; column 5,
            // the maximum, holds the override of 30.
            Assert.Equal("success", ((XmlElement)flow[3]).GetAttribute("state"));
            Assert.Equal("error", ((XmlElement)flow[4]).GetAttribute("state"));
            Assert.Equal("30", flow[5].InnerText);
            Assert.Equal("error", ((XmlElement)flow[5]).GetAttribute("state"));
            // Only that line is broken: the other furnaces' flows and the bank lines hold.
            Assert.Equal(2, data.SelectNodes("//col[@state='error']").Count);
            Assert.Equal("success", ((XmlElement)Row(data, "F2", FlowLine).SelectNodes("col")[5]).GetAttribute("state"));
            // A regression input past its range by more than the warning band is a warning, not an error.
            XmlNodeList inlet = Row(data, "F1", InletLine).SelectNodes("col");
            // 930 K less 273.15 is 656.85 C, 10 above the range top of 646.85, which is 10 % of
            // the 100-wide range and so falls in the warning band.
            Assert.Equal("656.85", inlet[4].InnerText);
            Assert.Equal("warning", ((XmlElement)inlet[5]).GetAttribute("state"));
            Assert.Equal("success", ((XmlElement)Row(data, "F2", InletLine).SelectNodes("col")[5]).GetAttribute("state"));
        }

        [Fact]
        public void UserGridControlShowsTheConstraintDataWithItsStates()
        {
            CalculateBroken();
            String xml = FurnaceBankCalculate.GetConstraintData("Bank1");
            XmlDocument data = new XmlDocument();
            data.LoadXml(xml);
            // The grid reads the same XML through an XPathDocument navigator, and its first child
            // control is the ListView.
            using (UserGridControl grid = new UserGridControl(new XPathDocument(new StringReader(xml)).CreateNavigator()))
            {
                ListView list = (ListView)grid.Controls[0];
                Assert.Equal(7, list.Columns.Count);
                Assert.Equal("Type", list.Columns[0].Text);
                Assert.Equal("Maximum", list.Columns[5].Text);
                // The value column is right-aligned and the units column left-aligned.
                Assert.Equal(HorizontalAlignment.Right, list.Columns[4].TextAlign);
                Assert.Equal(HorizontalAlignment.Left, list.Columns[6].TextAlign);
                // The grid shows one list item for each row element, and each item has seven
                // subitems.
                Assert.Equal(data.SelectNodes("/furnaceLimits/row").Count, list.Items.Count);
                ListViewItem flow = null;
                ListViewItem inlet = null;
                foreach (ListViewItem item in list.Items)
                {
                    Assert.Equal(7, item.SubItems.Count);
                    if (item.SubItems[1].Text == "F1" && item.SubItems[2].Text == FlowLine)
                    {
                        flow = item;
                    }
                    if (item.SubItems[1].Text == "F1" && item.SubItems[2].Text == InletLine)
                    {
                        inlet = item;
                    }
                }
                Assert.NotNull(flow);
                Assert.Equal("Furnace", flow.SubItems[0].Text);
                Assert.Equal("30", flow.SubItems[5].Text);
                Assert.Equal("t/h", flow.SubItems[6].Text);
                // Cells with the error state take ColourError and cells with the warning state
                // take ColourWarning, while column 3, marked success, takes neither colour.
                Assert.Equal(LimitReviewControl.ColourError, flow.SubItems[4].BackColor);
                Assert.Equal(LimitReviewControl.ColourError, flow.SubItems[5].BackColor);
                Assert.NotEqual(LimitReviewControl.ColourError, flow.SubItems[3].BackColor);
                Assert.NotNull(inlet);
                Assert.Equal(LimitReviewControl.ColourWarning, inlet.SubItems[5].BackColor);
                Assert.NotEqual(LimitReviewControl.ColourWarning, inlet.SubItems[3].BackColor);
            }
        }

        [Fact]
        public void ReviewFormHasATabForEachCalculatedBank()
        {
            new Sample().Calculate(Sample.Read("bank-schedule.xml"));
            Assert.True(FurnaceBankCalculate.CanShowFurnaceBankConstraints("Bank1"));
            // Only Bank1 appears in the schedule results, so Bank2 cannot be shown.
            Assert.False(FurnaceBankCalculate.CanShowFurnaceBankConstraints("Bank2"));
            XmlDocument data = new XmlDocument();
            data.LoadXml(FurnaceBankCalculate.GetConstraintData("Bank1"));
            using (FurnaceLimitReview one = new FurnaceLimitReview())
            using (FurnaceLimitReview unknown = new FurnaceLimitReview())
            using (FurnaceLimitReview all = new FurnaceLimitReview())
            {
                FurnaceBankCalculate.AddFurnaceBankConstraints(one, "Bank1");
                // An unknown bank adds no tab, and a null bank name adds a tab for each calculated
                // bank, here only Bank1.
                FurnaceBankCalculate.AddFurnaceBankConstraints(unknown, "Bank2");
                FurnaceBankCalculate.AddFurnaceBankConstraints(all, null);
                TabControl tabs = (TabControl)one.Controls[0];
                Assert.Single(tabs.TabPages);
                Assert.Equal("Bank1", tabs.TabPages[0].Text);
                Assert.Equal(data.SelectNodes("/furnaceLimits/row").Count, ReviewControl(tabs.TabPages[0]).ListView.Items.Count);
                Assert.Empty(((TabControl)unknown.Controls[0]).TabPages);
                Assert.Single(((TabControl)all.Controls[0]).TabPages);
            }
            FurnaceBankCalculate.Release();
            // After Release no bank can be shown, and a null bank name adds no tabs.
            Assert.False(FurnaceBankCalculate.CanShowFurnaceBankConstraints("Bank1"));
            using (FurnaceLimitReview none = new FurnaceLimitReview())
            {
                FurnaceBankCalculate.AddFurnaceBankConstraints(none, null);
                Assert.Empty(((TabControl)none.Controls[0]).TabPages);
            }
        }

        [Fact]
        public void AdviceNamesTheFurnacePastItsLimit()
        {
            CalculateBroken();
            using (FurnaceLimitReview form = new FurnaceLimitReview())
            {
                FurnaceBankCalculate.AddFurnaceBankConstraints(form, "Bank1");
                // The form is shown so that the control loads and enables its advice action.
                form.Show();
                FurnaceLimitReviewControl control = ReviewControl(((TabControl)form.Controls[0]).TabPages[0]);
                ToolStrip tools = null;
                foreach (Control child in control.Controls)
                {
                    // Keeps the last ToolStrip found among the control's children.
                    tools = child as ToolStrip ?? tools;
                }
                // Loading the control enables its advice action when the shipped schema and rules are found.
                Assert.True(control.CanAdvise());
                Assert.True(tools.Items["adviceButton"].Enabled);
                // As the advice action does.
                AdviceRuleEngine engine = new AdviceRuleEngine();
                control.InitAdviceEngine(engine);
                IList<String> advice = engine.Advise(control.Document);
                form.Close();
                // The advice comes in rule order: the feed-rate rule for F1 first, then the
                // regression-range rule for its inlet temperature.
                Assert.Equal(2, advice.Count);
                Assert.StartsWith("Furnace F1 is over its maximum feed rate: 36", advice[0], StringComparison.Ordinal);
                Assert.Contains("against a limit of 30 t/h", advice[0], StringComparison.Ordinal);
                Assert.StartsWith("Furnace F1: Input InletTemperature is 656.85 C, above the range of its regression (546.85 to 646.85)",
                    advice[1], StringComparison.Ordinal);
                // A document that does not follow the schema is refused (the action reports it), not advised on.
                XmlDocument broken = (XmlDocument)control.Document.Clone();
                XmlNode tube = broken.SelectSingleNode("/FurnaceCheck/FurnaceBank/Furnace/TubeTemperature");
                tube.ParentNode.RemoveChild(tube);
                Assert.ThrowsAny<XmlSchemaException>(() => engine.Advise(broken));
            }
        }

        [Fact]
        public void LimitHeldByTheOptimiserIsNotBroken()
        {
            // The optimised schedule drives Bank1's constraint data here in place of
            // bank-schedule.xml.
            new Sample().Calculate(Sample.Read("bank-optimise.xml"));
            XmlDocument data = new XmlDocument();
            data.LoadXml(FurnaceBankCalculate.GetConstraintData("Bank1"));
            // The optimiser holds the bank's ethylene at its maximum (within its own tolerance).
            XmlNodeList ethylene = Row(data, "Bank1", "Ethylene production").SelectNodes("col");
            // The ethylene value text must equal the maximum text exactly.
            Assert.Equal(ethylene[5].InnerText, ethylene[4].InnerText);
            // In XPath, @state!='success' selects only columns that have a state attribute whose
            // value differs from success, so columns without a state never count.
            Assert.Equal(0, data.SelectNodes("//col[@state!='success']").Count);
        }
    }
}

/*
 * Checks how the sample bank from bank-schedule.xml is tied to plant data: furnaces, streams,
 * lineup, manifold fractions and locks. Unknown bank, furnace or stream names must throw an
 * ArgumentException whose message is the formatted resource. Delump expands a 128-entry array into
 * the full composition list, and FurnaceBankOutput.Lump turns that list back into lump fractions.
 */
using System;
using System.Collections.Generic;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// The plant database and the host's structs: association, manifolds, lumping.
    /// </summary>
    public class PlantTests
    {
        [Fact]
        public void SampleBankAssociatesItsFurnacesStreamsAndLineup()
        {
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            FurnaceBankInput input;
            // The calculation runs only to produce the associated input; its output is not
            // checked.
            new Sample().Calculate(host, out input);

            Assert.Equal("F4", input.Furnaces[3].DBFurnace.Name);
            Assert.True(input.Furnaces[3].DBFurnace.IsRecycleFurnace);
            Assert.Equal(FeedStreamType.PropaneRecycle, input.Streams[2].DBStream.StreamType);
            Assert.Equal(LineUpType.FeedSplit, input.GetLineup().LineUpType);
            Assert.Equal("LiquidFeed", input.Furnaces[2].DBFurnaceLineup.RegressionSetName);

            double[,] manifold = input.GetManifold(input.LineupSelection);
            bool[,] locks = input.GetManifoldLock(input.LineupSelection);
            // Rows are furnaces and columns streams: stream 2's split is 0.3 to furnace 2 and 0.7
            // to furnace 3, and only the 0.3 share is locked.
            Assert.Equal(0.34, manifold[0, 0]);
            Assert.Equal(0.3, manifold[2, 2]);
            Assert.Equal(0.7, manifold[3, 2]);
            Assert.Equal(0.0, manifold[3, 0]);
            Assert.True(locks[2, 2]);
            Assert.False(locks[3, 2]);
        }

        [Theory]
        [InlineData("bank", "Bank9")]
        [InlineData("furnace", "F9")]
        [InlineData("stream", "Ethane")]
        public void UnknownNamesGiveTheCodesOwnErrors(string what, string name)
        {
            RFurnaceBankInput host = Sample.Read("bank-schedule.xml");
            string expected;
            switch (what)
            {
                case "bank":
                    host.FurnaceBankName = name;
                    expected = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.InvalidFurnaceBank, name);
                    break;
                case "furnace":
                    host.Furnaces[1].FurnaceName = name;
                    // Furnace and stream messages take the bank name "Bank1" before the unknown
                    // name.
                    expected = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.InvalidFurnace, "Bank1", name);
                    break;
                default:
                    host.InputStreams[0].StreamName = name;
                    expected = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.InvalidStream, "Bank1", name);
                    break;
            }

            ArgumentException error = Assert.Throws<ArgumentException>(() => new Sample().Calculate(host));
            Assert.Equal(expected, error.Message);
        }

        [Fact]
        public void LumpedCompositionDelumpsTo128ComponentsAndLumpsBack()
        {
            double[] lumps = new double[128];
            lumps[3] = 30.0;   // C2H4
            lumps[8] = 20.0;   // C4 lump
            lumps[9] = 50.0;   // PyGas lump
            List<double> full = new List<double>();
            InputStream.Delump(true, lumps, full);

            // The list holds 128 entries and its total stays 100, so the lumps spread out without
            // any mass lost.
            Assert.Equal(128, full.Count);
            Assert.Equal(30.0, full[FurnaceSupport.CompositionNames.IndexOf("C2H4")], 9);
            double total = 0.0;
            foreach (double value in full)
            {
                total += value;
            }
            Assert.Equal(100.0, total, 9);

            // CompositionOutput leading zeros come before the composition in the list given to
            // Lump.
            List<double> outputs = new List<double>(new double[FurnaceSupport.CompositionOutput]);
            outputs.AddRange(full);
            List<double> back = new List<double>(new double[ComponentList.LumpingList.Components.Count]);
            FurnaceBankOutput.Lump(outputs, back, null);
            // Lumping returns fractions of the total, so 30 of 100 comes back as 0.3.
            Assert.Equal(0.3, back[3], 9);
            Assert.Equal(0.2, back[8], 9);
            Assert.Equal(0.5, back[9], 9);
        }

        [Fact]
        public void ComponentsMissingFromThePlantsSpyroVersionAreDropped()
        {
            double[] given = new double[128];
            given[FurnaceSupport.CompositionNames.IndexOf("NC7H16")] = 60.0;
            given[FurnaceSupport.CompositionNames.IndexOf("NC22H46")] = 40.0;
            List<double> full = new List<double>();
            // With false, NC22H46 is dropped to zero while NC7H16 keeps 60, and nothing is
            // renormalised to 100.
            InputStream.Delump(false, given, full);

            Assert.Equal(60.0, full[FurnaceSupport.CompositionNames.IndexOf("NC7H16")]);
            Assert.Equal(0.0, full[FurnaceSupport.CompositionNames.IndexOf("NC22H46")]);
        }
    }
}

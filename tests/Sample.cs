using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// The example's sample bank inputs (the host's structs) and a log that keeps what it is told.
    /// </summary>
    internal class Sample : IMessage
    {
        public readonly List<string> Lines = new List<string>();

        public void Log(MessageType messageType, string message)
        {
            Lines.Add(messageType + ": " + message);
        }

        public bool Has(MessageType messageType, string text)
        {
            return Lines.Exists(line => line.StartsWith(messageType + ": ") && line.Contains(text));
        }

        /// <summary>Reads bank-optimise.xml (lineup Normal, optimised) or bank-schedule.xml (lineup CoCrack, schedule, lumped naphtha).</summary>
        public static RFurnaceBankInput Read(string name)
        {
            using (StreamReader reader = new StreamReader(name))
            {
                return (RFurnaceBankInput)new XmlSerializer(typeof(RFurnaceBankInput)).Deserialize(reader);
            }
        }

        /// <summary>Calculates a host input as the host does, after clearing the calculation's caches.</summary>
        public FurnaceBankOutput Calculate(RFurnaceBankInput host, bool debug = false)
        {
            FurnaceBankInput input;
            return Calculate(host, out input, debug);
        }

        /// <summary>Calculates a host input as the host does, after clearing the calculation's caches, giving the bank input too.</summary>
        public FurnaceBankOutput Calculate(RFurnaceBankInput host, out FurnaceBankInput input, bool debug = false)
        {
            FurnaceBankCalculate.Release();
            input = new FurnaceBankInput(ref host);
            return new FurnaceBankCalculate().Calculate(input, this, debug);
        }
    }
}

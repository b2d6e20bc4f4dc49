/*
 * Reads a furnace bank input from the XML file named by the first argument, calculates it, and
 * writes the serialized output to standard output. The input is deserialized into the host type,
 * wrapped in FurnaceBankInput and passed to FurnaceBankCalculate with a console logger and the
 * debug flag. The output and the input are then saved into one result object. The manifold flows
 * and constraint data for the bank follow, and an optional review form comes last. An
 * ArgumentException exits with code 1, and the shared calculator state is released on every path
 * through the try block.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Furnace.Example
{
    /// <summary>
    /// Does the scheduling host's part: reads a bank input written as XML, calculates it and prints what the host reads back.
    /// Usage: Example.exe input.xml [--debug] [--review]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Sends messages to standard error so that standard output carries only the results.
        /// </summary>
        private class ConsoleLog : IMessage
        {
            public void Log(MessageType messageType, string message)
            {
                Console.Error.WriteLine(messageType + ": " + message);
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the optional review form.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Flags may appear in any position, but the input path must be args[0].
            bool debug = Array.IndexOf(args, "--debug") >= 0;
            bool review = Array.IndexOf(args, "--review") >= 0;
            RFurnaceBankInput host;
            using (StreamReader reader = new StreamReader(args[0]))
            {
                host = (RFurnaceBankInput)new XmlSerializer(typeof(RFurnaceBankInput)).Deserialize(reader);
            }
            try
            {
                FurnaceBankInput input = new FurnaceBankInput(ref host);
                FurnaceBankOutput output = new FurnaceBankCalculate().Calculate(input, new ConsoleLog(), debug);
                RFurnaceBankOutput result = new RFurnaceBankOutput();
                // The output and the input both write into the same result, output first.
                output.Save(ref result);
                input.Save(ref result);
                new XmlSerializer(typeof(RFurnaceBankOutput)).Serialize(Console.Out, result);
                Console.WriteLine();
                Console.WriteLine(FurnaceBankCalculate.GetManifoldFlows(host.FurnaceBankName));
                Console.WriteLine(FurnaceBankCalculate.GetConstraintData(host.FurnaceBankName));
                if (review)
                {
                    using (FurnaceLimitReview form = new FurnaceLimitReview())
                    {
                        FurnaceBankCalculate.AddFurnaceBankConstraints(form, host.FurnaceBankName);
                        // Blocks until the user closes the form.
                        Application.Run(form);
                    }
                }
                return 0;
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // Runs whether the try block succeeds or throws.
                FurnaceBankCalculate.Release();
            }
        }
    }
}

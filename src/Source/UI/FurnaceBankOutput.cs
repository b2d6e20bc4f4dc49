/*
 * Collects the results of one furnace bank calculation: a FurnaceOutput per furnace, a mass flow
 * rate per input stream, a furnace-by-stream flow matrix, and the objective and total flow. The
 * constructor sizes all of these from a FurnaceBankInput. Save writes them into an
 * RFurnaceBankOutput structure in three steps. It lets each FurnaceOutput save itself, then
 * replaces each flowing furnace's compositions with values lumped through
 * ComponentList.LumpingList. Finally it lumps the mass-flow-weighted sum over those furnaces into
 * bank totals with average molecular weights. Lump does the grouping and normalisation and is
 * shared by both lumping steps.
 */
using System;
using System.Collections.Generic;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// <para>FurnaceBankOutput returns the run conditions based upon the FurnaceBankInput and the outcome of the calculation.</para>
    /// </summary>
    public class FurnaceBankOutput
    {
        /// <summary>
        /// <para>List of FurnaceOutput</para>
        /// </summary>
        private List<FurnaceOutput> _furnaces;
        /// <summary>
        /// One entry per input stream, all 0.0 until filled by callers; InputStreamMassFlowRate
        /// returns the list itself, so callers change it in place.
        /// </summary>
        private List<double> _inputStreamMassFlowRate;
        private List<string> _lumpedCompositionNames;
        private List<double> _totalLumpedCompositions;
        private List<double> _totalLumpedMolecularWeights;
        /// <summary>
        /// Objective and total flow stay NaN until set through their properties.
        /// </summary>
        private double _totalMassFlowRate = double.NaN;
        private double _objective = double.NaN;
        /// <summary>
        /// Rows follow the furnace order and columns the stream order of the input given to the
        /// constructor.
        /// </summary>
        private double[,] _feedStreamFlowsToFurnaces;

        /// <summary>
        /// Gets/sets the objective value found during the calculation.
        /// </summary>
        public double Objective
        {
            get { return _objective; }
            set { _objective = value; }
        }

        /// <summary>
        /// Gets/sets the total mass flow rate found during the calculation.
        /// </summary>
        public double TotalMassFlowRate
        {
            get { return _totalMassFlowRate; }
            set { _totalMassFlowRate = value; }
        }

        public List<double> InputStreamMassFlowRate
        {
            get { return _inputStreamMassFlowRate; }
        }

        /// <summary>
        /// Returns the array itself, so callers fill it in place; Save does not write it.
        /// </summary>
        public double[,] FeedStreamFlowsToFurnaces()
        {
            return _feedStreamFlowsToFurnaces;
        }

        public void Save(ref  RFurnaceBankOutput output)
        {
            output.TotalMassFlowRate = Units.MassFlowrate.Orion.External(_totalMassFlowRate);

            // Fixed-capacity arrays; the Number* counts set below tell how many leading entries
            // hold data.
            output.InputStreamMassFlowRate = new double[20];

            output.LumpedCompositionNames = new string[128];

            output.TotalLumpedCompositions = new double[128];
            
            output.TotalLumpedMolecularWeights = new double[128];

            output.Furnaces = new RFurnaceOutput[50];

            output.NumberFurnaces = Furnaces.Count;

            // Each furnace writes its own slot first, which creates the Compositions array that
            // the lumping loop below overwrites.
            for (int f = 0; f < Furnaces.Count; f++)
            {
                _furnaces[f].Save(ref output.Furnaces[f]);
            }

            output.NumberInputStreams = _inputStreamMassFlowRate.Count;

            for (int f = 0; f < _inputStreamMassFlowRate.Count; f++)
            {
                output.InputStreamMassFlowRate[f] = Units.MassFlowrate.Orion.External(_inputStreamMassFlowRate[f]);
            }

            ComponentList lumping = ComponentList.LumpingList;

            // cumulativeBulkComposition has one slot per standard output; the other lists have one
            // per lumping-list component, and lumpedValid records which lumps are reported.
            List<double> cumulativeBulkComposition = new List<double>();
            List<double> cumulativeLumpedComposition = new List<double>();
            List<double> cumulativeWeights = new List<double>();
            List<bool> lumpedValid = new List<bool>();

            for (int j = 0; j < FurnaceSupport.StandardFurnaceOutputs.Count; j++)
            {
                cumulativeBulkComposition.Add(0.0);
            }

            for (int j = 0; j < lumping.Components.Count; j++)
            {
                cumulativeWeights.Add(0.0);
                cumulativeLumpedComposition.Add(0.0);
                lumpedValid.Add(lumping.Components[j].IsValid());
            }

            // Go over the list of furnaces
            for (int i = 0; i < Furnaces.Count; i++)
            {
                FurnaceOutput f = Furnaces[i];

                // A furnace with a flow of zero or less is skipped here whatever its input status,
                // and ends with no compositions.
                double mInF = f.MassFlowRate;

                int index = 0;

                // Only copy for running furnaces
                if (mInF > 0.0)
                {
                    // Go over the list bulk properties
                    for (int j = 0; j < FurnaceSupport.StandardFurnaceOutputs.Count; j++)
                    {
                        // Sums flow × value over furnaces, e.g. 10 × 0.5 + 30 × 0.3 = 14 for one
                        // entry over two furnaces; the normalisation in Lump later removes the
                        // flow scale.
                        cumulativeBulkComposition[j] += (mInF * f.Spyro[j]);
                    }

                    // cumulativeLumpedComposition is only scratch space here: Lump clears it
                    // first, so it holds this furnace's normalised lumps, not a running total.
                    FurnaceBankOutput.Lump(f.Spyro, cumulativeLumpedComposition, null);

                    for (int j = 0; j < cumulativeLumpedComposition.Count; j++)
                    {
                        if (lumpedValid[j])
                        {
                            // Only valid lumps are copied, packed to the front, so position k
                            // matches the k-th name written to LumpedCompositionNames below.
                            output.Furnaces[i].Compositions[index++] = cumulativeLumpedComposition[j];
                        }
                    }
                }

                // Clears the rest of the array, removing the raw compositions that
                // FurnaceOutput.Save left there.
                for (int j = index; j < output.Furnaces[i].Compositions.Length; j++)
                {
                    output.Furnaces[i].Compositions[j] = 0.0;
                }
                output.Furnaces[i].NumberCompositions = index;
            }

            // Create the lumped set of names
            int count = 0;

            // Names use the same validity filter and order as the compositions, so names and
            // values line up by position.
            for (int j = 0; j < cumulativeLumpedComposition.Count; j++)
            {
                if (lumpedValid[j])
                {
                    output.LumpedCompositionNames[count++] = lumping.Components[j].Component;
                }
            }
            output.NumberCompositions = count;


            // Lump the bulk composition and compute weights
            FurnaceBankOutput.Lump(cumulativeBulkComposition, cumulativeLumpedComposition, cumulativeWeights);

            // Create the lumped set of compositions
            count = 0;

            // Totals and average molecular weights come from the bulk sum lumped just above,
            // packed with the same filter as the names.
            for (int j = 0; j < cumulativeLumpedComposition.Count; j++)
            {
                if (lumpedValid[j])
                {
                    output.TotalLumpedCompositions[count] = cumulativeLumpedComposition[j];
                    output.TotalLumpedMolecularWeights[count] = cumulativeWeights[j];
                    count++;
                }
            }
            for (int j = count; j < output.TotalLumpedCompositions.Length; j++)
            {
                output.TotalLumpedCompositions[j] = 0.0;
                output.TotalLumpedMolecularWeights[j] = 0.0;
            }
        }

        /// <summary>
        /// Groups a full composition into the lumping-list components and scales the lumps to sum
        /// to 1; entries of fullComposition are read at 12 + CompositionIndex - 1.
        /// lumpCompositions, and weights when given, must have at least one slot per lumping
        /// component. weights may be null when molecular weights are not wanted, and it is not
        /// normalised.
        /// </summary>
        public static void Lump(List<double> fullComposition, List<double> lumpCompositions, List<double> weights)
        {
            ComponentList lumping = ComponentList.LumpingList;

            int count = lumping.Components.Count;

            double normalisation = 0;

            // Clears the outputs first, because lumps accumulate with += below.
            for (int i = 0; i < count; i++)
            {
                lumpCompositions[i] = 0;
                if (weights != null)
                {
                    weights[i] = 0;
                }
            }

            for (int i = 0; i < count; i++)
            {
                ComponentEntry lump = lumping.Components[i];

                if (lump.IsALump)
                {
                    for (int j = 0; j < lump.ChildComponents.Count; j++)
                    {
                        double component = fullComposition[12 + ((int)lump.ChildComponents[j].CompositionIndex) - 1];
                        double weight = lump.ChildComponents[j].MolecularWeight;

                        lumpCompositions[i] += component;
                        if (weights != null)
                        {
                            weights[i] += (component / weight);
                        }
                    }
                    if ((weights != null) && (lumpCompositions[i] > 0.0))
                    {
                        // A lump's weight becomes its sum divided by the sum of value / MW:
                        // children 0.2 with MW 28 and 0.1 with MW 42 give 0.3 / (0.00714 +
                        // 0.00238) ≈ 31.5. The division is skipped when the lump sum is not
                        // positive.
                        weights[i] = lumpCompositions[i] / weights[i];
                    }
                }
                else
                {
                    // A single component is copied unchanged and reports its own molecular weight.
                    double component = fullComposition[12 + ((int)lump.CompositionIndex) - 1];
                    double weight = lump.MolecularWeight;

                    lumpCompositions[i] = component;
                    if (weights != null)
                    {
                        weights[i] = weight;
                    }
                }
                normalisation += lumpCompositions[i];
            }

            // Scales every lump by 1 / total, e.g. a total of 0.8 multiplies each by 1.25; an
            // all-zero input is left at zero.
            if (normalisation > 0)
            {
                normalisation = 1.0 / normalisation;
                for (int i = 0; i < count; i++)
                {
                    lumpCompositions[i] *= normalisation;
                }
            }
        }

        public List<FurnaceOutput> Furnaces
        {
            get { return _furnaces; }
        }

        /// <summary>
        /// 	Construct an instance from the provided FurnaceBankInput.
        /// </summary>
        /// <param name="input">input.</param>
        public FurnaceBankOutput(FurnaceBankInput input)
        {
            _furnaces = new List<FurnaceOutput>();

            for (int i = 0; i < input.Furnaces.Count; i++)
            {
                _furnaces.Add(new FurnaceOutput(input.Furnaces[i]));
            }

            _inputStreamMassFlowRate = new List<double>();

            for (int i = 0; i < input.Streams.Count; i++)
            {
                _inputStreamMassFlowRate.Add(0.0);
            }

            _lumpedCompositionNames = new List<string>();

            _totalLumpedCompositions = new List<double>();

            _totalLumpedMolecularWeights = new List<double>();

            // Names and zeroed totals follow the lumping list, so these three lists have equal
            // length.
            for (int i = 0; i < ComponentList.LumpingList.Components.Count; i++)
            {
                _lumpedCompositionNames.Add(ComponentList.LumpingList.Components[i].Component);

                _totalLumpedCompositions.Add(0.0);

                _totalLumpedMolecularWeights.Add(0.0);
            }

            _feedStreamFlowsToFurnaces = new double[input.Furnaces.Count, input.Streams.Count];
        }

    }
}

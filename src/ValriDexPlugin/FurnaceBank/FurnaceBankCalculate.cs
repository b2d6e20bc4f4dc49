namespace BelneLia.Ethylene.Furnace
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;
    using BelneLia.Ethylene.Common;
    using BelneLia.Ethylene.Database;

    /// <summary>
    /// All calculations relating to a single furnace bank.
    /// </summary>
    public class FurnaceBankCalculate
    {
        /// <summary>
        /// Logger for the current calculation; it is only assigned at the start of Calculate, so
        /// CacheInputChange and the checking helpers that log through it rely on Calculate having
        /// set it first on this instance.
        /// </summary>
        private IMessage _log;
        /// <summary>
        /// Last input calculated for each bank, keyed by bank name and shared by every instance;
        /// Calculate stores it in the same step as the matching output, which lets CacheInputChange
        /// compare against it and the static report methods read it back.
        /// </summary>
        private static Dictionary<string, FurnaceBankInput> _cacheFurnaceInputs = new Dictionary<string, FurnaceBankInput>();
        /// <summary>
        /// Last output for each bank, written beside the input entry of the same key; the report
        /// methods index both dictionaries with one key.
        /// </summary>
        private static Dictionary<string, FurnaceBankOutput> _cacheFurnaceOutputs = new Dictionary<string, FurnaceBankOutput>();
        /// <summary>
        /// Raw manifolds keyed "bank.lineup" by GetManifold; callers receive the cached array
        /// object itself, so Calculate clones it before any in-place zeroing or normalising.
        /// </summary>
        private Dictionary<string, double[,]> _manifoldList = new Dictionary<string, double[,]>();
        /// <summary>
        /// Lock matrices stored under the same key as the manifold; ExecuteSchedule4 copies them
        /// into the LP for feed-split lineups.
        /// </summary>
        private Dictionary<string, bool[,]> _manifoldLockList = new Dictionary<string, bool[,]>();
        /// <summary>
        /// Tube metal temperature bias keyed by furnace name alone, restored into furnaces before a
        /// full calculation and saved again after it, so a bias fitted once carries into later
        /// runs.
        /// </summary>
        private static Dictionary<string, double> _cacheFurnaceTemperatureBias = new Dictionary<string, double>();
        /// <summary>
        /// Parsed correlation sets keyed by regression set name, so furnaces using the same set
        /// within this instance share one CorrelationFormulaSet object.
        /// </summary>
        private Dictionary<string, CorrelationFormulaSet> _regressionList = new Dictionary<string, CorrelationFormulaSet>();
        private static int _dumpCount = 0;

        /// <summary>
        /// Cleanup static cache.
        /// </summary>
        public static void Release()
        {
            // Clears the shared initial value cache and the three static dictionaries; the
            // per-instance manifold and regression caches are not touched, so an existing instance
            // keeps reusing them.
            InitialValueCache.Release();
            _cacheFurnaceInputs.Clear();
            _cacheFurnaceOutputs.Clear();
            _cacheFurnaceTemperatureBias.Clear();
        }

        /// <summary>
        /// Zero out any non operational furnaces in the manifold.  Do not modify the original manifold.
        /// </summary>
        /// <param name="manifold">New manifold</param>
        /// <param name="inputData">Furnace bank input</param>
        private static void CheckNonOperationalFurnaces(double[,] manifold, FurnaceBankInput inputData)
        {
            // A furnace that is not available, offline or on standby gets its whole row set to
            // zero so no stream is routed to it. The array is changed in place, which is why
            // Calculate passes a clone of the cached manifold.
            for (int i = 0; i < inputData.Furnaces.Count; ++i)
            {
                FurnaceState state = inputData.Furnaces[i].FurnaceState;
                if ((state == FurnaceState.NotAvailable)
                    || (state == FurnaceState.OffLine)
                    || (state == FurnaceState.Standby))
                {
                    for (int j = 0; j < inputData.Streams.Count; ++j)
                    {
                        manifold[i, j] = 0.0;
                    }
                }
            }
        }

        /// <summary>
        /// Check that each feed stream is assigned to a running furnace, and that each running furnace has a feed.
        /// </summary>
        /// <param name="input">Furnace bank input</param>
        /// <param name="manifold">New manifold</param>
        private void CheckManifold(FurnaceBankInput input, double[,] manifold)
        {
            double total;
            // First pass: every running furnace should receive some feed; a row summing to zero or
            // less only produces a warning and the calculation carries on.
            for (int i = 0; i < input.Furnaces.Count; ++i)
            {
                if (input.Furnaces[i].IsRunning)
                {
                    total = 0.0;
                    for (int j = 0; j < input.Streams.Count; ++j)
                    {
                        total += manifold[i, j];
                    }

                    if (total <= 0.0)
                    {
                        _log.Log(
                            MessageType.Warning,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.ManifoldFeed1,
                                input.FurnaceBankName,
                                input.Furnaces[i].FurnaceName));
                    }
                }
            }

            // Second pass, per stream, summing the fractions of running furnaces only.
            for (int j = 0; j < input.Streams.Count; ++j)
            {
                total = 0.0;
                for (int i = 0; i < input.Furnaces.Count; ++i)
                {
                    if (input.Furnaces[i].IsRunning)
                    {
                        total += manifold[i, j];
                    }
                }

                // A stream is checked when its routed total is non-zero, or when it is required to
                // flow: with the LP off that means a positive scheduled rate, with the LP on a
                // positive minimum rate. Example: with the LP on, a stream with minimum 5 that
                // feeds only offline furnaces totals 0 and is reported, while a stream with
                // minimum 0 and no routing is skipped without a message.
                if ((total != 0.0)
                    || ((!input.IsLPEnabled
                             && (input.Streams[j].ScheduledMassFlowRate > 0.0))
                            || (input.IsLPEnabled
                                && (input.Streams[j].MinimumMassFlowRate > 0.0)))) 
                { 
                    // A required or routed stream whose total is zero or negative has nowhere to
                    // go, so it is reported.
                    if (total <= 0.0)
                    {
                        _log.Log(
                            MessageType.Warning,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.ManifoldFeed2,
                                input.FurnaceBankName,
                                input.Streams[j].StreamName));
                    }
                }
            }
        }

        /// <summary>
        /// Normailse a manifold.
        /// </summary>
        /// <param name="manifold">input manifold</param>
        /// <param name="splitByFurnace">normalise by furnace when true otherwise normalise by stream</param>
        private static void NormaliseManifold(double[,] manifold, bool splitByFurnace)
        {
            // Furnace split scales each row (one furnace's feeds) to sum to 1; feed split scales
            // each column (one stream's share across furnaces) instead. Negative entries are
            // clamped to zero and left out of the sum. Example row [2, 6, -1]: sum 8, factor
            // 0.125, result [0.25, 0.75, 0].
            if (splitByFurnace)
            {
                for (int i = 0; i < manifold.GetLength(0); ++i)
                {
                    double row = 0.0;
                    for (int j = 0; j < manifold.GetLength(1); ++j)
                    {
                        double item = manifold[i, j];
                        if (item < 0.0)
                        {
                            manifold[i, j] = 0.0;
                        }
                        else if (item > 0.0)
                        {
                            row += item;
                        }
                    }

                    // A row with no positive entry is left all zero instead of being divided by
                    // zero.
                    if (row > 0.0)
                    {
                        // The reciprocal is taken once so the scaling loop only multiplies.
                        row = 1.0 / row;
                        for (int j = 0; j < manifold.GetLength(1); ++j)
                        {
                            manifold[i, j] *= row;
                        }
                    }
                }
            }
            else
            {
                // The same clamp-and-scale steps applied down each stream column.
                for (int j = 0; j < manifold.GetLength(1); ++j)
                {
                    double column = 0.0;
                    for (int i = 0; i < manifold.GetLength(0); ++i)
                    {
                        double item = manifold[i, j];
                        if (item < 0.0)
                        {
                            manifold[i, j] = 0.0;
                        }
                        else if (item > 0.0)
                        {
                            column += item;
                        }
                    }

                    // An unrouted stream column stays all zero.
                    if (column > 0.0)
                    {
                        column = 1.0 / column;
                        for (int i = 0; i < manifold.GetLength(0); ++i)
                        {
                            manifold[i, j] *= column;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process a composition normalising to a total.
        /// </summary>
        /// <param name="data">composition</param>
        /// <param name="total">target total for composition</param>
        /// <returns>input total</returns>
        private static double NormaliseComposition(List<double> data, double total)
        {
            // Sums the raw entries, then scales them in place so they add up to the requested
            // total. Example: [20, 30, 45] sums to 95; with total 100 each is multiplied by about
            // 1.0526, giving about [21.05, 31.58, 47.37]. The raw sum 95 is returned so the caller
            // can judge how far off the data was.
            double data_total = 0.0;
            for (int i = 0; i < data.Count; ++i)
            {
                data_total += data[i];
            }

            // A zero or negative sum leaves the list unchanged, and that sum is still returned.
            if (data_total > 0.0)
            {
                double multiplier = total / data_total;
                for (int i = 0; i < data.Count; ++i)
                {
                    data[i] *= multiplier;
                }
            }

            return data_total;
        }

        /// <summary>
        /// Calculate furnace inlet compositions from manifold and inlet stream compositions.
        /// </summary>
        /// <param name="manifold">manifold to use</param>
        /// <param name="inputData">furnace bank input</param>
        private static void CalculateInletCompositions(double[,] manifold, FurnaceBankInput inputData)
        {
            // For each running furnace the inlet composition is the flow-weighted mix of its feed
            // streams' compositions, weighted by the fractions in its manifold row; non-running
            // furnaces keep the inlet compositions they already had.
            for (int i = 0; i < inputData.Furnaces.Count; ++i)
            {
                FurnaceInput furnace = inputData.Furnaces[i];
                if (furnace.IsRunning)
                {
                    // Clears every component slot up to the maximum count, not only those a stream
                    // lists, so no value from an earlier pass is left behind.
                    for (int j = 0; j < FurnaceSupport.MaximumComponents; ++j)
                    {
                        furnace.InletCompositions[j] = 0.0;
                    }

                    // The weight total counts only streams that carry a composition, so the
                    // weights below are relative to those streams.
                    double total_flow = 0.0;
                    for (int j = 0; j < inputData.Streams.Count; ++j)
                    {
                        if (inputData.Streams[j].IsAnyComposition)
                        {
                            total_flow += manifold[i, j];
                        }
                    }

                    // Example: fractions 0.25 and 0.75 from two composition streams holding a
                    // component at 40 and 80 give 0.25 * 40 / 1 + 0.75 * 80 / 1 = 70. Streams with
                    // a zero fraction are skipped.
                    for (int j = 0; j < inputData.Streams.Count; ++j)
                    {
                        double flow = manifold[i, j];
                        if (flow != 0.0)
                        {
                            List<double> stream_composition = inputData.Streams[j].Compositions;
                            for (int k = 0; k < stream_composition.Count; ++k)
                            {
                                furnace.InletCompositions[k] += flow * stream_composition[k] / total_flow;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acquire manifold and lock from bank.
        /// </summary>
        /// <param name="input">furnace bank input</param>
        /// <param name="manifold">acquired manifold</param>
        /// <param name="manifoldLock">cracked/decoked status for each furnace</param>
        private void GetManifold(FurnaceBankInput input, out double[,] manifold, out bool[,] manifoldLock)
        {
            // The cache key joins bank name and selected lineup, so switching lineups fetches a
            // different matrix. On a miss the manifold and its lock matrix are read from the input
            // and stored under the same key; on a hit both come from this instance's cache, so the
            // manifold returned is the same object handed out before and callers must not change
            // it.
            String key = input.FurnaceBankName + "." + input.LineupSelection;
            if (_manifoldList.ContainsKey(key))
            {
                manifold = _manifoldList[key];
                manifoldLock = _manifoldLockList[key];
            }
            else
            {
                manifold = input.GetManifold(input.LineupSelection);
                _manifoldList[key] = manifold;
                manifoldLock = input.GetManifoldLock(input.LineupSelection);
                _manifoldLockList[key] = manifoldLock;
            }
        }

        /// <summary>
        /// Extract regression for each furnace.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        private void AssociateCorrelationSet(FurnaceBankInput inputData)
        {
            // Only running furnaces get a correlation set; the others keep whatever Correlations
            // they had. Calculate calls this right after AssociateDb.
            for (int i = 0; i < inputData.Furnaces.Count; ++i)
            {
                FurnaceInput furnace = inputData.Furnaces[i];

                if (furnace.IsRunning)
                {
                    FurnaceLineUp furnaceLineUp = inputData.GetFurnaceLineup(furnace);

                    // A running furnace with no lineup under the selected lineup stops the whole
                    // calculation with an ArgumentException naming the bank and lineup.
                    if (furnaceLineUp == null)
                    {
                        throw new ArgumentException(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.LineupUnknown,
                                inputData.FurnaceBankName,
                                inputData.LineupSelection));
                    }

                    String key = furnaceLineUp.RegressionSetName;
                    // A lineup with no regression set name is treated as a data error and aborts
                    // the calculation.
                    if (key == null)
                    {
                        throw new System.Data.DataException(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.InvalidRegressionSet,
                                inputData.FurnaceBankName,
                                furnace.FurnaceName));
                    }
                    else if (_regressionList.ContainsKey(key))
                    {
                        // Reuses the set already parsed for the same name in this instance.
                        furnace.Correlations = _regressionList[key];
                    }
                    else
                    {
                        // First use of this name: a set is built over the standard input and
                        // output lists and loaded from the furnace's regression XML.
                        CorrelationFormulaSet regression =
                            new CorrelationFormulaSet(
                                FurnaceSupport.StandardFurnaceInputs,
                                FurnaceSupport.StandardFurnaceOutputs);
                        regression.ReadRegressionSet(furnace.DBRegression.CorrelationsXml, false);
                        // The chained assignment both gives the furnace the new set and caches it;
                        // Add cannot meet a duplicate key because the key was just found absent.
                        _regressionList.Add(key, furnace.Correlations = regression);
                    }
                }
            }
        }

        /// <summary>
        /// Get database objects.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        private static void AssociateDb(FurnaceBankInput inputData)
        {
            // Finds the configured bank whose name matches ignoring case under the invariant
            // culture; the first match is attached to the input and the method returns at once.
            foreach (FurnaceBank furnaceBank in ECSupport.FurnaceBankList)
            {
                if (string.Compare(furnaceBank.Name, inputData.FurnaceBankName, true, CultureInfo.InvariantCulture) == 0)
                {
                    inputData.AssociatedDBFurnaceBank(furnaceBank);
                    return;
                }
            }

            // No configured bank matches the name, so the calculation cannot go on.
            throw new ArgumentException(
                string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.InvalidFurnaceBank,
                    inputData.FurnaceBankName));
        }

        /// <summary>
        /// Examine cached data and determine that inputs have not changed.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        /// <returns>true if inputs almost identical</returns>
        public bool CacheInputChange(FurnaceBankInput inputData)
        {
            // Returns true when the new input is close enough to the cached one for the cached
            // output to be reused; true means the inputs are nearly the same.
            FurnaceBankInput cachedInput;
            if (!_cacheFurnaceInputs.TryGetValue(inputData.FurnaceBankName, out cachedInput))
            {
                // No earlier calculation of this bank, so there is nothing to reuse.
                return false;
            }

            if (cachedInput.Id != inputData.Id)
            {
                // Inputs with a different Id are never treated as matching, however close their
                // values are.
                return false;
            }

            // Delta is filled by comparing the cached input with the new one and ends with a value
            // and the name it is attributed to; both are logged, and reuse is allowed only when
            // the value is strictly below the ReuseResults setting.
            Delta delta = new Delta();
            cachedInput.Delta(delta, inputData);
            _log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, "Delta from last maximum {0:G4} by {1}.", delta.Value, delta.Name));
            return delta.Value < CalculationSettings.ReuseResults;
        }

        /// <summary>
        /// Test if two furnaces have identical splits.
        /// </summary>
        /// <param name="manifold">new manifold</param>
        /// <param name="inputData">furnace bank input</param>
        /// <param name="furnaceIndex1">first furnace</param>
        /// <param name="furnaceIndex2">second furnace</param>
        /// <returns>true if splits identical</returns>
        private static bool SameSplit(ref double[,] manifold, FurnaceBankInput inputData, int furnaceIndex1, int furnaceIndex2)
        {
            // Two furnaces match only if both run, share the same furnace type object (compared by
            // reference), the same regression set name and the same state, and have exactly equal
            // manifold fractions for every stream. Equality is exact, so 0.5 and 0.5000001 count
            // as different.
            if (!(inputData.Furnaces[furnaceIndex1].IsRunning && inputData.Furnaces[furnaceIndex2].IsRunning))
            {
                return false;
            }

            if (!ReferenceEquals(inputData.Furnaces[furnaceIndex1].DBFurnace.Type, inputData.Furnaces[furnaceIndex2].DBFurnace.Type))
            {
                return false;
            }

            if (inputData.Furnaces[furnaceIndex1].DBFurnaceLineup.RegressionSetName != inputData.Furnaces[furnaceIndex2].DBFurnaceLineup.RegressionSetName)
            {
                return false;
            }

            if (inputData.Furnaces[furnaceIndex1].FurnaceState != inputData.Furnaces[furnaceIndex2].FurnaceState)
            {
                return false;
            }

            for (int j = 0; j < manifold.GetLength(1); ++j)
            {
                if (manifold[furnaceIndex1, j] != manifold[furnaceIndex2, j])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determine groups of identical furnaces.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        /// <param name="manifold">new manifold</param>
        private static void AssignLoadBalanceGroup(FurnaceBankInput inputData, ref double[,] manifold)
        {
            // Group numbers start at 1; a furnace left at 0 has no identical partner.
            int index = 0;
            foreach (FurnaceInput furnace in inputData.Furnaces)
            {
                // Cleared first so no group from an earlier run survives.
                furnace.LoadBalanceGroup = 0;
            }

            for (int i = 0; i < inputData.Furnaces.Count; ++i)
            {
                // Only a running furnace not yet placed in a group starts a search.
                if (inputData.Furnaces[i].IsRunning && (inputData.Furnaces[i].LoadBalanceGroup == 0))
                {
                    // Looks for the first later furnace that matches furnace i; if none matches, i
                    // stays ungrouped.
                    for (int j = i + 1; j < inputData.Furnaces.Count; ++j)
                    {
                        if (SameSplit(ref manifold, inputData, i, j))
                        {
                            // A match opens a new group, and every furnace from i onward that
                            // matches i joins it, including i itself since SameSplit of a running
                            // furnace with itself is true. Example: with A matching C and B
                            // matching D, A and C become group 1 and B and D group 2.
                            ++index;
                            for (int k = i; k < inputData.Furnaces.Count; ++k)
                            {
                                if (SameSplit(ref manifold, inputData, i, k))
                                {
                                    inputData.Furnaces[k].LoadBalanceGroup = index;
                                }
                            }

                            // Once i is grouped the search for it stops; its later members are
                            // skipped by the LoadBalanceGroup check.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculate a furnace bank.
        /// </summary>
        public FurnaceBankOutput Calculate(FurnaceBankInput inputData, IMessage log, bool debugEnabled)
        {
            // Binds database and regression data, then either reuses the previous output or runs
            // the full manifold, flow allocation and furnace evaluation and caches the result. On
            // the reuse path the returned object is the output cached by the previous run.
            FurnaceBankOutput outputData;
            FurnaceBankOutput lastOutput = null;
            FurnaceBankInput lastInput = null;
            // Counts LP passes so re-solving after large manifold changes is bounded by
            // ManifoldChangedResolveCount.
            int iterations = 0;
            // Buffers LP messages when only the last pass's messages should be shown; stays null
            // when LP messages go straight to the log.
            MessageCache lpMessage = null;

            // Every later helper logs through this field, so it is set before anything else.
            _log = log;
            _log.Log(MessageType.Debug, "Calculating furnace bank " + inputData.FurnaceBankName);

            _log.Log(MessageType.Debug, "Connecting to database configuration.");
            // Database binding comes first; correlation sets are extracted after it.
            AssociateDb(inputData);

            _log.Log(MessageType.Debug, "Extracting correlation sets.");
            AssociateCorrelationSet(inputData);

            // The previous output is only looked up when a previous input exists for this bank.
            if (_cacheFurnaceInputs.TryGetValue(inputData.FurnaceBankName, out lastInput))
            {
                _cacheFurnaceOutputs.TryGetValue(inputData.FurnaceBankName, out lastOutput);
            }

            bool initialValueCalculation;
            // Reuse needs the LP enabled, an input within the reuse tolerance and a cached output;
            // because of short-circuiting, CacheInputChange is not called when the LP is off.
            if (inputData.IsLPEnabled
                && CacheInputChange(inputData)
                && (lastOutput != null))
            {
                _log.Log(MessageType.Information, Properties.Resources.OutputReused);
                outputData = lastOutput;
                // Running furnaces copy control and steam to hydrocarbon ratio from the cached
                // input, and the output's initial coke thickness takes the newly scheduled value.
                // Neither cache is rewritten on this path.
                for (int i = 0; i < inputData.Furnaces.Count; ++i)
                {
                    if (inputData.Furnaces[i].IsRunning)
                    {
                        inputData.Furnaces[i].Control = lastInput.Furnaces[i].Control;
                        inputData.Furnaces[i].SteamHydrocarbonRatio = lastInput.Furnaces[i].SteamHydrocarbonRatio;
                        outputData.Furnaces[i].InitialCokeThickness = inputData.Furnaces[i].ScheduledCokeThickness;
                    }
                }
            }
            else
            {
                // Restores each furnace's tube metal temperature bias saved by an earlier
                // calculation; furnaces not seen before keep the bias from their input.
                foreach (FurnaceInput furnace in inputData.Furnaces)
                {
                    double tmt_bias;
                    if (_cacheFurnaceTemperatureBias.TryGetValue(furnace.FurnaceName, out tmt_bias))
                    {
                        furnace.TubeMetalTemperatureBias = tmt_bias;
                    }
                }

                /* Extract manifold. */
                double[,] manifold;
                bool[,] manifoldLock;
                double[,] preferredManifold;

                _log.Log(MessageType.Debug, "Extracting manifold data.");
                GetManifold(inputData, out manifold, out manifoldLock);
                // Groups are assigned from the raw cached manifold, before any zeroing or
                // normalising.
                AssignLoadBalanceGroup(inputData, ref manifold);

                // The clone keeps the cached manifold intact: zeroing and normalising change only
                // this preferred copy, which the LP later receives as the preferred split.
                preferredManifold = (double[,])manifold.Clone();
                CheckNonOperationalFurnaces(preferredManifold, inputData);
                // Routing warnings are raised against the zeroed copy, before normalising.
                CheckManifold(inputData, preferredManifold);

                // Furnace-split lineups are normalised by row and feed-split lineups by column;
                // any other lineup type leaves the preferred copy as it is.
                LineUpType lineupType = inputData.GetLineup().LineUpType;
                switch (lineupType)
                {
                    case LineUpType.FurnaceSplit:
                        NormaliseManifold(preferredManifold, true);
                        break;
                    case LineUpType.FeedSplit:
                        NormaliseManifold(preferredManifold, false);
                        break;
                }

                // The working manifold is a second copy that the schedule or LP may overwrite
                // while the preferred copy stays fixed.
                manifold = (double[,])preferredManifold.Clone();

                /* Normalise all inlet streams. */
                _log.Log(MessageType.Debug, "Calculating input stream compositions.");
                // Each stream composition is scaled in place to total 100, except ethane and
                // propane recycle streams; the raw total decides which message, if any, is logged.
                for (int i = 0; i < inputData.Streams.Count; ++i)
                {
                    if (!(inputData.Streams[i].IsEthaneRecycle || inputData.Streams[i].IsPropaneRecycle))
                    {
                        // With the LP off, a stream scheduled at exactly zero is not in use, so
                        // its composition problems are reported only as information.
                        bool off_scheduled_feed = !inputData.IsLPEnabled && (inputData.Streams[i].ScheduledMassFlowRate == 0.0);
                        double current_total = NormaliseComposition(inputData.Streams[i].Compositions, 100.0);
                        // Thresholds are tested from most to least severe, so at most one message
                        // is logged per stream. Example: a raw total of 103 with an example high
                        // warning limit of 101 and high error limit of 105 yields only the high
                        // warning.
                        if (current_total > CalculationSettings.NormalisationHighError)
                        {
                            _log.Log(
                                off_scheduled_feed ? MessageType.Information : MessageType.Warning,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.StreamNormalisationHighError,
                                    inputData.Streams[i].StreamName,
                                    inputData.FurnaceBankName,
                                    current_total));
                        }
                        else if (current_total > CalculationSettings.NormalisationHighWarning)
                        {
                            _log.Log(
                                off_scheduled_feed ? MessageType.Information : MessageType.Tip,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.StreamNormalisationHighWarning,
                                    inputData.Streams[i].StreamName,
                                    inputData.FurnaceBankName,
                                    current_total));
                        }
                        else if (current_total < CalculationSettings.NormalisationLowError)
                        {
                            _log.Log(
                                off_scheduled_feed ? MessageType.Information : MessageType.Warning,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.StreamNormalisationLowError,
                                    inputData.Streams[i].StreamName,
                                    inputData.FurnaceBankName,
                                    current_total));
                        }
                        else if (current_total < CalculationSettings.NormalisationLowWarning)
                        {
                            _log.Log(
                                off_scheduled_feed ? MessageType.Information : MessageType.Tip,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.StreamNormalisationLowWarning,
                                    inputData.Streams[i].StreamName,
                                    inputData.FurnaceBankName,
                                    current_total));
                        }
                    }
                }

                // A fresh output is built from the input; the first loop pass also does the
                // one-time initial value work.
                outputData = new FurnaceBankOutput(inputData);
                initialValueCalculation = true;

                try
                {
                    // Repeats only when the LP reports a significant manifold change within the
                    // resolve limit; every other outcome breaks out after one pass.
                    while (true)
                    {
                        // Inlet compositions are rebuilt from the working manifold on every pass,
                        // since the LP may have changed it.
                        CalculateInletCompositions(manifold, inputData);
                        _log.Log(MessageType.Debug, "Calculating other input data.");
                        // The argument is false on the first pass and true on later passes.
                        inputData.CalculateInputData(!initialValueCalculation);

                        if (initialValueCalculation)
                        {
                            // Makes the schedule run at most once, and only when at least one
                            // furnace qualifies.
                            bool schedule_complete = false;

                            for (int i = 0; i < inputData.Furnaces.Count; ++i)
                            {
                                FurnaceInput furnace = inputData.Furnaces[i];
                                // A furnace qualifies when running with a recent tube metal
                                // temperature above its minimum tube temperature; the others keep
                                // their current coke thickness as the initial value.
                                if (furnace.IsRunning
                                    && (furnace.RecentTubeMetalTemperature > furnace.MinimumTubeTemperature))
                                {
                                    if (!schedule_complete)
                                    {
                                        // Runs without checks or manifold update so furnace flows
                                        // and derived inputs are set before coke thickness is
                                        // fitted to the measured temperature.
                                        ExecuteSchedule(inputData, manifold, manifoldLock, outputData, false);
                                        schedule_complete = true;
                                    }

                                    // A zero coke thickness is estimated from the recent tube
                                    // metal temperature; a non-zero thickness is kept and used to
                                    // fit the bias instead.
                                    if (furnace.CokeThickness == 0.0)
                                    {
                                        _log.Log(MessageType.Debug, "Calculating initial coke thickness for furnace " + furnace.FurnaceName + ".");
                                        double initialCokeThickness = CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(furnace, furnace.RecentTubeMetalTemperature);
                                        // NaN means no thickness matched the measured temperature;
                                        // a tip is logged and zero is used.
                                        if (double.IsNaN(initialCokeThickness))
                                        {
                                            _log.Log(
                                                MessageType.Tip,
                                                string.Format(
                                                    CultureInfo.CurrentCulture,
                                                    Properties.Resources.InitialCokeThicknessWarning,
                                                    inputData.FurnaceBankName,
                                                    furnace.FurnaceName));
                                            initialCokeThickness = 0.0;
                                        }

                                        // One chained assignment writes the estimate into Spyro
                                        // slot 4, the furnace's coke thickness and the output's
                                        // initial coke thickness.
                                        furnace.Spyro[4] = furnace.CokeThickness = outputData.Furnaces[i].InitialCokeThickness = initialCokeThickness;

                                        // A zero bias is replaced by the smallest positive double,
                                        // so a later run that restores it from the bias cache
                                        // finds a non-zero value and does not set
                                        // AdjustTubeMetalTemperatureBias.
                                        if (furnace.TubeMetalTemperatureBias == 0.0)
                                        {
                                            furnace.TubeMetalTemperatureBias = double.Epsilon;
                                        }
                                    }
                                    else
                                    {
                                        if (furnace.TubeMetalTemperatureBias == 0.0)
                                        {
                                            // With an existing thickness and no bias yet,
                                            // CalculateFurnace is told to fit the bias to the
                                            // measured temperature.
                                            furnace.AdjustTubeMetalTemperatureBias = true;
                                        }

                                        outputData.Furnaces[i].InitialCokeThickness = furnace.CokeThickness;
                                    }
                                }
                                else
                                {
                                    outputData.Furnaces[i].InitialCokeThickness = furnace.CokeThickness;
                                }
                            }

                            // Clearing the flag keeps the initial value work to the first pass.
                            initialValueCalculation = false;
                        }

                        // Counted before the LP call, so the first pass is iteration 1.
                        ++iterations;
                        if (inputData.IsLPEnabled)
                        {
                            _log.Log(MessageType.Debug, "Executing LP.");
                            // Messages are buffered when the setting asks for the last pass only,
                            // or asks for debug-only detail while debug is off; the buffer is
                            // cleared each pass so only the final pass's messages are replayed.
                            if ((CalculationSettings.LPMessages == LPMessageBehaviour.Last) || ((CalculationSettings.LPMessages == LPMessageBehaviour.Debug) && !debugEnabled))
                            {
                                if (lpMessage == null)
                                {
                                    lpMessage = new MessageCache();
                                }
                                else
                                {
                                    lpMessage.Clear();
                                }
                            }

                            bool recalculate = false;
                            // The LP receives the preferred manifold, writes into the working one,
                            // and builds with the previous run's input and output for this bank,
                            // or null when there are none.
                            switch (ExecuteLp(inputData, outputData, preferredManifold, manifold, lastInput, lastOutput, debugEnabled, (lpMessage != null) ? lpMessage : _log))
                            {
                                case LpResult.Failed:
                                    // On failure the non-LP schedule runs as a fallback only when
                                    // NonLPOnFail is set; otherwise no schedule is run.
                                    if (LPSettings.NonLPOnFail)
                                    {
                                        _log.Log(
                                            MessageType.Information,
                                            Properties.Resources.Fallback);
                                        ExecuteSchedule(inputData, manifold, manifoldLock, outputData, true);
                                    }
                                    break;
                                case LpResult.SolvedWithSignificantManifoldChanges:
                                    // Re-solves after a large manifold change while the pass count
                                    // is within the limit; with a limit of 2, passes 1 and 2 may
                                    // re-solve and pass 3 stops.
                                    if (iterations <= LPSettings.ManifoldChangedResolveCount)
                                    {
                                        _log.Log(
                                            MessageType.Information,
                                            Properties.Resources.Recalculating);
                                        recalculate = true;
                                    }
                                    break;
                            }

                            if (!recalculate)
                            {
                                break;
                            }
                        }
                        else
                        {
                            _log.Log(MessageType.Debug, "Bypassing LP.");
                            // Without the LP the schedule runs with checks and manifold update,
                            // then compositions and input data are recomputed from the updated
                            // manifold before leaving the loop.
                            ExecuteSchedule(inputData, manifold, manifoldLock, outputData, true);
                            CalculateInletCompositions(manifold, inputData);
                            inputData.CalculateInputData(true);
                            break;
                        }
                    }
                }
                finally
                {
                    // Buffered LP messages are replayed in the finally block even when the loop
                    // throws.
                    if (lpMessage != null)
                    {
                        lpMessage.Replay(_log);
                    }
                }

                if (debugEnabled)
                {
                    // Debug output lists flows per furnace and per stream from the final working
                    // manifold.
                    DumpManifold(inputData, outputData, manifold);
                }

                _log.Log(MessageType.Debug, "Calculating furnace performance.");
                // Only running furnaces are evaluated; the others keep their output values.
                for (int i = 0; i < inputData.Furnaces.Count; ++i)
                {
                    if (inputData.Furnaces[i].IsRunning)
                    {
                        CalculateFurnace(inputData.Furnaces[i], outputData.Furnaces[i]);
                    }
                }

                _log.Log(MessageType.Debug, "Calculating total output information.");
                // Totals use the working manifold after the LP or schedule may have rewritten it.
                CalculateTotalFlow(inputData, manifold, outputData);
                CheckOutputs(inputData, outputData);
                _log.Log(MessageType.Debug, "Calculations complete.");
                // Input and output are cached together so the reuse test and report methods see a
                // matching pair.
                _cacheFurnaceInputs[inputData.FurnaceBankName] = inputData;
                _cacheFurnaceOutputs[inputData.FurnaceBankName] = outputData;

                foreach (FurnaceInput furnace in inputData.Furnaces)
                {
                    // Biases are saved for every furnace, running or not, keyed by furnace name.
                    _cacheFurnaceTemperatureBias[furnace.FurnaceName] = furnace.TubeMetalTemperatureBias;
                }
            }

            return outputData;
        }

        /// <summary>
        /// Logs at most one range message for one correlation input value, with severity set by how
        /// far the value lies outside the correlation's fitted range; the suffix names which value
        /// or limit was checked.
        /// </summary>
        private void CheckRegressionInput(FurnaceInput furnace, int index, double value, string suffix, bool downgradeLevel)
        {
            // Indices absent from the correlation set have no range and are not checked.
            if (!furnace.Correlations.IsPresent[index])
            {
                return;
            }

            double minimum = furnace.Correlations.Minimum[index];
            double maximum = furnace.Correlations.Maximum[index];
            // The threshold settings are fractions of this range that the value may lie beyond the
            // minimum or maximum.
            double range = maximum - minimum;
            double suggestedValue = double.NaN;

            // Delta is zero inside the range, negative below it and positive above. Example:
            // minimum 10, maximum 20 and value 5 give range 10 and delta -5; with an example low
            // error setting of 0.25 the bound is -2.5, so a warning suggesting 10 is issued.
            double delta = (value < minimum) ? value - minimum : ((value > maximum) ? value - maximum : 0.0);
            string message = null;
            MessageType messageType = MessageType.Debug;

            // Error bounds are tested before warning bounds; a value inside the range or within
            // the warning margin returns without logging.
            if (delta < -range * CalculationSettings.InputLowError)
            {
                message = Properties.Resources.InputLowWarning;
                messageType = MessageType.Warning;
                suggestedValue = minimum;
            }
            else if (delta < -range * CalculationSettings.InputLowWarning)
            {
                // Low warning and low error share one message format and differ only in severity.
                message = Properties.Resources.InputLowWarning;
                messageType = MessageType.Tip;
                suggestedValue = minimum;
            }
            else if (delta > range * CalculationSettings.InputHighError)
            {
                message = Properties.Resources.InputHighWarning;
                messageType = MessageType.Warning;
                suggestedValue = maximum;
            }
            else if (delta > range * CalculationSettings.InputHighWarning)
            {
                message = Properties.Resources.InputHighWarning;
                messageType = MessageType.Tip;
                suggestedValue = maximum;
            }
            else
            {
                return;
            }

            // The unit set for display: index 7 takes it from the regression's control function
            // when present, other indices below 10 from the Spyro parameter entry matching the
            // input name; higher indices and failed lookups format raw numbers.
            UnitSet unitSet = null;
            if (index == 7)
            {
                if ((furnace.DBRegression != null)
                    && (furnace.DBRegression.ControlFunction != null))
                {
                    unitSet = furnace.DBRegression.ControlFunction.UnitSet;
                }
            }
            else if (index < 10)
            {
                string name = furnace.Correlations.Inputs[index];
                // Inputs are searched before outputs.
                SpyroIOParam param = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, name);
                if (param == null)
                {
                    param = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroOutputs, name);
                }

                if (param != null)
                {
                    unitSet = param.UnitSet;
                }
            }

            // Without a unit set the raw value and suggestion are formatted; with one, both pass
            // through its display converter.
            if (unitSet == null)
            {
                message = string.Format(CultureInfo.CurrentCulture, message, furnace.FurnaceBank.FurnaceBankName, furnace.FurnaceName, furnace.Correlations.Inputs[index], value, suggestedValue, suffix);
            }
            else
            {
                message = string.Format(CultureInfo.CurrentCulture, message, furnace.FurnaceBank.FurnaceBankName, furnace.FurnaceName, furnace.Correlations.Inputs[index], unitSet.Display.ExternalPretty(value), unitSet.Display.ExternalPretty(suggestedValue), suffix);
            }

            // Downgrading lowers severity one step: warning to tip, tip to information.
            if (downgradeLevel)
            {
                switch (messageType)
                {
                    case MessageType.Warning:
                        messageType = MessageType.Tip;
                        break;

                    case MessageType.Tip:
                        messageType = MessageType.Information;
                        break;
                }
            }

            _log.Log(messageType, message);
        }

        /// <summary>
        /// Checks bank export rates and one furnace's correlation inputs and limits against the
        /// ranges its correlation set was fitted on, logging what lies outside.
        /// </summary>
        private void CheckInputs(FurnaceBankInput furnaceBank, FurnaceInput furnace)
        {
            // Export rates below zero only earn a tip and are left as they are; rates above one
            // are warned about and clamped to one in the bank input itself, so the change
            // persists.
            if (furnaceBank.EthaneExportRate < 0.0)
            {
                _log.Log(
                    MessageType.Tip,
                    Properties.Resources.EthaneExportLow);
            }
            else if (furnaceBank.EthaneExportRate > 1.0)
            {
                _log.Log(
                    MessageType.Warning,
                    Properties.Resources.EthaneExportHigh);
                furnaceBank.EthaneExportRate = 1.0;
            }

            if (furnaceBank.PropaneExportRate < 0.0)
            {
                _log.Log(
                    MessageType.Tip,
                    Properties.Resources.PropaneExportLow);
            }
            else if (furnaceBank.PropaneExportRate > 1.0)
            {
                _log.Log(
                    MessageType.Warning,
                    Properties.Resources.PropaneExportHigh);
                furnaceBank.PropaneExportRate = 1.0;
            }

            // Over feedstock slots from ExistingFeedstockBase onward, feed_total adds the slots
            // the correlation uses, and total_error adds how far each present slot lies outside
            // its range.
            double total_error = 0.0;
            double feed_total = 0.0;
            double[] errors = new double[furnace.Spyro.Count];
            bool wrongfeed;

            for (int index = FurnaceSupport.ExistingFeedstockBase; index < furnace.Spyro.Count; ++index)
            {
                if (furnace.Correlations.IsPresent[index])
                {
                    if (furnace.Correlations.IsUsed(index))
                    {
                        feed_total += furnace.Spyro[index];
                    }

                    double minimum = furnace.Correlations.Minimum[index];
                    double maximum = furnace.Correlations.Maximum[index];

                    // Below range the error is negative and is subtracted, above range it is
                    // positive and is added, so both raise total_error. Example: a slot at 3 with
                    // range [5, 8] adds 2, another at 10 with the same range adds 2, total 4.
                    if (furnace.Spyro[index] < minimum)
                    {
                        errors[index] = furnace.Spyro[index] - minimum;
                        total_error -= errors[index];
                    }
                    else if (furnace.Spyro[index] > maximum)
                    {
                        errors[index] = furnace.Spyro[index] - maximum;
                        total_error += errors[index];
                    }
                }
            }

            // A total above the wrong-feed setting means the feed does not fit the correlation's
            // range as a whole, and one bank-level warning is logged.
            wrongfeed = total_error > CalculationSettings.InputWrongFeed;
            if (wrongfeed)
            {
                _log.Log(
                    MessageType.Warning,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.InputWrongFeed,
                        furnaceBank.FurnaceBankName,
                        furnace.FurnaceName,
                        total_error));
            }

            // A used-feed total below the normalisation threshold is warned about.
            if (feed_total < CalculationSettings.FeedNormalisationThreshold)
            {
                _log.Log(
                    MessageType.Warning,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.FeedNormalisation,
                        furnaceBank.FurnaceBankName,
                        furnace.FurnaceName,
                        feed_total));
            }

            // Every Spyro slot is checked; feedstock slots are downgraded one level when the
            // wrong-feed warning has already been raised.
            for (int index = 0; index < furnace.Spyro.Count; ++index)
            {
                CheckRegressionInput(
                    furnace,
                    index,
                    furnace.Spyro[index],
                    "value",
                    wrongfeed && (index >= FurnaceSupport.ExistingFeedstockBase));
            }

            // Limits are checked too, with flow limits divided by coil count to match the per-coil
            // flow input.
            CheckRegressionInput(
                furnace,
                FurnaceSupport.TubeFlowInput,
                furnace.MinimumFlow / furnace.NumberOfCoils,
                "lower limit",
                false);
            CheckRegressionInput(
                furnace,
                FurnaceSupport.TubeFlowInput,
                furnace.MaximumFlow / furnace.NumberOfCoils,
                "uppper limit",
                false);
            CheckRegressionInput(
                furnace,
                FurnaceSupport.ControlInput,
                furnace.MinimumControl,
                "lower limit",
                false);
            CheckRegressionInput(
                furnace,
                FurnaceSupport.ControlInput,
                furnace.MaximumControl,
                "uppper limit",
                false);
            CheckRegressionInput(
                furnace,
                FurnaceSupport.SteamHydrocarbonRatioInput,
                furnace.MinimumSteamHydrocarbon,
                "lower limit",
                false);
            CheckRegressionInput(
                furnace,
                FurnaceSupport.SteamHydrocarbonRatioInput,
                furnace.MaximumSteamHydrocarbon,
                "uppper limit",
                false);
        }

        /// <summary>
        /// Allows a margin of OutputWarning times the range beyond each limit before a tip is
        /// logged. Example: minimum 100, maximum 200 and an example setting of 0.1 give a margin of
        /// 10, so values below 90 or above 210 are reported.
        /// </summary>
        private void CheckPrediction(FurnaceBankInput furnaceBank, FurnaceInput furnace, string name, double value, double minimum, double maximum, UnitSet units)
        {
            if (value < (minimum - (CalculationSettings.OutputWarning * (maximum - minimum))))
            {
                _log.Log(MessageType.Tip, string.Format(CultureInfo.CurrentCulture, Properties.Resources.PredictionLowWarning, furnaceBank.FurnaceBankName, furnace.FurnaceName, name, units.Display.ExternalPretty(value), units.Display.ExternalPretty(minimum)));
            }
            else if (value > (maximum + (CalculationSettings.OutputWarning * (maximum - minimum))))
            {
                _log.Log(MessageType.Tip, string.Format(CultureInfo.CurrentCulture, Properties.Resources.PredictionHighWarning, furnaceBank.FurnaceBankName, furnace.FurnaceName, name, units.Display.ExternalPretty(value), units.Display.ExternalPretty(maximum)));
            }
        }

        /// <summary>
        /// Check that LP, or given schedule has executed within bounds.
        /// </summary>
        /// <param name="input">input database</param>
        /// <param name="output">manifold results</param>
        private void CheckOutputs(FurnaceBankInput input, FurnaceBankOutput output)
        {
            // Loops over every stream except the last one.
            for (int i = 0; i < input.Streams.Count - 1; ++i)
            {
                InputStream inputStream = input.Streams[i];
                double range = inputStream.MaximumMassFlowRate - inputStream.MinimumMassFlowRate;
                // A stream whose limits are equal uses its maximum as the range, so the margin
                // becomes OutputWarning times the maximum.
                if (range == 0.0)
                {
                    range = inputStream.MaximumMassFlowRate;
                }

                range *= CalculationSettings.OutputWarning;
                if (output.InputStreamMassFlowRate[i] < (inputStream.MinimumMassFlowRate - range))
                {
                    _log.Log(
                        MessageType.Tip,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.StreamLowWarning,
                            input.FurnaceBankName,
                            inputStream.StreamName,
                            Units.MassFlowrate.Display.ExternalPretty(output.InputStreamMassFlowRate[i]),
                            Units.MassFlowrate.Display.ExternalPretty(inputStream.MinimumMassFlowRate)));
                }
                else if (output.InputStreamMassFlowRate[i] > (inputStream.MaximumMassFlowRate + range))
                {
                    _log.Log(
                        MessageType.Tip,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.StreamHighWarning,
                            input.FurnaceBankName,
                            inputStream.StreamName,
                            Units.MassFlowrate.Display.ExternalPretty(output.InputStreamMassFlowRate[i]),
                            Units.MassFlowrate.Display.ExternalPretty(inputStream.MaximumMassFlowRate)));
                }
            }

            // For running furnaces, flow, fired duty and peak tube metal temperature are compared
            // with their limits; the upper bound for temperature is the limiting tube metal
            // temperature.
            for (int index = 0; index < input.Furnaces.Count; ++index)
            {
                FurnaceInput furnace = input.Furnaces[index];

                if (furnace.IsRunning)
                {
                    FurnaceOutput furnaceOutput = output.Furnaces[index];

                    this.CheckPrediction(input, furnace, Properties.Resources.TextFlowRate, furnace.MassFlowRate, furnace.MinimumFlow, furnace.MaximumFlow, Units.MassFlowrate);
                    this.CheckPrediction(input, furnace, Properties.Resources.TextDuty, furnaceOutput.FiredDuty, furnace.MinimumDuty, furnace.MaximumDuty, Units.Duty);
                    this.CheckPrediction(input, furnace, Properties.Resources.TextTubeTemperature, furnaceOutput.MaximumTubeMetalTemperature, furnace.MinimumTubeTemperature, furnace.LimitingTubeMetalTemperature, Units.Temperature);
                }
            }
        }

        /// <summary>
        /// Evaluates one running furnace from its solved operating point: loads the correlation
        /// inputs, checks them, predicts the outputs, puts them on a steam-inclusive basis and
        /// estimates time to the next decoke.
        /// </summary>
        private void CalculateFurnace(FurnaceInput input, FurnaceOutput output)
        {
            // The solved control, steam ratio and per-coil flow go into the correlation inputs
            // before the rest are derived; per-coil flow is furnace flow over coil count, so 60
            // over 4 coils is 15.
            input.Spyro[FurnaceSupport.ControlInput] = input.Control;
            input.Spyro[FurnaceSupport.SteamHydrocarbonRatioInput] = input.SteamHydrocarbonRatio;
            input.Spyro[FurnaceSupport.TubeFlowInput] = input.MassFlowRate / input.NumberOfCoils;
            input.CalculateDerivedInputs();

            // Range checks run on the raw inputs, before compositions are normalised.
            this.CheckInputs(input.FurnaceBank, input);

            input.NormaliseSpyroCompositions();
            // The correlation set is loaded with the normalised inputs; NormalisedValues then
            // returns every output plus the normalisation factor it applied.
            input.Correlations.SetData(input.Spyro);

            double normalisation;
            double[] calculatedOutputs = input.Correlations.NormalisedValues(out normalisation);

            // The bias fit runs after SetData so it evaluates the same inputs, and before outputs
            // are copied so the new bias is added to the tube metal temperature output.
            if (input.AdjustTubeMetalTemperatureBias)
            {
                this.AdjustTubeMetalTemperatureBias(input);
            }

            // Outputs are copied unchanged except the tube metal temperature, which has the bias
            // added.
            for (int i = 0; i < output.Spyro.Count; ++i)
            {
                output.Spyro[i] = calculatedOutputs[i];

                if (i == FurnaceSupport.TubeMetalTemperatureOutput)
                {
                    output.Spyro[i] += input.TubeMetalTemperatureBias;
                }
            }

            // Each composition output is checked against negative and positive limits, most severe
            // first, so at most one message per component.
            for (int i = 0; i < FurnaceSupport.CompositionNames.Count; ++i)
            {
                double current = calculatedOutputs[FurnaceSupport.CompositionOutput + i];
                if (current < CalculationSettings.NegativeError)
                {
                    _log.Log(
                        MessageType.Warning,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.CompositionNegativeError,
                            FurnaceSupport.CompositionNames[i],
                            input.FurnaceName,
                            input.FurnaceBank.FurnaceBankName,
                            current));
                }
                else if (current < CalculationSettings.NegativeWarning)
                {
                    _log.Log(
                        MessageType.Tip,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.CompositionNegativeWarning,
                            FurnaceSupport.CompositionNames[i],
                            input.FurnaceName,
                            input.FurnaceBank.FurnaceBankName,
                            current));
                }
                else if (current > CalculationSettings.PositiveError)
                {
                    _log.Log(
                        MessageType.Warning,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.CompositionPositiveError,
                            FurnaceSupport.CompositionNames[i],
                            input.FurnaceName,
                            input.FurnaceBank.FurnaceBankName,
                            current));
                }
                else if (current > CalculationSettings.PositiveWarning)
                {
                    _log.Log(
                        MessageType.Tip,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.CompositionPositiveWarning,
                            FurnaceSupport.CompositionNames[i],
                            input.FurnaceName,
                            input.FurnaceBank.FurnaceBankName,
                            current));
                }
            }

            // The normalisation factor is checked in the same order as stream composition totals.
            if (normalisation > CalculationSettings.NormalisationHighError)
            {
                _log.Log(
                    MessageType.Warning,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.NormalisationHighError,
                        input.FurnaceName,
                        input.FurnaceBank.FurnaceBankName,
                        normalisation));
            }
            else if (normalisation > CalculationSettings.NormalisationHighWarning)
            {
                _log.Log(
                    MessageType.Tip,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.NormalisationHighWarning,
                        input.FurnaceName,
                        input.FurnaceBank.FurnaceBankName,
                        normalisation));
            }
            else if (normalisation < CalculationSettings.NormalisationLowError)
            {
                _log.Log(
                    MessageType.Warning,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.NormalisationLowError,
                        input.FurnaceName,
                        input.FurnaceBank.FurnaceBankName,
                        normalisation));
            }
            else if (normalisation < CalculationSettings.NormalisationLowWarning)
            {
                _log.Log(
                    MessageType.Tip,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.NormalisationLowWarning,
                        input.FurnaceName,
                        input.FurnaceBank.FurnaceBankName,
                        normalisation));
            }

            // Steam, as 100 times the steam ratio, is added to the steam component and every
            // component is divided by 100 plus that steam. Example: ratio 0.5 gives steam 50; a
            // component at 30 becomes 30 / 150 = 0.2, and a steam output of 0 becomes 50 / 150,
            // about 0.333.
            double steam = 100.0 * input.SteamHydrocarbonRatio;
            int steamIndex = FurnaceSupport.CompositionOutput + FurnaceSupport.CompositionNames.IndexOf(FurnaceSupport.CompositionSteam);
            output.Spyro[steamIndex] += steam;
            for (int i = 0; i < FurnaceSupport.CompositionNames.Count; ++i)
            {
                output.Spyro[FurnaceSupport.CompositionOutput + i] /= (100.0 + steam);
            }

            // Outlet flow includes the steam: 60 of hydrocarbon at ratio 0.5 gives 90.
            output.MassFlowRate = input.MassFlowRate * (1.0 + input.SteamHydrocarbonRatio);

            // Coke thickness at which the tube metal temperature reaches its limit, the end point
            // for the run-length estimate.
            output.CokeThicknessAtLimitTubeMetalTemperature = CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(input, input.LimitingTubeMetalTemperature);

            // NaN means no thickness reaches the limit; the clean-tube temperature at zero coke is
            // computed only for the warning, and the time to decoke is set to zero.
            if (double.IsNaN(output.CokeThicknessAtLimitTubeMetalTemperature))
            {
                CokeThicknessCalc cokeCalc = new CokeThicknessCalc(input, 0.0);
                double clean = cokeCalc.CalculateTubeMetalTemperature(0.0);

                _log.Log(
                    MessageType.Warning,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.DecokeCalculationFailed,
                        input.FurnaceBank.FurnaceBankName,
                        input.FurnaceName,
                        Units.Temperature.Display.ExternalPretty(input.LimitingTubeMetalTemperature),
                        Units.Temperature.Display.ExternalPretty(output.MaximumTubeMetalTemperature),
                        Units.Temperature.Display.ExternalPretty(clean)));
                output.EstimatedTimeToNextDecokeRate = 0.0;
            }
            else if (output.CokeThicknessAtLimitTubeMetalTemperature <= output.InitialCokeThickness)
            {
                _log.Log(
                    MessageType.Tip,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.DecokeCalculationWrong,
                        input.FurnaceBank.FurnaceBankName,
                        input.FurnaceName,
                        Units.CokeThickness.Display.ExternalPretty(output.InitialCokeThickness),
                        Units.CokeThickness.Display.ExternalPretty(output.CokeThicknessAtLimitTubeMetalTemperature)));
                output.EstimatedTimeToNextDecokeRate = 0.0;
            }
            else
            {
                // Reaching the correlation's maximum coke thickness only logs that the result is
                // clamped; the estimate still proceeds.
                if (output.CokeThicknessAtLimitTubeMetalTemperature >= input.Correlations.Maximum[FurnaceSupport.CokeThicknessOutput])
                {
                    _log.Log(
                        MessageType.Information,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.DecokeClamped,
                            input.FurnaceBank.FurnaceBankName,
                            input.FurnaceName,
                            Units.CokeThickness.Display.ExternalPretty(output.CokeThicknessAtLimitTubeMetalTemperature)));
                }

                // Time to decoke is the remaining coke allowance over the maximum coking rate.
                // Example: limit 6, initial 2 and rate 0.05 give (6 - 2) / 0.05 = 80 in the rate's
                // time unit.
                output.EstimatedTimeToNextDecokeRate = (output.CokeThicknessAtLimitTubeMetalTemperature - output.InitialCokeThickness) / output.MaximumCokingRate;
            }
        }

        /// <summary>
        /// Evaluate an extra offset that is added to the TMT to compensate for error in the furnace model.
        /// </summary>
        /// <param name="furnace">current furnace</param>
        private void AdjustTubeMetalTemperatureBias(FurnaceInput furnace)
        {
            // Evaluates only the tube metal temperature correlation on the current inputs and sets
            // the bias to measured minus predicted; measured 1050 and predicted 1030 give a bias
            // of 20, which CalculateFurnace adds to the prediction and Calculate saves per furnace
            // name.
            furnace.Correlations.SetData(furnace.Spyro);
            double initial_tmt = furnace.Correlations.Correlation(FurnaceSupport.TubeMetalTemperatureOutput).Value();
            furnace.TubeMetalTemperatureBias = furnace.RecentTubeMetalTemperature - initial_tmt;
            _log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Properties.Resources.TubeMetalTemperatureBias, furnace.FurnaceName, furnace.TubeMetalTemperatureBias));
        }

        /// <summary>
        /// Greedy fill: furnaces with a set flow keep it, the rest start at their minimum and share
        /// out the remaining stream capacity in rounds until no furnace or stream has room.
        /// </summary>
        private static void ExecuteSchedule1(FurnaceBankInput inputData, double[,] manifold, FurnaceBankOutput outputData)
        {
            double[] remaining = new double[inputData.Streams.Count];
            double[] remainingFurnace = new double[inputData.Furnaces.Count];
            double[] maximum = new double[inputData.Furnaces.Count];

            // Stream totals are rebuilt from nothing using the furnace flows.
            for (int j = 0; j < inputData.Streams.Count; ++j)
            {
                outputData.InputStreamMassFlowRate[j] = 0.0;
            }

            for (int i = 0; i < inputData.Furnaces.Count; ++i)
            {
                FurnaceInput furnace = inputData.Furnaces[i];
                FurnaceOutput furnaceOutput = outputData.Furnaces[i];

                // Non-running furnaces are zeroed in both input and output.
                if (!furnace.IsRunning)
                {
                    furnaceOutput.MassFlowRate = 0.0;
                    furnace.Control = 0.0;
                    furnace.SteamHydrocarbonRatio = 0.0;
                    furnace.MassFlowRate = 0.0;
                    remainingFurnace[i] = 0.0;
                }
                else
                {
                    furnaceOutput.MassFlowRate = furnace.MassFlowRate;
                    // No positive input flow means the furnace is free: it starts at its minimum
                    // with headroom up to its maximum. A positive flow is fixed and has no
                    // headroom.
                    if (furnaceOutput.MassFlowRate <= 0.0)
                    {
                        furnaceOutput.MassFlowRate = furnace.MinimumFlow;
                        remainingFurnace[i] = furnace.MaximumFlow - furnace.MinimumFlow;
                    }
                    else
                    {
                        remainingFurnace[i] = 0.0;
                    }

                    // Each furnace's flow is spread over the streams by its manifold row.
                    for (int j = 0; j < inputData.Streams.Count; ++j)
                    {
                        outputData.InputStreamMassFlowRate[j] += (furnaceOutput.MassFlowRate * manifold[i, j]);
                    }
                }
            }

            for (int j = 0; j < inputData.Streams.Count; ++j)
            {
                InputStream stream = inputData.Streams[j];

                // Remaining capacity per stream: a positive rate offers the stream maximum minus
                // what is already drawn, otherwise the stream's rate minus what is drawn; results
                // below zero become zero.
                if (stream.MassFlowRate <= 0.0)
                {
                    remaining[j] = stream.MassFlowRate - outputData.InputStreamMassFlowRate[j];
                }
                else
                {
                    remaining[j] = stream.MaximumMassFlowRate - outputData.InputStreamMassFlowRate[j];
                }

                if (remaining[j] < 0.0)
                {
                    remaining[j] = 0.0;
                }
            }

            // The number of rounds is bounded by NonLPIterations.
            for (int r = 0; r < CalculationSettings.NonLPIterations; ++r)
            {
                int furnaceCount = 0;
                int streamCount = 0;
                for (int i = 0; i < inputData.Furnaces.Count; ++i)
                {
                    FurnaceInput furnace = inputData.Furnaces[i];
                    // A free furnace can only grow until its tightest feeding stream runs out, so
                    // its limit is the smallest remaining over fraction across its streams.
                    // Example: fractions 0.5 and 0.25 with remaining 30 and 20 give 60 and 80, so
                    // 60.
                    if (furnace.IsRunning && (furnace.MassFlowRate <= 0.0))
                    {
                        maximum[i] = double.MaxValue;
                        for (int j = 0; j < inputData.Streams.Count; ++j)
                        {
                            if (manifold[i, j] > 0.0)
                            {
                                maximum[i] = Math.Min(maximum[i], remaining[j] / manifold[i, j]);
                            }
                        }

                        if ((maximum[i] > 0.0) && (remainingFurnace[i] > 0.0))
                        {
                            ++furnaceCount;
                        }
                    }
                }

                for (int j = 0; j < inputData.Streams.Count; ++j)
                {
                    if (remaining[j] > 0.0)
                    {
                        ++streamCount;
                    }
                }

                // Stops when no free furnace can grow or no stream has capacity left.
                if ((furnaceCount == 0) || (streamCount == 0))
                {
                    break;
                }

                for (int i = 0; i < inputData.Furnaces.Count; ++i)
                {
                    FurnaceInput furnace = inputData.Furnaces[i];
                    if (furnace.IsRunning && (furnace.MassFlowRate <= 0.0) && (maximum[i] > 0.0))
                    {
                        // The stream limit is shared equally among the growing furnaces and capped
                        // by the furnace's own headroom; with limit 60, three growing furnaces and
                        // headroom 15, the increase is 15.
                        double increase = Math.Min(remainingFurnace[i], maximum[i] / furnaceCount);
                        outputData.Furnaces[i].MassFlowRate += increase;
                        remainingFurnace[i] -= increase;

                        // The increase is drawn from each stream by the furnace's fractions,
                        // updating both totals and remaining capacity.
                        for (int j = 0; j < inputData.Streams.Count; ++j)
                        {
                            outputData.InputStreamMassFlowRate[j] += (increase * manifold[i, j]);
                            remaining[j] -= (increase * manifold[i, j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NaN or zero means no schedule, so the supplied default is used; any other value,
        /// negatives included, is returned unchanged.
        /// </summary>
        private static double ScheduledLimit(double scheduledValue, double defaultLimit)
        {
            if (double.IsNaN(scheduledValue) || (scheduledValue == 0.0))
            {
                return defaultLimit;
            }

            return scheduledValue;
        }

        /// <summary>
        /// Row sum of a furnace-by-stream flow matrix: one furnace's total feed.
        /// </summary>
        private static double ActualFurnaceFlow(int furnaceNumber, double[,] flows)
        {
            double sum = 0.0;
            for (int streamNumber = 0; streamNumber < flows.GetLength(1); ++streamNumber)
            {
                sum += flows[furnaceNumber, streamNumber];
            }

            return sum;
        }

        /// <summary>
        /// Column sum of the same matrix: one stream's total across all furnaces.
        /// </summary>
        private static double ActualStreamFlow(int streamNumber, double[,] flows)
        {
            double sum = 0.0;
            for (int furnaceNumber = 0; furnaceNumber < flows.GetLength(0); ++furnaceNumber)
            {
                sum += flows[furnaceNumber, streamNumber];
            }

            return sum;
        }

        private void DumpActual(FurnaceBankInput input, double[,] flows)
        {
            StringBuilder line = new StringBuilder();
            UnitConverter converter = Units.MassFlowrate.Display;

            for (int i = 0; i < flows.GetLength(0); ++i)
            {
                line.Length = 0;
                line.AppendFormat(
                    "Flow split : Furnace {0} Sum/Sched/Min/Max/Splits\t{1:G4}\t{2:G4}\t{3:G4}\t{4:G4}\t:",
                    input.Furnaces[i].FurnaceName,
                    converter.External(ActualFurnaceFlow(i, flows)),
                    converter.External(input.Furnaces[i].ScheduledMassFlowRate),
                    converter.External(input.Furnaces[i].MinimumFlow),
                    converter.External(input.Furnaces[i].MaximumFlow));
                for (int j = 0; j < flows.GetLength(1); ++j)
                {
                    line.AppendFormat("\t{0:G4}", converter.External(flows[i, j]));
                }

                _log.Log(MessageType.Debug, line.ToString());
            }

            for (int i = 0; i < flows.GetLength(1); ++i)
            {
                line.Length = 0;
                line.AppendFormat(
                    "Flow split : Stream {0} Sum/Sched/Min/Max/Splits\t{1:G4}\t{2:G4}\t{3:G4}\t{4:G4}\t:",
                    input.Streams[i].StreamName,
                    converter.External(ActualStreamFlow(i, flows)),
                    converter.External(input.Streams[i].ScheduledMassFlowRate),
                    converter.External(input.Streams[i].MinimumMassFlowRate),
                    converter.External(input.Streams[i].MaximumMassFlowRate));
                for (int j = 0; j < flows.GetLength(0); ++j)
                {
                    line.AppendFormat("\t{0:G4}", converter.External(flows[j, i]));
                }

                _log.Log(MessageType.Debug, line.ToString());
            }
        }

        /// <summary>
        /// Logs a debug line per furnace and per stream: the solved total, scheduled rate, minimum
        /// and maximum, then each furnace-stream flow as fraction times furnace flow, all converted
        /// to display units.
        /// </summary>
        private void DumpManifold(FurnaceBankInput input, FurnaceBankOutput output, double[,] manifold)
        {
            StringBuilder line = new StringBuilder();
            UnitConverter converter = Units.MassFlowrate.Display;

            for (int i = 0; i < manifold.GetLength(0); ++i)
            {
                line.Length = 0;
                line.AppendFormat(
                    "Flow split : Furnace {0} Sum/Sched/Min/Max/Splits\t{1:G4}\t{2:G4}\t{3:G4}\t{4:G4}\t:",
                    input.Furnaces[i].FurnaceName,
                    converter.External(output.Furnaces[i].MassFlowRate),
                    converter.External(input.Furnaces[i].ScheduledMassFlowRate),
                    converter.External(input.Furnaces[i].MinimumFlow),
                    converter.External(input.Furnaces[i].MaximumFlow));
                for (int j = 0; j < manifold.GetLength(1); ++j)
                {
                    line.AppendFormat("\t{0:G4}", converter.External(manifold[i, j] * output.Furnaces[i].MassFlowRate));
                }

                _log.Log(MessageType.Debug, line.ToString());
            }

            for (int i = 0; i < manifold.GetLength(1); ++i)
            {
                line.Length = 0;
                line.AppendFormat(
                    "Flow split : Stream {0} Sum/Sched/Min/Max/Splits\t{1:G4}\t{2:G4}\t{3:G4}\t{4:G4}\t:",
                    input.Streams[i].StreamName,
                    converter.External(output.InputStreamMassFlowRate[i]),
                    converter.External(input.Streams[i].ScheduledMassFlowRate),
                    converter.External(input.Streams[i].MinimumMassFlowRate),
                    converter.External(input.Streams[i].MaximumMassFlowRate));
                for (int j = 0; j < manifold.GetLength(0); ++j)
                {
                    line.AppendFormat("\t{0:G4}", converter.External(manifold[j, i] * output.Furnaces[j].MassFlowRate));
                }

                _log.Log(MessageType.Debug, line.ToString());
            }
        }

        /// <summary>
        /// Solve splits using only scheduled values.  Very similar to LP without cost.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        /// <param name="manifold">from current lineup</param>
        /// <param name="outputData">furnace bank output</param>
        /// <param name="updateManifold">apply change back to manifold</param>
        private void ExecuteSchedule2(FurnaceBankInput inputData, double[,] manifold, FurnaceBankOutput outputData, bool updateManifold)
        {
            // Scales furnace-by-stream flows toward the stream schedules in two phases: first
            // raising streams below target while keeping furnace totals, then cutting streams
            // above target within furnace and stream minimums. Results go to the output and, when
            // asked, back into the manifold.
            int furnaceCount = inputData.Furnaces.Count;
            int streamCount = inputData.Streams.Count;
            bool complete;

            double[,] splits = new double[furnaceCount, streamCount];

            /* Zero everything. */
            for (int i = 0; i < furnaceCount; ++i)
            {
                FurnaceInput furnaceInput = inputData.Furnaces[i];
                FurnaceOutput furnaceOutput = outputData.Furnaces[i];

                if (!furnaceInput.IsRunning)
                {
                    furnaceOutput.MassFlowRate = 0.0;
                    furnaceInput.Control = 0.0;
                    furnaceInput.SteamHydrocarbonRatio = 0.0;
                    furnaceInput.MassFlowRate = 0.0;
                }
                else
                {
                    // Running furnaces start at their scheduled flow, or at their maximum when
                    // unscheduled.
                    furnaceOutput.MassFlowRate = ScheduledLimit(furnaceInput.ScheduledMassFlowRate, furnaceInput.MaximumFlow);
                }
            }

            for (int furnaceNumber = 0; furnaceNumber < furnaceCount; ++furnaceNumber)
            {
                FurnaceOutput outputFurnace = outputData.Furnaces[furnaceNumber];

                for (int streamNumber = 0; streamNumber < streamCount; ++streamNumber)
                {
                    // Starting flows are manifold fraction times furnace flow; fractions of zero
                    // or less give nothing.
                    if (manifold[furnaceNumber, streamNumber] <= 0.0)
                    {
                        splits[furnaceNumber, streamNumber] = 0.0;
                    }
                    else
                    {
                        splits[furnaceNumber, streamNumber] = manifold[furnaceNumber, streamNumber] * outputFurnace.MassFlowRate;
                    }
                }
            }

            // Raising phase, repeated until a pass makes no change or NonLPIterations is reached.
            for (int iterationCount = 0; iterationCount < CalculationSettings.NonLPIterations; ++iterationCount)
            {
                // Here complete means a pass changed something, and the loop continues only while
                // it is true.
                complete = false;

                for (int lowerStream = 0; lowerStream < streamCount; ++lowerStream)
                {
                    // The target is the stream's rate, or its minimum when unscheduled; only
                    // streams already in use and below target are raised.
                    double maximum = ScheduledLimit(inputData.Streams[lowerStream].MassFlowRate, inputData.Streams[lowerStream].MinimumMassFlowRate);
                    double available = ActualStreamFlow(lowerStream, splits);

                    if ((available > 0.0) && (available < maximum))
                    {
                        for (int whichFurnace = 0; whichFurnace < furnaceCount; ++whichFurnace)
                        {
                            double inputFromStream = splits[whichFurnace, lowerStream];

                            if (inputFromStream > 0.0)
                            {
                                double furnaceInput = ActualFurnaceFlow(whichFurnace, splits);
                                // Within a furnace this stream is scaled by target over available
                                // and its other streams scaled down so the furnace total is
                                // unchanged. Example: furnace total 100 with 40 from this stream
                                // and multiplier 1.5 gives 60 from the stream, and the others are
                                // scaled by (100 - 60) / 60 = 2/3, so 60 becomes 40 and the total
                                // stays 100.
                                double multiplier = maximum / available;
                                double multiplyOthers;

                                // When this stream is the furnace's only feed there are no others
                                // to scale, and the quotient below would divide by zero.
                                if (furnaceInput == inputFromStream)
                                {
                                    multiplyOthers = 0.0;
                                }
                                else
                                {
                                    // Clamped at zero, so when this stream alone exceeds the old
                                    // total the other streams are cut to nothing.
                                    multiplyOthers = Math.Max(0.0, (furnaceInput - (inputFromStream * multiplier)) / (furnaceInput - inputFromStream));
                                }

                                for (int i = 0; i < streamCount; ++i)
                                {
                                    if (i == lowerStream)
                                    {
                                        splits[whichFurnace, i] *= multiplier;
                                    }
                                    else
                                    {
                                        splits[whichFurnace, i] *= multiplyOthers;
                                    }
                                }

                                complete = true;
                            }
                        }
                    }
                }

                if (!complete)
                {
                    break;
                }
            }

            // Lowering phase for streams whose use exceeds the rate, or the maximum when
            // unscheduled.
            for (int iterationCount = 0; iterationCount < CalculationSettings.NonLPIterations; ++iterationCount)
            {
                complete = false;

                for (int higherStream = 0; higherStream < streamCount; ++higherStream)
                {
                    double maximum = ScheduledLimit(inputData.Streams[higherStream].MassFlowRate, inputData.Streams[higherStream].MaximumMassFlowRate);
                    double available = ActualStreamFlow(higherStream, splits);

                    if ((available > 0.0) && (available > maximum))
                    {
                        for (int whichFurnace = 0; whichFurnace < furnaceCount; ++whichFurnace)
                        {
                            if (splits[whichFurnace, higherStream] > 0.0)
                            {
                                // Each affected furnace reduces all of its streams by the fraction
                                // 1 minus target over available, but never by more than its own
                                // flow above its scheduled flow (or minimum when unscheduled), nor
                                // the stream's flow above its scheduled rate (or minimum).
                                double multiplier = maximum / available;

                                for (int i = 0; i < streamCount; ++i)
                                {
                                    // Example: target 80 and available 100 give multiplier 0.8, so
                                    // a split of 50 would drop by 10, unless the furnace is only 4
                                    // above its minimum, in which case it drops by 4.
                                    double reduce = (1.0 - multiplier) * splits[whichFurnace, i];
                                    double limitFurnace = ActualFurnaceFlow(whichFurnace, splits) - ScheduledLimit(inputData.Furnaces[whichFurnace].ScheduledMassFlowRate, inputData.Furnaces[whichFurnace].MinimumFlow);
                                    double limitStream = ActualStreamFlow(i, splits) - ScheduledLimit(inputData.Streams[i].ScheduledMassFlowRate, inputData.Streams[i].MinimumMassFlowRate);
                                    double revised = Math.Max(0.0, Math.Min(reduce, Math.Min(limitFurnace, limitStream)));
                                    if (revised > 0.0)
                                    {
                                        // The debug trace covers only the stream at index 1.
                                        if (i == 1)
                                        {
                                            _log.Log(
                                                MessageType.Debug,
                                                string.Format(
                                                    CultureInfo.CurrentCulture,
                                                    "It {0}, stream {1}, furnace {2}, stream {3} : {4} - {5} -> {6}",
                                                    iterationCount,
                                                    higherStream,
                                                    whichFurnace,
                                                    i,
                                                    splits[whichFurnace, i],
                                                    revised,
                                                    splits[whichFurnace, i] - revised));
                                        }

                                        splits[whichFurnace, i] = Math.Max(0.0, splits[whichFurnace, i] - revised);
                                        complete = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (!complete)
                {
                    break;
                }
            }

            // Output flows are rebuilt as row and column sums of the final splits.
            for (int i = 0; i < furnaceCount; ++i)
            {
                outputData.Furnaces[i].MassFlowRate = 0.0;
            }

            for (int i = 0; i < streamCount; ++i)
            {
                outputData.InputStreamMassFlowRate[i] = 0.0;
            }

            for (int furnaceNumber = 0; furnaceNumber < furnaceCount; ++furnaceNumber)
            {
                for (int streamNumber = 0; streamNumber < streamCount; ++streamNumber)
                {
                    double split = splits[furnaceNumber, streamNumber];

                    outputData.Furnaces[furnaceNumber].MassFlowRate += split;
                    outputData.InputStreamMassFlowRate[streamNumber] += split;
                }
            }

            // When asked, each furnace row becomes its splits over its total; furnaces with no
            // flow keep their old fractions.
            if (updateManifold)
            {
                for (int furnaceNumber = 0; furnaceNumber < furnaceCount; ++furnaceNumber)
                {
                    double total = outputData.Furnaces[furnaceNumber].MassFlowRate;

                    if (total > 0.0)
                    {
                        for (int streamNumber = 0; streamNumber < streamCount; ++streamNumber)
                        {
                            manifold[furnaceNumber, streamNumber] = splits[furnaceNumber, streamNumber] / total;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recalculate split, using a steepest descent algorithm.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        /// <param name="manifold">from current lineup</param>
        /// <param name="outputData">furnace bank output</param>
        /// <param name="updateManifold">apply change back to manifold</param>
        private void ExecuteSchedule3(FurnaceBankInput inputData, double[,] manifold, FurnaceBankOutput outputData, bool updateManifold)
        {
            // Moves flow between furnaces that share a stream until each furnace is within its
            // limits, keeping each stream's total at its rate.
            int furnaceCount = inputData.Furnaces.Count;
            int streamCount = inputData.Streams.Count;
            double[,] splits = new double[furnaceCount, streamCount];
            double[,] changes = new double[furnaceCount, streamCount];
            double[] total_flow = new double[streamCount];
            double[] weighting = new double[streamCount];
            double[] minimum_furnace = new double[furnaceCount];
            double[] maximum_furnace = new double[furnaceCount];
            double total_error = 0.0;
            double sumsq_error;

            // Each stream's full rate is the amount to distribute.
            for (int i = 0; i < streamCount; ++i)
            {
                total_error += (total_flow[i] = inputData.Streams[i].MassFlowRate);
            }

            for (int i = 0; i < furnaceCount; ++i)
            {
                // A running furnace with a set flow gets that flow as both minimum and maximum,
                // pinning it; otherwise its configured limits apply. Non-running furnaces are
                // pinned at zero.
                if (inputData.Furnaces[i].IsRunning)
                {
                    minimum_furnace[i] = ScheduledLimit(inputData.Furnaces[i].MassFlowRate, inputData.Furnaces[i].MinimumFlow);
                    maximum_furnace[i] = ScheduledLimit(inputData.Furnaces[i].MassFlowRate, inputData.Furnaces[i].MaximumFlow);
                }
                else
                {
                    maximum_furnace[i] = minimum_furnace[i] = 0.0;
                }
            }

            // The starting point splits each stream evenly among the furnaces its manifold column
            // connects, so 90 over three furnaces is 30 each; an unconnected stream places
            // nothing.
            for (int i = 0; i < streamCount; ++i)
            {
                int available = 0;

                for (int j = 0; j < furnaceCount; ++j)
                {
                    if (manifold[j, i] > 0.0)
                    {
                        ++available;
                    }
                }

                for (int j = 0; j < furnaceCount; ++j)
                {
                    if (manifold[j, i] > 0.0)
                    {
                        splits[j, i] = total_flow[i] / available;
                    }
                }
            }

            sumsq_error = 1.0;
            // At most 20 rounds, each starting from zero proposed changes.
            for (int iterationCount = 0; iterationCount < 20; ++iterationCount)
            {
                for (int i = 0; i < furnaceCount; ++i)
                {
                    for (int j = 0; j < streamCount; ++j)
                    {
                        changes[i, j] = 0.0;
                    }
                }

                for (int whichFurnace = 0; whichFurnace < furnaceCount; ++whichFurnace)
                {
                    double running = ActualFurnaceFlow(whichFurnace, splits);
                    double error;

                    // The error is the excess over maximum (positive) or the shortfall under
                    // minimum (negative); furnaces within limits propose nothing.
                    if (running > maximum_furnace[whichFurnace])
                    {
                        error = running - maximum_furnace[whichFurnace];
                    }
                    else if (running < minimum_furnace[whichFurnace])
                    {
                        error = running - minimum_furnace[whichFurnace];
                    }
                    else
                    {
                        continue;
                    }

                    // Only streams that also feed another furnace can move flow. A short furnace
                    // weights a stream by the split of the first other furnace found on it; an
                    // over-full furnace weights it by its own split.
                    double weighted = 0.0;
                    for (int i = 0; i < streamCount; ++i)
                    {
                        weighting[i] = 0.0;
                        if (manifold[whichFurnace, i] > 0.0)
                        {
                            bool spare = false;
                            for (int j = 0; j < furnaceCount; ++j)
                            {
                                if ((j != whichFurnace) && (manifold[j, i] > 0.0))
                                {
                                    spare = true;

                                    if (error < 0.0)
                                    {
                                        weighting[i] += splits[j, i];
                                        break;
                                    }
                                }
                            }

                            if (spare && (error > 0.0))
                            {
                                weighting[i] += splits[whichFurnace, i];
                            }
                        }

                        weighted += weighting[i];
                    }

                    if (weighted > 0.0)
                    {
                        for (int i = 0; i < streamCount; ++i)
                        {
                            if (weighting[i] > 0.0)
                            {
                                // This furnace gets minus the error times the stream's share of
                                // the weight, and the opposite amount is spread over the other
                                // furnaces on the stream in proportion to their splits, so the
                                // changes on each stream sum to zero.
                                changes[whichFurnace, i] -= error * weighting[i] / weighted;

                                double otherInput = 0.0;
                                for (int j = 0; j < furnaceCount; ++j)
                                {
                                    if ((j != whichFurnace) && (manifold[j, i] > 0.0))
                                    {
                                        otherInput += splits[j, i];
                                    }
                                }

                                for (int j = 0; j < furnaceCount; ++j)
                                {
                                    if ((j != whichFurnace) && (manifold[j, i] > 0.0))
                                    {
                                        changes[j, i] += error * splits[j, i] / otherInput * weighting[i] / weighted;
                                    }
                                }
                            }
                        }
                    }
                }

                sumsq_error = 0.0;
                for (int i = 0; i < streamCount; ++i)
                {
                    // Step damping: the step is 0.5 over the largest relative cut on this stream,
                    // or 0.5 when no cut exceeds its split, so no split loses more than half of
                    // itself per round. Example: a change of -60 on a split of 40 gives ratio 1.5
                    // and step 1/3, so the split falls by 20 to 20.
                    double multiplier = 1.0;
                    for (int j = 0; j < furnaceCount; ++j)
                    {
                        if ((splits[j, i] > 0.0) && (changes[j, i] < 0.0))
                        {
                            multiplier = Math.Max(multiplier, Math.Abs(changes[j, i] / splits[j, i]));
                        }
                    }

                    multiplier = 0.5 / multiplier;

                    for (int j = 0; j < furnaceCount; ++j)
                    {
                        double change = multiplier * changes[j, i];
                        splits[j, i] += change;
                        // Accumulates the absolute applied change; the loop ends once a round's
                        // total movement is below 0.0001.
                        sumsq_error += Math.Abs(change);
                    }
                }

                if (sumsq_error < 0.0001)
                {
                    break;
                }
            }

            // Outputs and the optional manifold update follow the same steps as ExecuteSchedule2.
            for (int i = 0; i < furnaceCount; ++i)
            {
                outputData.Furnaces[i].MassFlowRate = 0.0;
            }

            for (int i = 0; i < streamCount; ++i)
            {
                outputData.InputStreamMassFlowRate[i] = 0.0;
            }

            for (int furnaceNumber = 0; furnaceNumber < furnaceCount; ++furnaceNumber)
            {
                for (int streamNumber = 0; streamNumber < streamCount; ++streamNumber)
                {
                    double split = splits[furnaceNumber, streamNumber];

                    outputData.Furnaces[furnaceNumber].MassFlowRate += split;
                    outputData.InputStreamMassFlowRate[streamNumber] += split;
                }
            }

            if (updateManifold)
            {
                for (int furnaceNumber = 0; furnaceNumber < furnaceCount; ++furnaceNumber)
                {
                    double total = outputData.Furnaces[furnaceNumber].MassFlowRate;

                    if (total > 0.0)
                    {
                        for (int streamNumber = 0; streamNumber < streamCount; ++streamNumber)
                        {
                            manifold[furnaceNumber, streamNumber] = splits[furnaceNumber, streamNumber] / total;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Solve splits using LP with no error feedback.  Ignores fixed flow offsets.
        /// </summary>
        /// <param name="inputData">furnace bank input</param>
        /// <param name="manifold">from current lineup</param>
        /// <param name="manifoldLock">cracked / decoked status from lineup</param>
        /// <param name="outputData">furnace bank output</param>
        /// <param name="updateManifold">apply change back to manifold</param>
        private void ExecuteSchedule4(FurnaceBankInput inputData, double[,] manifold, bool[,] manifoldLock, FurnaceBankOutput outputData, bool updateManifold)
        {
            // Delegates to the ManifoldCalc LP and copies its furnace and stream flows, and
            // optionally its fractions, back.
            ManifoldCalc manifoldCalc = new ManifoldCalc(inputData, manifold, _log);

            LineUp lineup = inputData.GetLineup();
            switch (lineup.LineUpType)
            {
                // Furnace-split lineups run the furnace LP; feed-split lineups first copy the lock
                // matrix, then maximise flow when furnaces have priority or honour the split
                // otherwise.
                case LineUpType.FurnaceSplit:
                    manifoldCalc.CalculateLP(ManifoldCalc.LPType.Furnace);
                    break;

                case LineUpType.FeedSplit:
                    for (int i = 0; i <= manifoldLock.GetUpperBound(0); ++i)
                    {
                        for (int j = 0; j <= manifoldLock.GetUpperBound(1); ++j)
                        {
                            manifoldCalc.InputManifoldLocks[i, j] = manifoldLock[i, j];
                        }
                    }

                    manifoldCalc.CalculateLP((lineup.LineUpPriority == LineUpPriority.Furnaces) ? ManifoldCalc.LPType.FeedMaxFlow : ManifoldCalc.LPType.FeedHonourSplit);
                    break;
            }

            for (int i = 0; i < manifoldCalc.NumberFurnaces; ++i)
            {
                outputData.Furnaces[i].MassFlowRate = manifoldCalc.OutputFurnaceFlow[i];
            }

            for (int j = 0; j < manifoldCalc.NumberStreams; ++j)
            {
                outputData.InputStreamMassFlowRate[j] = manifoldCalc.OutputStreamFlow[j];
            }

            if (updateManifold)
            {
                for (int i = 0; i < manifoldCalc.NumberFurnaces; ++i)
                {
                    for (int j = 0; j < manifoldCalc.NumberStreams; ++j)
                    {
                        manifold[i, j] = manifoldCalc.OutputManifoldFractions[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Runs the configured non-LP schedule, optionally checks stream flows, and pushes the
        /// solved furnace flows back into the furnace inputs.
        /// </summary>
        private void ExecuteSchedule(FurnaceBankInput inputData, double[,] manifold, bool[,] manifoldLock, FurnaceBankOutput outputData, bool check)
        {
            // NonLPAlgorithm values 1, 2 and 4 pick those methods and any other value picks method
            // 3; the check flag also serves as the manifold update flag for methods 2, 3 and 4.
            switch (CalculationSettings.NonLPAlgorithm)
            {
                case 1:
                    ExecuteSchedule1(inputData, manifold, outputData);
                    break;

                case 2:
                    ExecuteSchedule2(inputData, manifold, outputData, check);
                    break;

                case 4:
                    ExecuteSchedule4(inputData, manifold, manifoldLock, outputData, check);
                    break;

                default:
                    ExecuteSchedule3(inputData, manifold, outputData, check);
                    break;
            }

            // Each stream's flow is checked against its limits with a margin; equal limits use 1
            // percent of the maximum as the range, so limits of 100 and 100 give range 1 before it
            // is multiplied by OutputWarning.
            if (check)
            {
                for (int j = 0; j < inputData.Streams.Count; ++j)
                {
                    double value = outputData.InputStreamMassFlowRate[j];
                    double range = inputData.Streams[j].MaximumMassFlowRate - inputData.Streams[j].MinimumMassFlowRate;
                    if (range == 0.0)
                    {
                        range = inputData.Streams[j].MaximumMassFlowRate * 0.01;
                    }

                    range *= CalculationSettings.OutputWarning;

                    if (value < (inputData.Streams[j].MinimumMassFlowRate - range))
                    {
                        _log.Log(
                            MessageType.Tip,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.StreamLowWarning,
                                inputData.FurnaceBankName,
                                inputData.Streams[j].StreamName,
                                Units.MassFlowrate.Display.ExternalPretty(value),
                                Units.MassFlowrate.Display.ExternalPretty(inputData.Streams[j].MinimumMassFlowRate)));
                    }
                    else if (value > (inputData.Streams[j].MaximumMassFlowRate + range))
                    {
                        _log.Log(
                            MessageType.Tip,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.StreamHighWarning,
                                inputData.FurnaceBankName,
                                inputData.Streams[j].StreamName,
                                Units.MassFlowrate.Display.ExternalPretty(value),
                                Units.MassFlowrate.Display.ExternalPretty(inputData.Streams[j].MaximumMassFlowRate)));
                    }
                }
            }

            // Solved flows are copied into running furnaces' inputs together with per-coil flow
            // and derived inputs, so later composition and correlation work uses them.
            for (int i = 0; i < inputData.Furnaces.Count; ++i)
            {
                FurnaceInput furnaceInput = inputData.Furnaces[i];
                if (furnaceInput.IsRunning)
                {
                    double value = outputData.Furnaces[i].MassFlowRate;
                    furnaceInput.MassFlowRate = value;
                    furnaceInput.Spyro[FurnaceSupport.TubeFlowInput] = value / inputData.Furnaces[i].NumberOfCoils;
                    furnaceInput.CalculateDerivedInputs();
                    if (check)
                    {
                        this.CheckPrediction(inputData, furnaceInput, Properties.Resources.TextFlowRate, furnaceInput.MassFlowRate, furnaceInput.MinimumFlow, furnaceInput.MaximumFlow, Units.MassFlowrate);
                    }
                }
            }
        }

        /// <summary>
        /// Outcome of ExecuteLp; Calculate re-solves only on SolvedWithSignificantManifoldChanges
        /// and falls back to a schedule only on Failed.
        /// </summary>
        private enum LpResult
        {
            Failed,
            SolvedWithManifoldChanges,
            SolvedWithSignificantManifoldChanges,
            Solved
        }

        /// <summary>
        /// Runs the LP on one bank and reports whether it failed, solved without changing the
        /// manifold, or changed it by less or by at least ManifoldChangeMinimum.
        /// </summary>
        private static LpResult ExecuteLp(
            FurnaceBankInput inputData,
            FurnaceBankOutput outputData,
            double[,] preferredManifold,
            double[,] manifold,
            FurnaceBankInput lastInputs,
            FurnaceBankOutput lastOutputs,
            bool debugEnabled,
            IMessage log)
        {
            log.Log(MessageType.Debug, "Starting LP execution.");

            // Compositions are normalised before building so the LP works on the same basis as
            // CalculateFurnace.
            foreach (FurnaceInput furnace in inputData.Furnaces)
            {
                furnace.NormaliseSpyroCompositions();
            }

            // The connector is disposed after use whether or not it solves.
            using (LpConnector lp = new LpConnector(log, debugEnabled, inputData, preferredManifold))
            {
                log.Log(MessageType.Debug, "Building equation set.");
                // Building uses the previous run's input and output, which are null on a bank's
                // first calculation.
                lp.Build(true, lastInputs, lastOutputs);

                log.Log(MessageType.Debug, "Solving equation set.");

                // Solve receives the working manifold; results are extracted only on success.
                if (lp.Solve(manifold))
                {
                    log.Log(MessageType.Debug, "Returning data.");
                    lp.Extract(inputData, outputData);

                    // Any positive change copies the LP's fractions into the working manifold; the
                    // size of the change then picks between the two solved-with-change results.
                    if (lp.ManifoldChange > 0.0)
                    {
                        for (int i = 0; i < inputData.Furnaces.Count; ++i)
                        {
                            for (int j = 0; j < inputData.Streams.Count; ++j)
                            {
                                manifold[i, j] = lp.Manifold(i, j);
                            }
                        }

                        if (lp.ManifoldChange >= LPSettings.ManifoldChangeMinimum)
                        {
                            return LpResult.SolvedWithSignificantManifoldChanges;
                        }

                        return LpResult.SolvedWithManifoldChanges;
                    }

                    return LpResult.Solved;
                }

                return LpResult.Failed;
            }
        }

        private static void CalculateTotalFlow(FurnaceBankInput inputData, double[,] manifold, FurnaceBankOutput outputData)
        {
            // The bank total is the sum of all furnace output flows.
            double totalFlow = 0.0;
            for (int i = 0; i < outputData.Furnaces.Count; ++i)
            {
                totalFlow += outputData.Furnaces[i].MassFlowRate;
            }

            // Per-stream totals and the furnace-by-stream matrix are rebuilt from each running
            // furnace's input flow times its manifold fraction, with zero for non-running
            // furnaces. Example: flow 80 and fraction 0.25 give 20.
            for (int j = 0; j < inputData.Streams.Count; ++j)
            {
                double total = 0.0;
                double flow;
                for (int i = 0; i < inputData.Furnaces.Count; ++i)
                {
                    if (inputData.Furnaces[i].IsRunning)
                    {
                        outputData.FeedStreamFlowsToFurnaces()[i, j] = flow = inputData.Furnaces[i].MassFlowRate * manifold[i, j];
                        total += flow;
                    }
                    else
                    {
                        outputData.FeedStreamFlowsToFurnaces()[i, j] = 0.0;
                    }
                }

                outputData.InputStreamMassFlowRate[j] = total;
            }

            outputData.TotalMassFlowRate = totalFlow;
        }

        /// <summary>
        /// Acquire manifold splits from cache.
        /// </summary>
        /// <param name="furnaceBankName">name of furnace bank</param>
        /// <returns>xml containing feed and furnace splits</returns>
        public static string GetManifoldFlows(string furnaceBankName)
        {
            // Returns null when the bank has not been calculated; otherwise an indented UTF-8 XML
            // document with a feedStream element per stream that lists only furnaces receiving
            // non-zero flow.
            if (_cacheFurnaceInputs.ContainsKey(furnaceBankName))
            {
                FurnaceBankInput input = _cacheFurnaceInputs[furnaceBankName];
                FurnaceBankOutput output = _cacheFurnaceOutputs[furnaceBankName];

                using (MemoryStream stream = new MemoryStream())
                {
                    XmlWriterSettings xmlSettings = new XmlWriterSettings();
                    xmlSettings.Encoding = Encoding.UTF8;
                    xmlSettings.Indent = true;

                    using (System.Xml.XmlWriter xml = System.Xml.XmlWriter.Create(stream, xmlSettings))
                    {
                        xml.WriteStartElement("manifoldFlows");
                        for (int k = 0; k < input.Streams.Count; ++k)
                        {
                            xml.WriteStartElement("feedStream");
                            xml.WriteAttributeString("name", input.Streams[k].StreamName);

                            for (int f = 0; f < input.Furnaces.Count; ++f)
                            {
                                double flow = output.FeedStreamFlowsToFurnaces()[f, k];

                                if (flow != 0)
                                {
                                    xml.WriteStartElement("furnace");
                                    xml.WriteAttributeString("name", input.Furnaces[f].FurnaceName);
                                    // Flows are converted to the Orion unit system and written in
                                    // XML's culture-neutral number form.
                                    xml.WriteAttributeString("flow", System.Xml.XmlConvert.ToString(Units.MassFlowrate.Orion.External(flow)));
                                    xml.WriteEndElement();
                                }
                            }
                            xml.WriteEndElement();
                        }

                        xml.WriteEndElement();
                    }

                    // The writer's using block has already ended, flushing it, before the stream
                    // is rewound and read back as a string.
                    stream.Position = 0;
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Put constraints into an XML file.
        /// </summary>
        /// <param name="furnaceBankName">Furnace bank</param>
        /// <returns>data string</returns>
        public static string GetConstraintData(string furnaceBankName)
        {
            // Only banks with both cached input and output are served; the review control builds
            // the data string and is disposed afterwards.
            if (CanShowFurnaceBankConstraints(furnaceBankName))
            {
                FurnaceBankInput input = _cacheFurnaceInputs[furnaceBankName];
                FurnaceBankOutput output = _cacheFurnaceOutputs[furnaceBankName];
                using (FurnaceLimitReviewControl constraints = new FurnaceLimitReviewControl(input, output))
                {
                    return constraints.GetDataString();
                }
            }
                
            return null;
        }

        /// <summary>
        /// Add furnace bank constraint tabs.
        /// </summary>
        /// <param name="reviewForm">form to add to</param>
        /// <param name="furnaceBankName">furnace bank (null for all)</param>
        public static void AddFurnaceBankConstraints(FurnaceLimitReview reviewForm, string furnaceBankName)
        {
            // A null or empty name adds a tab for every cached bank, reading outputs with the
            // input keys, which Calculate writes together.
            if (string.IsNullOrEmpty(furnaceBankName))
            {
                foreach (String name in _cacheFurnaceInputs.Keys)
                {
                    reviewForm.AddCacheTab(_cacheFurnaceInputs[name], _cacheFurnaceOutputs[name]);
                }
            }
            else if (CanShowFurnaceBankConstraints(furnaceBankName))
            {
                reviewForm.AddCacheTab(_cacheFurnaceInputs[furnaceBankName], _cacheFurnaceOutputs[furnaceBankName]);
            }
        }

        /// <summary>
        /// Is there any data for furnace bank.
        /// </summary>
        /// <param name="furnaceBankName">furnace bank</param>
        /// <returns>data availability</returns>
        public static bool CanShowFurnaceBankConstraints(string furnaceBankName)
        {
            // Both caches are checked because callers index both with this name.
            return _cacheFurnaceInputs.ContainsKey(furnaceBankName)
                && _cacheFurnaceOutputs.ContainsKey(furnaceBankName);
        }
    }
}

/*
 * Holds a furnace-by-stream manifold matrix with rows as furnaces and columns as streams, plus
 * scheduled, minimum and maximum flows per furnace and per stream, and computes an output flow for
 * every cell. There are four routes: a pass-through that scales each furnace's row fractions by
 * its scheduled flow, a Powell search and a random-perturbation search over a penalty objective,
 * and a linear program built with SimpleLP. Each route writes _outputManifoldFlows and then calls
 * Output, which derives furnace, stream and group totals and per-furnace fractions from that
 * matrix. Init allocates every array, so callers fill inputs afterwards by writing into the arrays
 * the properties return. ReloadOutputManifold copies a result back into the inputs so another pass
 * can start from it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

using global::BelneLia.Common.Library;
using global::BelneLia.ProcessTools.Maths;
using BelneLia.Ethylene.Furnace.Properties;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// Performs split modification
    /// </summary>
    public class ManifoldCalc
    {
        /// <summary>
        /// Type of optimizer
        /// </summary>
        public enum LPType
        {
            /// <summary>
            /// Simple optimizer
            /// </summary>
            Furnace,
            /// <summary>
            /// LP applied by group
            /// </summary>
            FeedMaxFlow,
            /// <summary>
            /// LP applied by group
            /// </summary>
            FeedHonourSplit
        }
        /// <summary>
        /// Way to normalise the data
        /// </summary>
        protected enum NormalisationType
        {
            /// <summary>
            /// Manifold input 1
            /// </summary>
            SplitFeed,
            /// <summary>
            /// Manifold input 2
            /// </summary>
            SplitFurnace
        }

        /// <summary>
        /// Optional sink for progress messages; OptimumProgress skips logging when it is null.
        /// </summary>
        private IMessage _log;
        private bool _debug;
        /// <summary>
        /// Set by Init and used as the size of every array below, so it must not change without
        /// calling Init again.
        /// </summary>
        private int _numberFurnaces;
        private int _numberStreams;

        /// <summary>
        /// Raw cell values indexed [furnace, stream]; only their ratios matter once Normalise turns
        /// them into fractions.
        /// </summary>
        private double[,] _inputManifold;
        /// <summary>
        /// What these fractions mean depends on the last Normalise call: with SplitFurnace each row
        /// sums to 1, with SplitFeed each column sums to 1.
        /// </summary>
        private double[,] _inputManifoldFractions;
        /// <summary>
        /// Read only by CalculateLP in the two feed modes, where a locked cell gets a split
        /// equation with no slack.
        /// </summary>
        private bool[,] _inputManifoldLocks;
        private double[,] _outputManifoldFlows;
        /// <summary>
        /// Each row holds a furnace's output cell flows divided by that furnace's output total.
        /// </summary>
        private double[,] _outputManifoldFractions;

        /// <summary>
        /// One-based group number per furnace; 0 or a negative value means no group. Group g is
        /// stored at index g-1 of the two arrays below, so group numbers must lie between 1 and the
        /// furnace count or indexing throws.
        /// </summary>
        private int[] _inputFurnaceGroup;
        private int[] _numberInFurnaceGroup;
        /// <summary>
        /// Rows are group indices, not furnaces; there can be at most one group per furnace, hence
        /// the furnaces-by-streams size. After Output each cell holds the average flow per member
        /// furnace from that stream.
        /// </summary>
        private double[,] _outputFurnaceGroupFlow;

        /// <summary>
        /// A NaN limit or schedule is skipped both by CalculateLP, which tests for NaN, and by
        /// Objective, where comparisons with NaN are false.
        /// </summary>
        private double[] _inputFurnaceFlow;
        private double[] _inputStreamFlow;
        private double[] _inputFurnaceMinimumFlow;
        private double[] _inputStreamMinimumFlow;
        private double[] _inputFurnaceMaximumFlow;
        private double[] _inputStreamMaximumFlow;

        private double[] _outputFurnaceFlow;
        private double[] _outputStreamFlow;

        /// <summary>
        /// Parallel lists mapping element k of the optimizer vector to cell [_optimumFurnace[k],
        /// _optimumStream[k]]; they are non-null only while CalculateOptimum or CalculateAnneal
        /// runs, so Objective and LoadUpOptimum work only then.
        /// </summary>
        private List<int> _optimumFurnace;
        private List<int> _optimumStream;

        /// <summary>
        /// May be null, in which case the default weights below stay in force.
        /// </summary>
        private ManifoldSettings _manifoldSettings;

        // Optimizer weights - defaults
        private double _penaltyFurnaceMinMax = 1000;
        private double _penaltyFurnaceScheduled = 100;
        /// <summary>
        /// By default the stream weights are ten times the furnace weights, so a stream limit or
        /// schedule outweighs a furnace one when both cannot be met.
        /// </summary>
        private double _penaltyStreamMinMax = 10000;
        private double _penaltyStreamScheduled = 1000;
        /// <summary>
        /// Reward of moving flow in optimizer - normalized nonlinear LP needs a reward
        /// </summary>
        private double _penaltySplitPreferFlow = 1;
        /// <summary>
        /// Used by CalculateLP as the split weight for the Furnace and FeedHonourSplit modes; being
        /// const, settings cannot change it.
        /// </summary>
        private const double _penaltySplitPreferSplit = 100;
        /// <summary>
        /// Weight for group equality in CalculateLP; Objective multiplies it by a further 10.
        /// </summary>
        private double _penaltyBalance = 10;
        private const double _penaltySplitNegative = 100000;
        /// <summary>
        /// Kept negative so that adding _valueFlow times the total furnace flow lowers the
        /// objective as flow rises, for example a total of 500 at -2 contributes -1000.
        /// </summary>
        private double _valueFlow = -2;
        private const double _penaltyNoConnection = 1E+6;

        /// <summary>
        /// Create the calculator
        /// </summary>
        public ManifoldCalc(int numberFurnaces, int numberStreams, IMessage log)
        {
            Init(numberFurnaces, numberStreams, log);
        }
        /// <summary>
        /// Create the calculator with the given weights
        /// </summary>
        public ManifoldCalc(int numberFurnaces, int numberStreams, IMessage log, ManifoldSettings manifoldSettings)
        {
            // Same as the first constructor, but the non-constant weights are taken from
            // manifoldSettings when it is not null.
            Init(numberFurnaces, numberStreams, log, manifoldSettings);
        }

        /// <summary>
        /// Create with seed data
        /// </summary>
        public ManifoldCalc(FurnaceBankInput input, double[,] manifold, IMessage log)
        {
            // Only input is checked; manifold must be at least furnaces by streams and is copied
            // value by value, so later changes to the caller's array do not reach the calculator.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Sizes come from the input lists, so the loops below index the lists and arrays in
            // step.
            Init(input.Furnaces.Count, input.Streams.Count, log);

            for (int i = 0; i < _numberFurnaces; i++)
            {
                this.InputFurnaceFlow[i] = input.Furnaces[i].ScheduledMassFlowRate;
                this.InputFurnaceMinimumFlow[i] = input.Furnaces[i].MinimumFlow;
                this.InputFurnaceMaximumFlow[i] = input.Furnaces[i].MaximumFlow;
                // The group number is taken as given and must follow the one-based convention used
                // by AssignGroups and Output.
                this.InputFurnaceLoadBalanceGroup[i] = input.Furnaces[i].LoadBalanceGroup;
            }
            for (int i = 0; i < _numberStreams; i++)
            {
                this.InputStreamFlow[i] = input.Streams[i].ScheduledMassFlowRate;
                this.InputStreamMinimumFlow[i] = input.Streams[i].MinimumMassFlowRate;
                this.InputStreamMaximumFlow[i] = input.Streams[i].MaximumMassFlowRate;
            }
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    this.InputManifold[i, j] = manifold[i, j];
                }
            }
        }

        /// <summary>
        /// Create - all inits here, with the given weights
        /// </summary>
        protected void Init(int numberFurnaces, int numberStreams, IMessage log, ManifoldSettings manifoldSettings)
        {
            // Weights are copied out of the settings now, so changing the settings object later
            // does not alter this calculator's weights.
            _manifoldSettings = manifoldSettings;

            if (_manifoldSettings != null)
            {
                _penaltyFurnaceMinMax = manifoldSettings.PenaltyFurnaceMinMax;
                _penaltyFurnaceScheduled = manifoldSettings.PenaltyFurnaceScheduled;
                _penaltyStreamMinMax = manifoldSettings.PenaltyStreamMinMax;
                _penaltyStreamScheduled = manifoldSettings.PenaltyStreamScheduled;
                _penaltySplitPreferFlow = manifoldSettings.PenaltySplitPreferFlow;
                _penaltyBalance = manifoldSettings.PenaltyBalance;
                _valueFlow = manifoldSettings.ValueFlow;
            }

            // Allocation happens after the weights are loaded; the two steps are independent, so
            // the order only affects readability.
            Init(numberFurnaces, numberStreams, log);
        }
        /// <summary>
        /// Initialising routine
        /// </summary>
        protected void Init(int numberFurnaces, int numberStreams, IMessage log)
        {
            // Calling this again discards every earlier input and result because all arrays are
            // reallocated.
            _numberFurnaces = numberFurnaces;
            _numberStreams = numberStreams;
            _log = log;

            // Input
            _inputManifold = new double[_numberFurnaces, _numberStreams];
            _inputManifoldFractions = new double[_numberFurnaces, _numberStreams];
            _inputManifoldLocks = new bool[_numberFurnaces, _numberStreams];
            _outputManifoldFlows = new double[_numberFurnaces, _numberStreams];
            _outputManifoldFractions = new double[_numberFurnaces, _numberStreams];

            _inputFurnaceFlow = new double[_numberFurnaces];
            _inputStreamFlow = new double[_numberStreams];
            _inputFurnaceMinimumFlow = new double[_numberFurnaces];
            _inputStreamMinimumFlow = new double[_numberStreams];
            _inputFurnaceMaximumFlow = new double[_numberFurnaces];
            _inputStreamMaximumFlow = new double[_numberStreams];
            _inputFurnaceGroup = new int[_numberFurnaces];
            _outputFurnaceFlow = new double[_numberFurnaces];
            _outputStreamFlow = new double[_numberStreams];

            // Group flows are kept in a furnaces-by-streams array because the number of groups can
            // equal the number of furnaces.
            _outputFurnaceGroupFlow = new double[_numberFurnaces, _numberStreams];
            _numberInFurnaceGroup = new int[_numberFurnaces];
        }

        /// <summary>
        /// Turn the debug mode on or off
        /// </summary>
        public bool Debug
        {
            get { return _debug; }
            set { _debug = value; }
        }
        /// <summary>
        /// The number of furnaces
        /// </summary>
        public int NumberFurnaces
        {
            get { return _numberFurnaces; }
        }
        /// <summary>
        /// The number of streams
        /// </summary>
        public int NumberStreams
        {
            get { return _numberStreams; }
        }
        /// <summary>
        /// The settings for this manifold
        /// </summary>
        public ManifoldSettings ManifoldSettings
        {
            get { return _manifoldSettings; }
        }

        /// <summary>
        /// Input flow per furnace
        /// </summary>
        public double[] InputFurnaceFlow
        {
            // Returns the live array itself, so writes through this property go straight into the
            // calculator's state; the other array properties work the same way.
            get { return _inputFurnaceFlow; }
        }
        /// <summary>
        /// Input flow per stream
        /// </summary>
        public double[] InputStreamFlow
        {
            get { return _inputStreamFlow; }
        }

        /// <summary>
        /// Output flow per furnace (after calculation)
        /// </summary>
        public double[] OutputFurnaceFlow
        {
            get { return _outputFurnaceFlow; }
        }
        /// <summary>
        /// Output flow per stream (after calculation)
        /// </summary>
        public double[] OutputStreamFlow
        {
            get { return _outputStreamFlow; }
        }        
        
        /// <summary>
        /// Input minimum flow per furnace
        /// </summary>
        public double[] InputFurnaceMinimumFlow
        {
            get { return _inputFurnaceMinimumFlow; }
        }
        /// <summary>
        /// Input minimum flow per stream
        /// </summary>
        public double[] InputStreamMinimumFlow
        {
            get { return _inputStreamMinimumFlow; }
        }

        /// <summary>
        /// Input maximum flow per furnace
        /// </summary>
        public double[] InputFurnaceMaximumFlow
        {
            get { return _inputFurnaceMaximumFlow; }
        }
        /// <summary>
        /// Input maximum flow per stream
        /// </summary>
        public double[] InputStreamMaximumFlow
        {
            get { return _inputStreamMaximumFlow; }
        }

        /// <summary>
        /// Manifold input
        /// </summary>
        public double[,] InputManifold
        {
            // Indexed [furnace, stream]; constructors fill it from the manifold argument and
            // ReloadOutputManifold overwrites it with output flows.
            get { return _inputManifold; }
        }
        /// <summary>
        /// Manifold input fractions
        /// </summary>
        public double[,] InputManifoldFractions
        {
            get { return _inputManifoldFractions; }
        }
        /// <summary>
        /// Manifold input locks
        /// </summary>
        public bool[,] InputManifoldLocks
        {
            // Honoured only by CalculateLP with FeedMaxFlow or FeedHonourSplit.
            get { return _inputManifoldLocks; }
        }
        /// <summary>
        /// Load balancing group per furnace
        /// </summary>
        public int[] InputFurnaceLoadBalanceGroup
        {
            get { return _inputFurnaceGroup; }
        }
        /// <summary>
        /// Number of furnaces in each load balancing group
        /// </summary>
        public int[] NumberInFurnaceGroup
        {
            // Recomputed by AssignGroups at the start of every calculation, so values written here
            // are overwritten.
            get { return _numberInFurnaceGroup; }
        }
        /// <summary>
        /// Manifold output flows
        /// </summary>
        public double[,] OutputManifoldFlows
        {
            get { return _outputManifoldFlows; }
        }
        /// <summary>
        /// Manifold output fractions
        /// </summary>
        public double[,] OutputManifoldFractions
        {
            get { return _outputManifoldFractions; }
        }

        /// <summary>
        /// Normalise the input data, ready to use
        /// </summary>
        protected void Normalise(NormalisationType normType)
        {
            double sum;

            // SplitFurnace gives each furnace's share of its feed from every stream; SplitFeed
            // gives each stream's share going to every furnace.
            switch (normType)
            {
                case NormalisationType.SplitFeed:
                    for (int j = 0; j < _numberStreams; j++)
                    {
                        sum = 0;
                        for (int i = 0; i < _numberFurnaces; i++)
                        {
                            sum += _inputManifold[i, j];
                        }
                        // An all-zero row or column leaves sum at 0, so its fractions become 0
                        // rather than NaN. Example for a column of 2 and 6: sum 8, reciprocal
                        // 0.125, fractions 0.25 and 0.75.
                        if (sum != 0.0) sum = 1 / sum;
                        for (int i = 0; i < _numberFurnaces; i++)
                        {
                            _inputManifoldFractions[i, j] = _inputManifold[i, j] * sum;
                        }
                    }
                    break;
                case NormalisationType.SplitFurnace:
                    for (int i = 0; i < _numberFurnaces; i++)
                    {
                        sum = 0;
                        for (int j = 0; j < _numberStreams; j++)
                        {
                            sum += _inputManifold[i, j];
                        }
                        if (sum != 0.0) sum = 1 / sum;
                        for (int j = 0; j < _numberStreams; j++)
                        {
                            _inputManifoldFractions[i, j] = _inputManifold[i, j] * sum;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Count the items in each group ready for use
        /// </summary>
        protected void AssignGroups()
        {
            // Counts accumulate below, so they must be cleared first or repeated calls would
            // double them.
            for (int i = 0; i < _numberFurnaces; i++)
            {
                _numberInFurnaceGroup[i] = 0;
            }
            for (int i = 0; i < _numberFurnaces; i++)
            {
                // Furnaces with group 0 or below are left out; a furnace in group 3 increments
                // index 2.
                if (_inputFurnaceGroup[i] > 0)
                {
                    _numberInFurnaceGroup[_inputFurnaceGroup[i] - 1]++;
                }
            }
        }

        /// <summary>
        /// Output the optimized data
        /// </summary>
        protected void Output()
        {
            // Every total below is built by accumulation, so all of them are cleared first.
            for (int i = 0; i < _numberFurnaces; i++)
            {
                _outputFurnaceFlow[i] = 0;
            }
            for (int j = 0; j < _numberStreams; j++)
            {
                _outputStreamFlow[j] = 0;
            }
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    _outputFurnaceGroupFlow[i, j] = 0;
                }
            }

            for (int i = 0; i < _numberFurnaces; i++)
            {
                // Minus one converts the one-based group number to an array index; -1 or lower
                // marks an ungrouped furnace.
                int group = _inputFurnaceGroup[i] - 1;
                for (int j = 0; j < _numberStreams; j++)
                {
                    double v = _outputManifoldFlows[i, j];
                    _outputFurnaceFlow[i] += v;
                    _outputStreamFlow[j] += v;
                    if (group >= 0)
                    {
                        _outputFurnaceGroupFlow[group, j] += v;
                    }
                }
            }

            // Update fraction - don't care about actual flows here
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    // A furnace with zero total flow gets zero fractions instead of a division by
                    // zero. Example: cells 30 and 90 give a total of 120 and fractions 0.25 and
                    // 0.75.
                    if (_outputFurnaceFlow[i] == 0)
                    {
                        _outputManifoldFractions[i, j] = 0;
                    }
                    else
                    {
                        _outputManifoldFractions[i, j] = _outputManifoldFlows[i, j] / _outputFurnaceFlow[i];
                    }
                }
            }
            // Need to average the flow through the groups
            for (int i = 0; i < _numberFurnaces; i++)
            {
                // Here i is a group index, not a furnace. Example: two furnaces in a group taking
                // 30 and 50 from a stream give an average of 40.
                if (_numberInFurnaceGroup[i] > 0)
                {
                    for (int j = 0; j < _numberStreams; j++)
                    {
                        _outputFurnaceGroupFlow[i, j] = _outputFurnaceGroupFlow[i, j] / _numberInFurnaceGroup[i];
                    }
                }
            }
        }

        /// <summary>
        /// Normalise and calculate the output
        /// </summary>
        public void CalculatePassThrough()
        {
            // Row fractions times each furnace's scheduled flow; for a row of 1 and 3 with a
            // scheduled flow of 100 the cells become 25 and 75. Minimums, maximums and stream
            // schedules play no part here.
            Normalise(NormalisationType.SplitFurnace);
            AssignGroups();
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    _outputManifoldFlows[i, j] = _inputManifoldFractions[i, j] * _inputFurnaceFlow[i];
                }
            }
            Output();
        }

        /// <summary>
        /// Called after every optimization step to report progress
        /// </summary>
        private void OptimumProgress(double value, int iteration, double[] inputs)
        {
            // Progress is written only when a log was supplied.
            if (_log != null)
            {
                _log.Log(MessageType.Onscreen, string.Format(CultureInfo.CurrentCulture, "Iteration {0} objective {1}", iteration, value));
            }
        }
        /// <summary>
        /// Reload from optimizer variables
        /// </summary>
        private void LoadUpOptimum(double[] values)
        {
            // Only the cells listed in the two lists are written; element i of values goes to the
            // cell at position i of both lists.
            for (int i = 0; i < _optimumFurnace.Count; i++)
            {
                _outputManifoldFlows[_optimumFurnace[i], _optimumStream[i]] = values[i];
            }
        }

        /// <summary>
        /// Weighting for overall furnace flow Max/min
        /// </summary>
        public double PenaltyFurnaceMinMax
        {
            get { return _penaltyFurnaceMinMax; }
        }
        /// <summary>
        /// Should be stronger than burnout limitations - getting it right is what this is all about.
        /// </summary>
        public double PenaltyFurnaceScheduled
        {
            get { return _penaltyFurnaceScheduled; }
        }
        /// <summary>
        /// Weighting for stream flow Max/min
        /// </summary>
        public double PenaltyStreamMinMax
        {
            get { return _penaltyStreamMinMax; }
        }
        /// <summary>
        /// Should be more than the overall furnace flow
        /// </summary>
        public double PenaltyStreamScheduled
        {
            get { return _penaltyStreamScheduled; }
        }
        /// <summary>
        /// Weighting given to reward for moving flow around - has an influence on the maximum and stream values
        /// being within flow/burnout constraints. Cannot be too high.
        /// </summary>
        public double PenaltySplitPreferFlow
        {
            get { return _penaltySplitPreferFlow; }
        }
        /// <summary>
        /// Weighting for penalty for moving away from the required split
        /// </summary>
        public double PenaltySplitPreferSplit
        {
            get { return _penaltySplitPreferSplit; }
        }
        /// <summary>
        /// Weighting for balancing the loads of a group of furnaces.
        /// Needs to be less than the burnout penalty to allow the balance to go before the burnout limit
        /// is exceeded.
        /// </summary>
        public double PenaltyBalance
        {
            get { return _penaltyBalance; }
        }
        /// <summary>
        /// Weighting on negative flows
        /// </summary>
        public double PenaltySplitNegative
        {
            get { return _penaltySplitNegative; }
        }

        /// <summary>
        /// Weighting for a missing connection
        /// </summary>
        public double PenaltyNoConnection
        {
            get { return _penaltyNoConnection; }
        }

        /// <summary>
        /// Weighting on reward for feed flow
        /// Should be negative to act as a reward.
        /// </summary>
        public double ValueFlow
        {
            get { return _valueFlow; }
        }

        private static double Delta(double x, double y)
        {
            // Relative difference in the range 0 to 1 for values of the same sign, for example 120
            // against 100 gives 20/220, about 0.091; two zeros give 0 instead of dividing by zero.
            double total = Math.Abs(x) + Math.Abs(y);
            if (total == 0) return 0;
            return Math.Abs(x - y) / total;
        }
        private static double Square(double x)
        {
            return x * x;
        }
        private double Objective(double[] flows)
        {
            double penaltyFlow = 0;
            double valueFlow = 0;
            double f;

            // Every evaluation writes the candidate into the output matrix and recomputes all
            // totals, so the output arrays reflect the last vector tried until the caller reloads
            // the chosen one.
            LoadUpOptimum(flows);
            Output();

            for (int i = 0; i < _numberFurnaces; i++)
            {
                f = _outputFurnaceFlow[i];

                // A furnace outside its limits is charged in proportion to its relative excess or
                // shortfall.
                if (f > _inputFurnaceMaximumFlow[i])
                {
                    penaltyFlow += _penaltyFurnaceMinMax * Delta(f, _inputFurnaceMaximumFlow[i]);
                }
                if (f < _inputFurnaceMinimumFlow[i])
                {
                    penaltyFlow += _penaltyFurnaceMinMax * Delta(_inputFurnaceMinimumFlow[i], f);
                }

                // The schedule is only enforced when it is positive; a zero or NaN schedule adds
                // nothing.
                if (!double.IsNaN(_inputFurnaceFlow[i]) && _inputFurnaceFlow[i] > 0)
                {
                    penaltyFlow += _penaltyFurnaceScheduled * Delta(_inputFurnaceFlow[i], f);
                }

                valueFlow += f;

                // For grouped furnaces, each cell's gap from its group average is scaled by the
                // furnace total and squared. Example: cell 30, average 40, total 100 gives
                // (10/100)^2 = 0.01, times 10 × 10 = 1 with the default weights.
                if (_inputFurnaceGroup[i] > 0)
                {
                    for (int j = 0; j < _numberStreams; j++)
                    {
                        penaltyFlow += _penaltyBalance * 10 * Square(Math.Abs(_outputManifoldFlows[i,j]
                            - _outputFurnaceGroupFlow[_inputFurnaceGroup[i] - 1, j])
                            / (f == 0 ? 1 : f)); // 10 to compensate for ratio range but flow is what needs equality
                    }
                }
            }

            for (int j = 0; j < _numberStreams; j++)
            {
                f = _outputStreamFlow[j];

                if (f > _inputStreamMaximumFlow[j])
                {
                    penaltyFlow += _penaltyStreamMinMax * Delta(f, _inputStreamMaximumFlow[j]);
                }
                if (f < _inputStreamMinimumFlow[j])
                {
                    penaltyFlow += _penaltyStreamMinMax * Delta(_inputStreamMinimumFlow[j], f);
                }

                // Stream terms mirror the furnace terms but use the stream weights; there is no
                // balance term for streams.
                if (!double.IsNaN(_inputStreamFlow[j]) && _inputStreamFlow[j] > 0)
                {
                    penaltyFlow += _penaltyStreamScheduled * Delta(_inputStreamFlow[j], f);
                }
            }

            // Adds the flow reward; lower results are better, so larger total flow is favoured.
            penaltyFlow += _valueFlow * valueFlow;

            return penaltyFlow;
        }

        /// <summary>
        /// Reload the optimised output back into the input to allow multiple passes through load optimizer
        /// </summary>
        public void ReloadOutputManifold()
        {
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    // Every calculation method runs Normalise first, which rebuilds the fractions
                    // from this matrix, so the copied flows are what carry into the next pass.
                    _inputManifold[i, j] = _outputManifoldFlows[i, j];
                    _inputManifoldFractions[i, j] = _outputManifoldFractions[i, j];
                }
            }
        }

        /// <summary>
        /// Calculate the optimum - non linear implementation
        /// </summary>
        public void CalculateOptimum()
        {
            // The lists must exist before InitVector fills them, and Objective reads them during
            // the search.
            _optimumFurnace = new List<int>();
            _optimumStream = new List<int>();

            try
            {
                double[] d = InitVector();
                RootN optimizer = new RootN();
                
                // Both the outer search and its Brent line search stop after 100 iterations or at
                // a tolerance of 1e-6.
                optimizer.IterationLimit = 100;
                optimizer.Tolerance = 0.000001;
                optimizer.Brent.IterationLimit = 100;
                optimizer.Brent.Tolerance = 0.000001;
                optimizer.Progress = OptimumProgress;
                optimizer.Powell(Objective, d);

                // Reloads d and recomputes totals so the outputs reflect d rather than whatever
                // vector Objective last evaluated.
                LoadUpOptimum(d);
                Output();
            }
            finally
            {
                // Cleared even when the search throws, so the mapping exists only for the length
                // of the search.
                _optimumFurnace = null;
                _optimumStream = null;
            }
        }

        /// <summary>
        /// Calculate the optimum - non linear implementation
        /// </summary>
        public void CalculateAnneal()
        {
            // Unseeded, so repeated runs on the same data can give different results.
            Random r = new Random();

            _optimumFurnace = new List<int>();
            _optimumStream = new List<int>();

            try
            {
                double[] d = InitVector();
                double[] d2 = (double[])d.Clone();
                // The starting vector's score is the baseline a trial must beat to be kept.
                double best = Objective(d);
                double range = 0.1;
                double test;

                // Wide swell with lower levels
                while (range > 0.001)
                {
                    for (int i = 0; i < d.Length; i++)
                    {
                        // Each element is scaled by a random factor in [1 - range/2, 1 + range/2),
                        // so range 0.1 means up to ±5%; an element that starts at zero stays at
                        // zero.
                        d2[i] = (1 + (r.NextDouble() - 0.5) * range) * d[i];
                    }
                    test = Objective(d2);
                    // Only improvements are kept; a worse trial is dropped and the next trial is
                    // built again from d.
                    if (test < best)
                    {
                        best = test;
                        d2.CopyTo(d, 0);
                    }
                    // Shrinking from 0.1 to 0.001 at 0.99995 per step takes about 92,100
                    // iterations, each one a full Objective call.
                    range *= 0.99995;
                }

                LoadUpOptimum(d);
                Output();
            }
            finally
            {
                _optimumFurnace = null;
                _optimumStream = null;
            }
        }

        /// <summary>
        /// The equation pairs later terms with -v under a LessThan type and a zero right-hand side,
        /// so v is held at or above the sum of those terms; v enters the objective with -1, the
        /// opposite sign to the bonus variable in CalculateLP.
        /// </summary>
        private static SimpleLP.Equation BuildPenalty(SimpleLP set, SimpleLP.Equation objective, string name)
        {
            SimpleLP.Equation e = set.CreateEquation(name, SimpleLP.EquationType.LessThan, 0);
            SimpleLP.Variable v = set.CreateVariable(name);
            e.Add(-1, v);
            objective.Add(-1, v);
            return e;
        }
        private void SolveSimple(SimpleLP set, SimpleLP.Variable[,] matrix)
        {
            // Four statuses throw; any other status falls through and the variable values are
            // read.
            set.Solve();
            switch (set.Status)
            {
                case SimpleLP.SolveStatus.Error:
                    throw new ArithmeticException(Properties.Resources.ErrorSolvingManifoldLP);
                case SimpleLP.SolveStatus.Infeasible:
                    throw new ArithmeticException(Properties.Resources.ManifoldLPDoesNotHaveASolution);
                case SimpleLP.SolveStatus.Unbounded:
                    throw new ArithmeticException(Properties.Resources.ManifoldLPSolutionIsNotBounded);
                case SimpleLP.SolveStatus.NotSolved:
                    throw new ArithmeticException(Properties.Resources.ManifoldLPHasNotBeenSolved);
            }
            // Have to check back in the matrix for actual values
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    if (matrix[i, j] != null)
                    {
                        // Negative solver values are clipped to zero, and cells that never got a
                        // variable get zero flow.
                        _outputManifoldFlows[i, j] = Math.Max(0D, matrix[i, j].Value);
                    }
                    else
                    {
                        _outputManifoldFlows[i, j] = 0;
                    }
                }
            }
            Output();
        }
        /// <summary>
        /// Optimize modifiers using LP
        /// </summary>
        public void CalculateLP(LPType lpType)
        {
            // Feed modes use column fractions because their split equations relate each cell to
            // its stream's total.
            Normalise(lpType == LPType.Furnace ? NormalisationType.SplitFurnace : NormalisationType.SplitFeed);
            AssignGroups();
            // FeedMaxFlow uses the settable split weight (default 1); the other modes use the
            // constant 100, so FeedHonourSplit holds splits far harder. Furnace mode builds no
            // split equations, so the value is not used there.
            double preferSplit = lpType == LPType.FeedMaxFlow ? _penaltySplitPreferFlow : _penaltySplitPreferSplit;

            SimpleLP set = new SimpleLP();
            SimpleLP.Equation obj = set.CreateObjective("Objective");
            SimpleLP.Variable[,] matrix = new SimpleLP.Variable[_numberFurnaces, _numberStreams];
            SimpleLP.Variable[] streamflowtotals = new SimpleLP.Variable[_numberStreams];
            SimpleLP.Equation e;
            SimpleLP.Variable v;

            SimpleLP.Equation p1 = BuildPenalty(set, obj, "PenaltyFurnaceMax");
            SimpleLP.Equation p2 = BuildPenalty(set, obj, "PenaltyFurnaceMin");
            SimpleLP.Equation p3 = BuildPenalty(set, obj, "PenaltyFurnaceFlow");
            SimpleLP.Equation p4 = BuildPenalty(set, obj, "PenaltyStreamMax");
            SimpleLP.Equation p5 = BuildPenalty(set, obj, "PenaltyStreamMin");
            SimpleLP.Equation p6 = BuildPenalty(set, obj, "PenaltyStreamFlow");
            SimpleLP.Equation p7 = BuildPenalty(set, obj, "PenaltyBalance");
            SimpleLP.Equation p8 = BuildPenalty(set, obj, "PenaltySplit");
            
            // Add a flow reward - equivalent to reducing the penalty
            SimpleLP.Equation p0 = set.CreateEquation("BonusFlow", SimpleLP.EquationType.LessThan, 0);
            v = set.CreateVariable(p0.Name);
            p0.Add(1, v);
            obj.Add(1, v);

            // Fundamental matrix
            for (int i = 0; i < _numberFurnaces; i++)
            {
                for (int j = 0; j < _numberStreams; j++)
                {
                    // Only cells with a positive fraction get a variable; null cells are given
                    // zero flow by SolveSimple.
                    if (_inputManifoldFractions[i, j] > 0)
                    {
                        matrix[i, j] = set.CreateVariable(string.Format(CultureInfo.InvariantCulture
                            , "F{0}S{1}", i, j));
                    }
                }
            }
            // Totals
            // Furnaces
            for (int i = 0; i < _numberFurnaces; i++)
            {
                // The furnace's cell variables go into a LessThan equation with -1 on the total
                // variable, which links the total to the row sum.
                e = set.CreateEquation(string.Format(CultureInfo.InvariantCulture, "F{0}TF", i),
                    SimpleLP.EquationType.LessThan, 0);
                v = set.CreateVariable(e.Name);
                e.Add(-1, v);
                for (int j = 0; j < _numberStreams; j++)
                {
                    if (matrix[i, j] != null)
                        e.Add(1, matrix[i, j]);
                }
                // Limits are added only when not NaN; each call passes the limit, its weight and
                // the penalty equation that collects its term.
                if (!double.IsNaN(_inputFurnaceMaximumFlow[i]))
                {
                    v.AddMaximum(_inputFurnaceMaximumFlow[i], _penaltyFurnaceMinMax, p1);
                }
                if (!double.IsNaN(_inputFurnaceMinimumFlow[i]))
                {
                    v.AddMinimum(_inputFurnaceMinimumFlow[i], _penaltyFurnaceMinMax, p2);
                }
                // The schedule is added as both a maximum and a minimum on the same penalty
                // equation, pulling the total toward it from either side; unlike Objective, a
                // schedule of zero is included here.
                if (!double.IsNaN(_inputFurnaceFlow[i]) && _inputFurnaceFlow[i] >= 0)
                {
                    v.AddMaximum(_inputFurnaceFlow[i], _penaltyFurnaceScheduled, p3);
                    v.AddMinimum(_inputFurnaceFlow[i], _penaltyFurnaceScheduled, p3);
                }

                // This is a flow maximizer equation, so takes away from total
                p0.Add(_valueFlow, v);
            }

            // Streams
            for (int i = 0; i < _numberStreams; i++)
            {
                e = set.CreateEquation(string.Format(CultureInfo.InvariantCulture, "S{0}TF", i),
                    SimpleLP.EquationType.LessThan, 0);
                v = set.CreateVariable(e.Name);
                e.Add(-1, v);
                for (int j = 0; j < _numberFurnaces; j++)
                {
                    if (matrix[j, i] != null)
                        e.Add(1, matrix[j, i]);
                }
                if (!double.IsNaN(_inputStreamMaximumFlow[i]))
                {
                    v.AddMaximum(_inputStreamMaximumFlow[i], _penaltyStreamMinMax, p4);
                }
                if (!double.IsNaN(_inputStreamMinimumFlow[i]))
                {
                    v.AddMinimum(_inputStreamMinimumFlow[i], _penaltyStreamMinMax, p5);
                }
                if (!double.IsNaN(_inputStreamFlow[i]) && _inputStreamFlow[i] >= 0)
                {
                    v.AddMaximum(_inputStreamFlow[i], _penaltyStreamScheduled, p6);
                    v.AddMinimum(_inputStreamFlow[i], _penaltyStreamScheduled, p6);
                }
                // Save this for split calcs
                streamflowtotals[i] = v;
            }

            // Balancing
            for (int i = 1; i <= _numberFurnaces; i++)
            {
                // Only do groups of at least two - no point for a minimum
                if (_numberInFurnaceGroup[i - 1] > 1)
                {
                    for (int j = 0; j < _numberStreams; j++)
                    {
                        // Created lazily, one per group and stream, only when a member furnace has
                        // a variable for that stream.
                        SimpleLP.Variable t = null;
                        for (int k = 0; k < _numberFurnaces; k++)
                        {
                            if (_inputFurnaceGroup[k] == i
                                && matrix[k, j] != null)
                            {
                                if (t == null)
                                    t = set.CreateVariable(string.Format(CultureInfo.InvariantCulture,
                                        "G{0}S{1}", i, j));
                                // Diy 'fake' == constraint by adding constraints against the average for each furnace
                                matrix[k, j].AddEqual(t, _penaltyBalance, p7);
                            }
                        }
                    }
                }
            }

            // Split equations exist only in the feed modes; Furnace mode balances totals and
            // groups alone.
            if (lpType == LPType.FeedMaxFlow
                || lpType == LPType.FeedHonourSplit)
            {
                // Splits
                for (int i = 0; i < _numberFurnaces; i++)
                {
                    for (int j = 0; j < _numberStreams; j++)
                    {
                        if (matrix[i, j] != null)
                        {
                            // Locks mean a hard stop on the split
                            if (_inputManifoldLocks[i, j])
                            {
                                // A locked cell gets no slack: the cell must be at least its
                                // fraction of the stream total.
                                e = set.CreateEquation(matrix[i, j] + "S", SimpleLP.EquationType.LessThan, 0);
                                e.Add(-1, matrix[i, j]);
                                e.Add(_inputManifoldFractions[i, j], streamflowtotals[j]);
                            }
                            else
                            {
                                // The gap between a cell and its share of the stream total is
                                // absorbed by slack variables whose size is charged to
                                // PenaltySplit. Example: fraction 0.25 of a 200 stream is 50; a
                                // cell at 40 needs _Max slack of 10, adding 10 × preferSplit.
                                e = set.CreateEquation(matrix[i, j] + "S", SimpleLP.EquationType.LessThan, 0);
                                e.Add(-1, matrix[i, j]);
                                e.Add(_inputManifoldFractions[i, j], streamflowtotals[j]);
                                // Make this a guideline to reward - similar to feed flows
                                v = set.CreateVariable(matrix[i, j] + "_Max");
                                e.Add(-1, v);
                                p8.Add(preferSplit, v);
                                v = set.CreateVariable(matrix[i, j] + "_Min");
                                e.Add(1, v);
                                p8.Add(preferSplit, v);
                            }
                        }
                    }
                }
            }

            // Solves, throws on a failed status, and writes the clipped results through Output.
            SolveSimple(set, matrix);
        }
        private void ReportOnLp(SimpleLP set)
        {
            // Lists every variable and then every equation of the LP as text in a report and shows
            // it.
            Report r = new Report();
            r.DocumentBegin("Simple LP");
            r.SectionBegin("Variables");
            foreach (SimpleLP.Variable v in set.Variables)
            {
                r.Text(v.ToString());
                r.Break();
            }
            r.SectionEnd();
            r.SectionBegin("Equations");
            foreach (SimpleLP.Equation v in set.Equations)
            {
                r.Text(v.ToString());
                r.Break();
            }
            r.SectionEnd();
            r.DocumentEnd();
            r.Show();
        }

        /// <summary>
        /// Initialise the vector
        /// </summary>
        private double[] InitVector()
        {
            List<double> d = new List<double>();

            // The start vector always uses furnace-row fractions, whichever normalisation the
            // caller last used.
            Normalise(NormalisationType.SplitFurnace);
            AssignGroups();

            // Share each stream's flow equally among its connected furnaces to start with
            for (int j = 0; j < _numberStreams; j++)
            {
                // Count non-zero
                int num = 0;
                for (int i = 0; i < _numberFurnaces; i++)
                {
                    // Counts the furnaces connected to stream j through a positive fraction.
                    if (_inputManifoldFractions[i, j] > 0)
                        num++;
                }

                for (int i = 0; i < _numberFurnaces; i++)
                {
                    if (_inputManifoldFractions[i, j] > 0)
                    {
                        // Lists and vector grow in the same order, stream by stream, so position k
                        // of the vector always matches entry k of both lists.
                        _optimumFurnace.Add(i);
                        _optimumStream.Add(j);
                        // Each connected furnace starts with an equal share of the stream's
                        // scheduled flow, for example 300 over three furnaces gives 100 each; num
                        // is at least 1 whenever this runs.
                        d.Add(_inputStreamFlow[j] / num);
                    }
                }
            }

            return d.ToArray();
        }
    }
}

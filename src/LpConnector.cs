/*
 * Builds a nonlinear model of one furnace bank from a FurnaceBankInput, solves it, and copies the
 * optimized furnace and stream settings back into input objects. The constructor fetches the
 * solver, the equation set and, when enabled, the initial values from InitialValueCache under a
 * key made from the bank id. Build resets the equation set, and BuildEquations then creates
 * furnace, correlation, stream, manifold-split, load-balance and penalty equations. Solve runs the
 * solver, logs the objective breakdown, copies solved splits into the private manifold copy and
 * stores solved values as future initial values. Extract reads named variables into the caller's
 * objects. Dispose releases the cache entry unless equation caching is on.
 */
#nullable disable
#pragma warning disable CS1591, CS1573


using System;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Database;


namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// Keeps one bank's model between calls. Build must come first, because Solve and Extract look
    /// up variables by names that BuildEquations creates.
    /// </summary>
    internal class LpConnector : IDisposable
    {
        /// <summary>
        /// Makes Dispose(bool) act only once, whether it is reached from Dispose() or from the
        /// finalizer.
        /// </summary>
        bool _disposed;
        bool _debugEnabled;
        FurnaceBankInput _inputData;
        /// <summary>
        /// Fractions of each stream sent to each furnace, indexed [furnace, stream]. Only entries
        /// above zero get a split variable in BuildEquations. Solve overwrites those entries with
        /// the solved splits, so the next Build starts from them.
        /// </summary>
        double[,] _manifold;
        /// <summary>
        /// Sum of absolute differences between the solved splits and the reference manifold passed
        /// to Solve. It is reset on every successful Solve and grows only when the split penalty
        /// setting is on.
        /// </summary>
        double _manifoldChange;
        string _id;
        /// <summary>
        /// Set by Build and read in BuildEquations to decide whether total ethylene and propylene
        /// flows get production caps and whether the production penalty enters the objective.
        /// </summary>
        bool _limitEthylenePropyleneProduction;

        IMessage _log;

        LpSolver _solver;
        NlpEquationSet _nlp;
        /// <summary>
        /// Stays null unless initial-value caching was on at construction; in that case Solve
        /// writes back nothing and the solver builds with null.
        /// </summary>
        InitialValueDictionary _initialValues;

        /// <summary>
        /// Before any Solve this returns the constructor's copy; after a successful Solve, entries
        /// that were above zero hold the solved split.
        /// </summary>
        public double Manifold(int furnaceIndex,int streamIndex)
        {
            return _manifold[furnaceIndex,streamIndex];
        }
        public double ManifoldChange
        {
            get
            {
                // Halving turns the summed movement into the fraction actually moved when each
                // furnace's splits and reference both sum to one. For example, going from 0.6/0.4
                // to a 0.5/0.5 reference adds 0.1 + 0.1 = 0.2, so this reports 0.1.
                return _manifoldChange / 2.0;
            }
        }

        /// <summary>
        /// The manifold is cloned so that Solve's updates never write into the caller's array.
        /// </summary>
        public LpConnector(IMessage log, bool debugEnabled, FurnaceBankInput inputData, double[,] manifold)
        {
            _log = log;
            _debugEnabled = debugEnabled;

            // Static call made on every construction, pointing the Xlp connector's debug output at
            // a temporary file.
            BelneLia.Ethylene.Maths.Xlp.XlpConnector.SetDebugFile(DBSupport.TemporaryFile("ATXnlpAdaptor.log"));
            _inputData = inputData;
            _manifold = (double[,])manifold.Clone();

            // Key for every InitialValueCache lookup and for Release in Dispose, so connectors for
            // banks with the same Id use the same key.
            _id = "FurnaceBank_" + _inputData.Id;
            //C: ConstructorStart: Getting initial values, solver and equation sets from InitialValueCache class
            if (LPSettings.IsInitialCached)
            {
                _initialValues = InitialValueCache.GetInitialValues(_id);
            }

            // The solver is fetched whatever the caching setting, and its Log is repointed so
            // solver messages go to this connector's log.
            _solver = InitialValueCache.GetSolver(_id);
            _solver.Log = _log;

            _nlp = InitialValueCache.GetEquationSet(_id); 
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing and only sets the flag.
        /// </summary>
        ~LpConnector()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // With equation caching on, the cache entry is kept after disposal so that a
                    // later connector with the same id can reuse it. Release happens only on
                    // explicit disposal.
                    if (!LPSettings.IsEquationsCached)
                    {
                        InitialValueCache.Release(_id); 
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Order matters. Terms are cleared and the build is bracketed by BeginBuild/EndBuild,
        /// scaling is applied after all equations exist, and only then is the finished set handed
        /// to the solver with any cached initial values.
        /// </summary>
        public void Build(bool limitEthylenePropyleneProduction, FurnaceBankInput lastInputs, FurnaceBankOutput lastOutputs)
        {
            _limitEthylenePropyleneProduction = limitEthylenePropyleneProduction;

            // Existing variables survive in the set (BuildEquations checks for some of them by
            // name), so only their terms are cleared here.
            _nlp.ResetTerms();
            _nlp.BeginBuild();
            BuildEquations(lastInputs, lastOutputs);
            _nlp.EndBuild();
            // Scaling to the nearest decade or none, chosen by LPSettings.UseScaling.
            _nlp.SetScale(LPSettings.UseScaling ? ScalingMode.NearestDecade : ScalingMode.None, false);
            _solver.Build(_nlp, _initialValues);
        }

        /// <summary>
        /// True when the gap exceeds the tolerance times the mean of the two values. With tolerance
        /// 0.01, 0.500 vs 0.506 gives a gap of 0.006 against 0.00503, which is significant. 0.500
        /// vs 0.504 gives 0.004 against 0.00502, which is not. Two zeros are never different.
        /// </summary>
        static bool IsSignificantlyDifferent(double value1, double value2, double fractionalTolerance)
        {
            return Math.Abs(value1 - value2) > 0.5 * (value1 + value2) * fractionalTolerance;
        }

        /// <summary>
        /// Returns the solver's success flag. Logging, manifold updates and initial-value caching
        /// happen only on success. referenceManifold must cover every [furnace, stream] index where
        /// _manifold is above zero.
        /// </summary>
        public bool Solve(double[,] referenceManifold)
        {
            var ok = _solver.Solve(_debugEnabled);
            if (_debugEnabled)
            {
                // The equation dump runs in debug mode even when the solve failed.
                EquationDump();
            }
            if (ok)
            {
                double value;

                // value holds the objective here and is reused below as scratch for penalties and
                // splits.
                value = _nlp.Variables.Get("Objective").VariableValue(_solver);
                _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Objective value : {0}", value));
                _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Contribution : Economics : {0}", _nlp.Variables.Get("economics").VariableValue(_solver)));
                _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Operating limits : {0}", _nlp.Variables.Get("penaltyOperationLimits").VariableValue(_solver)));
                _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Regression limits : {0}", _nlp.Variables.Get("penaltyRegressionLimits").VariableValue(_solver)));
                _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Split requests : {0}", _nlp.Variables.Get("penaltySplitRequest").VariableValue(_solver)));
                _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Recycle match : {0}", _nlp.Variables.Get("penaltyRecycleMatch").VariableValue(_solver)));
                // The cost, defibrillation and load-balance variables exist only when
                // BuildEquations created them, so each is checked before Get.
                if (_nlp.Variables.ContainsKey("costFeed")) {
                    _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Feed cost : {0}", _nlp.Variables.Get("costFeed").VariableValue(_solver)));
                }
                if (_nlp.Variables.ContainsKey("costDuty"))
                {
                    _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Duty cost : {0}", _nlp.Variables.Get("costDuty").VariableValue(_solver)));
                }
                if (_nlp.Variables.ContainsKey("penaltyDefibrillate"))
                {
                    _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Defibrilation : {0}", _nlp.Variables.Get("penaltyDefibrillate").VariableValue(_solver)));
                }
                if (_nlp.Variables.ContainsKey("penaltyLoadBalance"))
                {
                    _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, "Penalty : Load balance : {0}", _nlp.Variables.Get("penaltyLoadBalance").VariableValue(_solver)));
                }

                // A negative objective means penalties and costs outweighed the economics term.
                // Every variable with a soft limit whose penalty exceeds 0.01 is then listed.
                if (value < 0.0)
                {
                    _log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Properties.Resources.FailedOnPenalties, value));
                    foreach (NlpVariable variable in _nlp.Variables.Values)
                    {
                        if (variable.SoftMaximum != null || variable.SoftMinimum != null)
                        {
                            value = variable.VariablePenaltyValue(_solver);
                            if (value > 0.01)
                            {
                                _log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Properties.Resources.PenaltyVariable, Names.Pretty(_inputData, variable.Name), value));
                            }
                        }
                    }
                }

                // Reset before the loop; with the split penalty off it stays zero, and _manifold
                // is left unchanged.
                _manifoldChange = 0.0;
                if (LPSettings.UseSplitPenalty)
                {
                    for (int f = 0; f < _inputData.Furnaces.Count; f++)
                    {
                        if (_inputData.Furnaces[f].IsRunning)
                        {
                            for (int s = 0; s < _inputData.Streams.Count; s++)
                            {
                                // Split variables exist only for positive entries, so zero entries
                                // are skipped and stay zero.
                                if (_manifold[f, s] > 0.0)
                                {
                                    value = _nlp.Variables.Value(Names.ManifoldSplit(f, s), _solver);
                                    double old_value = _manifold[f,s];
                                    
                                    if (IsSignificantlyDifferent(value, old_value, 0.01))
                                    {
                                        // Old and new splits are logged as percentages, e.g. 0.25
                                        // and 0.31 become 25 and 31.
                                        _log.Log(MessageType.Optimization, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ManifoldSplitMismatch, _inputData.FurnaceBankName, _inputData.Furnaces[f].FurnaceName, _inputData.Streams[s].StreamName, 100.0 * old_value, 100 * value));
                                    }
                                    // Change is measured against the caller's reference rather
                                    // than the previous _manifold, so it does not compound across
                                    // repeated solves.
                                    _manifoldChange += Math.Abs(value - referenceManifold[f, s]);
                                    // The solved split replaces the entry and becomes the default
                                    // for that split variable at the next Build.
                                    _manifold[f,s] = value;
                                }
                            }
                        }
                    }
                }

                //C: CalculationStart/CalculationFinished: Cache updated initial values
                if (LPSettings.IsInitialCached && _initialValues != null)
                {
                    // Every variable's solved value is stored under its name, to seed the next
                    // solver build for this id.
                    foreach (NlpVariable variable in _nlp.Variables.Values)
                    {
                        _initialValues.Set(variable.Name, variable.VariableValue(_solver));
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Throws if the name was not created by BuildEquations (Get on a missing key).
        /// </summary>
        double GetVariableValue(string name)
        {
            return _nlp.Variables.Get(name).VariableValue(_solver);
        }

        /// <summary>
        /// Writes into the objects passed in, which may differ from the connector's own input.
        /// Furnace and stream indexes must line up with those used in Build, since variable names
        /// are made from indexes. Only running furnaces and fixed streams are updated; everything
        /// else keeps its values.
        /// </summary>
        public void Extract(FurnaceBankInput input, FurnaceBankOutput output)
        {
            output.Objective = GetVariableValue("Objective");
            for (int i = 0; i < input.Furnaces.Count; i++)
            {
                if (input.Furnaces[i].IsRunning)
                {
                    var furnace = input.Furnaces[i];
                    furnace.MassFlowRate = GetVariableValue(Names.FurnaceFlow(i));
                    furnace.Control = GetVariableValue(Names.FurnaceControl(i));
                    furnace.SteamHydrocarbonRatio = GetVariableValue(Names.FurnaceSteamHydrocarbon(i));
                }
            }
            for (int s = 0; s < input.Streams.Count; s++)
            {
                var stream = input.Streams[s];
                // Only fixed streams receive the solved flow; free streams are left as they were.
                if (stream.IsFixed) {
                    stream.MassFlowRate = GetVariableValue(Names.StreamFlow(s));
                }
            }
        }

        public void Dump(string fileName)
        {
            _solver.Dump(fileName);
        }

        /// <summary>
        /// Creates a variable whose hard bounds are the actual limits. With softLimits, going past
        /// the operation or regression limits adds to the given penalty equations, weighted by
        /// 1/range. Without them, the bounds tighten to the operation limits and regression limits
        /// are ignored. A null penalty equation widens its limits to ±1e20, the bound this file
        /// uses for unbounded, so they neither clamp nor penalize.
        /// </summary>
        NlpVariable AddLimitedValue(String name, double actualMinimum, double actualMaximum, double defaultValue, double operationMinimum, double operationMaximum, NlpEquation operationPenalty, double regressionMinimum, double regressionMaximum, NlpEquation regressionPenalty, bool softLimits)
        {
            NlpVariable result;
            double range;

            if (operationPenalty == null)
            {
                operationMaximum = 1.0E20;
                operationMinimum = -1.0E20;
            }
            if (regressionPenalty == null)
            {
                regressionMaximum = 1.0E20;
                regressionMinimum = -1.0E20;
            }
            if (softLimits)
            {
                result = _nlp.CreateVariable(name, actualMinimum, actualMaximum, defaultValue);
                if (operationPenalty != null)
                {
                    // Normal case: operation limits 10..50 give range 40, so each unit outside
                    // costs 1/40 = 0.025.
                    range = operationMaximum - operationMinimum;
                    // Fallbacks for an empty or inverted window. With a fixed target of 30 (min =
                    // max = 30) and actual bounds 0..1e20, this test fails because 1e20 is not
                    // below 1e20. The next test then sets range to 30.
                    if (range <= 0 && actualMinimum > -1.0E20 && actualMaximum < 1.0E20)
                    {
                        range = actualMaximum - actualMinimum;
                    }
                    if (range <= 0 && operationMaximum < 1.0E20)
                    {
                        range = operationMaximum;
                    }
                    if (range <= 0)
                    {
                        range = Math.Min(actualMaximum, operationMaximum);
                    }
                    // Last resort, so the weight 1/range is never a division by zero or a negative
                    // weight.
                    if (range <= 0)
                    {
                        range = 1.0;
                    }
                    // A penalty is added only where the operation limit is tighter than the hard
                    // bound; otherwise it could never be reached.
                    if (operationMaximum < actualMaximum)
                    {
                        result.AddMaximum(operationMaximum, 1.0 / range, PenaltyDeviation.Absolute, operationPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Square : PenaltyMode.Linear);
                    }
                    if (operationMinimum > actualMinimum)
                    {
                        result.AddMinimum(operationMinimum, 1.0 / range, PenaltyDeviation.Absolute, operationPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Square : PenaltyMode.Linear);
                    }
                }
                // Regression penalties also need LPSettings.UseRegressionLimitPenalty. Their range
                // is computed the same way from the regression limits.
                if (regressionPenalty != null && LPSettings.UseRegressionLimitPenalty)
                {
                    range = regressionMaximum - regressionMinimum;
                    if (range <= 0 && actualMinimum > -1.0E20 && actualMaximum < 1.0E20)
                    {
                        range = actualMaximum - actualMinimum;
                    }
                    if (range <= 0 && regressionMaximum < 1.0E20)
                    {
                        range = regressionMaximum;
                    }
                    if (range <= 0)
                    {
                        range = Math.Min(actualMaximum, regressionMaximum);
                    }
                    if (range <= 0)
                    {
                        range = 1.0;
                    }
                    if (regressionMaximum < actualMaximum)
                    {
                        // The threshold is the looser of the two maxima. With an operation maximum
                        // of 50 and a regression maximum of 40, regression penalty starts only
                        // above 50.
                        result.AddMaximum(Math.Max(operationMaximum, regressionMaximum), 1.0 / range, PenaltyDeviation.Absolute, regressionPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Square : PenaltyMode.Linear);
                    }
                    if (regressionMinimum > actualMinimum)
                    {
                        // Mirror of the maximum: the lower of the two minima is used.
                        result.AddMinimum(Math.Min(operationMinimum, regressionMinimum), 1.0 / range, PenaltyDeviation.Absolute, regressionPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Square : PenaltyMode.Linear);
                    }
                }
            }
            else
            {
                // Hard case: actual 0..1e20 with operation 10..50 gives bounds 10..50.
                result = _nlp.CreateVariable(name, Math.Max(actualMinimum, operationMinimum), Math.Min(actualMaximum, operationMaximum), defaultValue);
            }

            return result;
        }

        /// <summary>
        /// Three standard input names map first to this furnace's independent variables. Next comes
        /// a variable named exactly as given, then the furnace-specific correlation name. Null
        /// means none exist.
        /// </summary>
        NlpVariable FindLpVariableByCorrelationName(int furnaceNumber, string name)
        {
            //
            // Try independent variables by the standard names as these values may
            // have been adjusted in the GUI.
            //
            if (name == FurnaceSupport.StandardFurnaceInputs[1])
            {
                return _nlp.Variables.Get(Names.FurnaceFlowPerCoil(furnaceNumber));
            }
            if (name == FurnaceSupport.StandardFurnaceInputs[7])
            {
                return _nlp.Variables.Get(Names.FurnaceControl(furnaceNumber));
            }
            if (name == FurnaceSupport.StandardFurnaceInputs[2])
            {
                return _nlp.Variables.Get(Names.FurnaceSteamHydrocarbon(furnaceNumber));
            }

            NlpVariable result;

            if (_nlp.Variables.TryGetValue(name, out result))
            {  
                return result;
            }
            if (_nlp.Variables.TryGetValue(Names.FurnaceCorrelation(furnaceNumber, name), out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// A null modifier or "value" means linear, and "sqr" means squared. Any other modifier
        /// throws ArgumentException, naming the formula output and the term.
        /// </summary>
        static bool IsSquareModifier(CorrelationFunction modifier, CorrelationFormula formula, string variable)
        {
            if (modifier == null || modifier.Modifier == "value" ) { 
                return false; 
            } 
            if (modifier.Modifier == "sqr")
            {
                return true;
            }
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidModifier, formula.Output, variable, modifier.Modifier));
        }

        /// <summary>
        /// Returns the model variable for a correlation term, or null when the term is to be used
        /// as a constant.
        /// </summary>
        NlpVariable CorrelationTermVariable(int furnaceNumber, string targetName, string name)
        {
            if (name.EndsWith("_Output", StringComparison.InvariantCultureIgnoreCase))
            {
                // Output correlation variable
                string basename = name.Substring(0, name.Length - 7);
                NlpVariable result = FindLpVariableByCorrelationName(furnaceNumber, basename);
                if (result == null)
                {
                    CorrelationFormula formula = _inputData.Furnaces[furnaceNumber].Correlations.Correlation(basename);
                    if (formula == null)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unable to generate correlation for {0} as term {1} cannot be computed.", targetName, name));
                    }
                    // A missing output variable is created from its own correlation and then built
                    // recursively. For formula limits 800..1000 the bounds are 600..1500 with
                    // default 900. It is created before AddCorrelationFor, so later lookups of the
                    // same name find it.
                    result = _nlp.CreateVariable(Names.FurnaceCorrelation(furnaceNumber, basename), 0.75 * formula.Minimum, 1.5 * formula.Maximum, (formula.Minimum+formula.Maximum)/2);
                    AddCorrelationFor(furnaceNumber, result, formula, 0.0);
                }
                return result;
            }
            else if (FurnaceSupport.CompositionNames.Contains(name))
            {
                // Composition names return null, so the caller falls back to the term's constant
                // Value().
                return null;
            }
            return FindLpVariableByCorrelationName(furnaceNumber, name);           
        }

        /// <summary>
        /// Builds one equation so that the target equals the bias plus the sum of the formula's
        /// factors. Each factor is a coefficient times two terms, and each term is either a model
        /// variable or a constant. Constant-only factors are folded into the equation's
        /// LeftHandSide, which starts at -bias.
        /// </summary>
        void AddCorrelationFor(int furnaceNumber, NlpVariable targetVariable, CorrelationFormula formula, double bias)
        {
            if (formula == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.NoCorrelation, targetVariable.Name));
            }
            NlpEquation equation = _nlp.CreateEquation(targetVariable.Name, NlpEquationType.Equal, -bias);
            List<NlpVariable> variables = new List<NlpVariable>();
            NlpVariable alternate;
            double scale;

            List<double> spyro = _inputData.Furnaces[furnaceNumber].Spyro;
            // Loads this furnace's Spyro list into its correlations before any term's Value() is
            // read in the loop.
            _inputData.Furnaces[furnaceNumber].Correlations.SetData(spyro);

            // The target enters with -1, so solving the equality sets it equal to the collected
            // terms plus bias.
            equation.AddTerm(-1.0, targetVariable);           
            for (int i = 0; i < formula.Count; i++)
            {
                var term = formula.Factor[i];
                string name;

                // Variable terms collect into one product list, and constants multiply scale.
                // Example: coefficient 2, Term1 a squared variable x and Term2 a constant 3 give
                // AddTerm(6, [x, x]), i.e. 6x².
                variables.Clear(); scale = term.Coefficient;
                name = term.Term1.Name;
                alternate = CorrelationTermVariable(furnaceNumber, targetVariable.Name, name);
                if (alternate != null)
                {
                    variables.Add(alternate);
                    if (IsSquareModifier(term.Term1.Modifier, formula, name))
                    {
                        // Adding the same variable twice turns the product term into its square.
                        variables.Add(alternate);
                    }
                }
                else
                {                   
                    double value = term.Term1.Value();
                    scale *= value;
                }
                name = term.Term2.Name;
                alternate = CorrelationTermVariable(furnaceNumber, targetVariable.Name, name);
                if (alternate != null)
                {
                    variables.Add(alternate);
                    if (IsSquareModifier(term.Term2.Modifier, formula, name))
                    {
                        variables.Add(alternate);
                    }
                }
                else
                {                    
                    double value = term.Term2.Value();
                    scale *= value;
                }

                if (variables.Count == 0)
                {
                    // Both terms are constant, so the whole factor is a number and moves to the
                    // left-hand side with its sign flipped.
                    equation.LeftHandSide -= scale;
                }
                else
                {
                    equation.AddTerm(scale, variables);
                }
            }
        }

        /// <summary>
        /// Adds a linear penalty band of ±delta around the previous value, with weight
        /// penalty/lastValue. For last value 100, delta 0.05 and penalty 2, values below 95 or
        /// above 105 cost 0.02 per unit. Nothing is added when the previous value is zero or
        /// negative.
        /// </summary>
        void AddDefibrillateEntry(ref NlpEquation penaltyDefibrillate, double delta, double penalty, double lastValue, NlpVariable variable)
        {
            if (lastValue > 0.0)
            {
                if (penaltyDefibrillate == null) // First defibrillate term added
                {
                    // Created on the first entry only; ref lets BuildEquations see the created
                    // equation and later attach its variable to the objective.
                    penaltyDefibrillate = _nlp.CreateEquation("penaltyDefibrillate", NlpEquationType.Equal, 0);
                }
                variable.AddMaximum(lastValue * (1.0 + delta), penalty / lastValue, PenaltyDeviation.Absolute, penaltyDefibrillate, PenaltyMode.Linear);
                variable.AddMinimum(lastValue * (1.0 - delta), penalty / lastValue, PenaltyDeviation.Absolute, penaltyDefibrillate, PenaltyMode.Linear);
            }
        }

        /// <summary>
        /// Penalizes moving a furnace far from its previous run. It does nothing without previous
        /// inputs and outputs, for recycle furnaces, for furnaces not found by name in the previous
        /// inputs, or when the furnace state changed.
        /// </summary>
        void BuildDefibrillationEquations(FurnaceBankInput lastInputs, FurnaceBankOutput lastOutputs, FurnaceInput furnace, int index, ref NlpEquation penaltyDefibrillate)
        {
            if (lastInputs == null || lastOutputs == null)
            {
                return;
            }
            if (furnace.DBFurnace.IsRecycleFurnace)
            {
                return;
            }
            int i;
            int lastIndex;

            lastIndex = -1;
            // The whole list is scanned, so with duplicate names the last match wins.
            for (i = 0; i < lastInputs.Furnaces.Count; i++)
            {
                if (lastInputs.Furnaces[i].FurnaceName == furnace.FurnaceName)
                {
                    lastIndex = i;
                }
            }
            
            if (lastIndex < 0)
            {
                return;                
            }
            if (lastInputs.Furnaces[lastIndex].FurnaceState != furnace.FurnaceState)
            {
                return;
            }

            // Tokens are read in sequence: "none" alone, or flow, steamhydrocarbon or control,
            // each followed by a delta and a penalty. Example: flow,0.05,2,control,0.1,1. Matching
            // ignores case.
            string[] defibrillate = CalculationSettings.Defibrillate;

            i = 0;
            while (i < defibrillate.Length)
            {
                switch (defibrillate[i].ToLowerInvariant())
                {
                    case "none":
                        i++;
                        break;
                    case "flow":
                        // A keyword without two following values logs an error and stops; entries
                        // already added stay in the model.
                        if (i + 3 > defibrillate.Length)
                        {
                            _log.Log(MessageType.Error, string.Format(CultureInfo.CurrentUICulture, Properties.Resources.DefibrillateData, defibrillate[i]));
                            return;
                        }                        
                        // Non-numeric values make double.Parse throw. The furnace's flow variable
                        // must already exist, so this method runs after the furnace's variables
                        // are created.
                        AddDefibrillateEntry(ref penaltyDefibrillate, double.Parse(CalculationSettings.Defibrillate[i + 1], CultureInfo.InvariantCulture), double.Parse(CalculationSettings.Defibrillate[i + 2], CultureInfo.InvariantCulture), lastInputs.Furnaces[lastIndex].MassFlowRate, _nlp.Variables[Names.FurnaceFlow(index)]);
                        i += 3;
                        break;
                    case "steamhydrocarbon":
                        if (i + 3 > defibrillate.Length)
                        {
                            _log.Log(MessageType.Error, string.Format(CultureInfo.CurrentUICulture, Properties.Resources.DefibrillateData, defibrillate[i]));
                            return;
                        }
                        AddDefibrillateEntry(ref penaltyDefibrillate, double.Parse(CalculationSettings.Defibrillate[i + 1], CultureInfo.InvariantCulture), double.Parse(CalculationSettings.Defibrillate[i + 2], CultureInfo.InvariantCulture), lastInputs.Furnaces[lastIndex].SteamHydrocarbonRatio, _nlp.Variables[Names.FurnaceSteamHydrocarbon(index)]);
                        i += 3;
                        break;
                    case "control":
                        if (i + 3 > defibrillate.Length)
                        {
                            _log.Log(MessageType.Error, string.Format(CultureInfo.CurrentUICulture, Properties.Resources.DefibrillateData, defibrillate[i]));
                            return;
                        }
                        AddDefibrillateEntry(ref penaltyDefibrillate, double.Parse(CalculationSettings.Defibrillate[i + 1], CultureInfo.InvariantCulture), double.Parse(CalculationSettings.Defibrillate[i + 2], CultureInfo.InvariantCulture), lastInputs.Furnaces[lastIndex].Control, _nlp.Variables[Names.FurnaceControl(index)]);
                        i += 3;
                        break;
                    default:
                        // An unknown keyword logs an error and ends processing of the remaining
                        // tokens.
                        _log.Log(MessageType.Error, string.Format(CultureInfo.CurrentUICulture, Properties.Resources.DebrilateVariable, defibrillate[i]));
                        return;
                }
            }
        }

        /// <summary>
        /// Maps a furnace index to a variable name, so LoadBalance can balance any per-furnace
        /// quantity.
        /// </summary>
        delegate String VariableName(int furnaceIndex);
        /// <summary>
        /// Binds a stream index so Names.ManifoldSplit fits the one-argument delegate.
        /// </summary>
        class ManifoldNameWrapper
        {
            int _stream;

            internal ManifoldNameWrapper(int stream)
            {
                _stream = stream;
            }
            internal String ManifoldSplitName(int furnaceIndex)
            {
                return Names.ManifoldSplit(furnaceIndex, _stream);
            }
        }

        /// <summary>
        /// Softly pulls members of each load-balance group toward their common average. A zero
        /// penalty disables it. Group numbers of zero or below never exceed the counter, so those
        /// furnaces join no group.
        /// </summary>
        void LoadBalance(double penalty, string penaltyName, VariableName name)
        {
            int group = 0;
            if (penalty == 0.0)
            {
                return;
            }
            
            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                // The counter advances by one each time a furnace with a higher group number is
                // met. Members are then the furnaces from here on whose group equals the advanced
                // counter.
                if (_inputData.Furnaces[f].LoadBalanceGroup > group)
                {
                    int members = 0;
                    double minimum = 0.0;
                    double maximum = 0.0;
                    double def = 0.0;
                    string groupName;
                    
                    groupName = (++group).ToString(CultureInfo.InvariantCulture);
                    for (int i = f; i < _inputData.Furnaces.Count; i++)
                    {
                        NlpVariable variable;

                        // Only furnaces that have the named variable count, so furnaces that are
                        // not running drop out.
                        if (_inputData.Furnaces[i].LoadBalanceGroup == group && _nlp.Variables.TryGetValue(name(i), out variable))
                        {
                            members++;
                            minimum += variable.Minimum;
                            maximum += variable.Maximum;
                            def += variable.Default;
                        }
                    }
                    // A single member has nothing to balance against.
                    if (members > 1)
                    {
                        NlpEquation equation;
                        NlpEquation penaltyEquation;
                        NlpVariable average;

                        if (!_nlp.Equations.TryGetValue("penaltyLoadBalance", out equation))
                        {
                            // The shared penalty equation and its variable are created once and
                            // reused by every group and every quantity.
                            equation = _nlp.CreateEquation("penaltyLoadBalance", NlpEquationType.Equal, 0.0);
                            equation.AddTerm(-1.0, _nlp.CreateVariable(equation.Name, 0.0, 1.0E+20, 0.0));
                        }
                        penaltyEquation = _nlp.CreateEquation("penaltyLoadBalance" + penaltyName + groupName, NlpEquationType.Equal, 0.0);
                        // The average's bounds and default are the members' means. Three members,
                        // each bounded 10..30, give an average bounded 10..30.
                        average = _nlp.CreateVariable(penaltyEquation.Name, minimum / members, maximum / members, def / members);
                        // Sum of members minus members times average equals zero, so average is
                        // the true mean.
                        penaltyEquation.AddTerm(-members, average);
                        for (int i = f; i < _inputData.Furnaces.Count; i++)
                        {
                            NlpVariable variable;

                            if (_inputData.Furnaces[i].LoadBalanceGroup == group && _nlp.Variables.TryGetValue(name(i), out variable))
                            {
                                penaltyEquation.AddTerm(1, variable);
                                // Each member is penalized for its fractional deviation from the
                                // average, on either side.
                                variable.AddMaximum(average, penalty, PenaltyDeviation.FractionalLimit, equation, PenaltyMode.Linear);
                                variable.AddMinimum(average, penalty, PenaltyDeviation.FractionalLimit, equation, PenaltyMode.Linear);
                            }
                        }
                    }
                }
            }
        }

        void BuildEquations(FurnaceBankInput lastInputs, FurnaceBankOutput lastOutputs)
        {
            // Penalty accumulators are created first so AddLimitedValue can attach terms to them.
            // Each gets its own variable near the end and is weighted into Objective.
            NlpEquation penaltyProduction = _nlp.CreateEquation("penaltyProductionLimits", NlpEquationType.Equal, 0.0);
            NlpEquation penaltyRegressionLimits = _nlp.CreateEquation("penaltyRegressionLimits", NlpEquationType.Equal, 0.0);
            NlpEquation penaltyOperationLimits = _nlp.CreateEquation("penaltyOperationLimits", NlpEquationType.Equal, 0.0);
            NlpEquation penaltySplitRequest = _nlp.CreateEquation("penaltySplitRequest", NlpEquationType.Equal, 0.0);
            NlpEquation penaltyRecycleMatch = _nlp.CreateEquation("penaltyRecycleMatch", NlpEquationType.Equal, 0.0);
            NlpEquation penaltyDefibrillate = null;
            bool flag = false;

            // Duty cost is modeled if any running furnace has its own duty cost or a global
            // default exists.
            foreach (FurnaceInput furnace in _inputData.Furnaces)
            {
                if (furnace.IsRunning && furnace.DutyCost != 0.0)
                {
                    flag = true;
                    break;
                }
            }
            NlpEquation costDuty = flag || LPSettings.CostDuty != 0.0 ? _nlp.CreateEquation("costDuty", NlpEquationType.Equal, 0.0) : null;
            NlpEquation costFeed = null;

            flag = false;
            foreach (InputStream stream in _inputData.Streams)
            {
                if (stream.FeedCost != 0.0)
                {
                    flag = true;
                    break;
                }
            }
            // Feed cost is modeled if any stream has a cost or the setting holds at least one
            // name/value pair.
            costFeed = flag || LPSettings.CostFeed.Length > 1 ? _nlp.CreateEquation("costFeed", NlpEquationType.Equal, 0.0) : null;

            NlpEquation economics = _nlp.CreateEquation("economics", NlpEquationType.Equal, 0.0);
            NlpVariable variable;
            NlpEquation equation;

            // Sum of running furnaces' maximum flows, used only to size defaults.
            double totalFlow = 0.0;
            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                FurnaceInput furnace = _inputData.Furnaces[f];
                if (furnace.IsRunning)
                {
                    NlpVariable flow;
                    NlpVariable flowPerCoil;
                    NlpVariable control;
                    NlpVariable steamhydrocarbon;
                    double cost;

                    flow = _nlp.CreateVariable(Names.FurnaceFlow(f), 0.0, 1.0E20, furnace.MinimumFlow);
                    // Per-coil limits are the furnace limits divided by coil count. A minimum of
                    // 40 and maximum of 80 over 4 coils give 10..20 per coil. Regression limits
                    // come from the correlation's range at the matching index.
                    flowPerCoil = AddLimitedValue(Names.FurnaceFlowPerCoil(f), 0.0, 1.0E20, furnace.MinimumFlow / furnace.NumberOfCoils, furnace.MinimumFlow / furnace.NumberOfCoils, furnace.MaximumFlow / furnace.NumberOfCoils, penaltyOperationLimits, furnace.Correlations.Minimum[1], furnace.Correlations.Maximum[1], penaltyRegressionLimits, LPSettings.IsSoftTubeFlowLimit);
                    // Flow equals coils times flow per coil.
                    _nlp.CreateEquation(flow.Name, NlpEquationType.Equal, 0.0).AddTerm(-1.0, flow).AddTerm(furnace.NumberOfCoils, flowPerCoil);
                    control = AddLimitedValue(Names.FurnaceControl(f), 0.0, 1.0E20, furnace.MinimumControl, furnace.MinimumControl, furnace.MaximumControl, penaltyOperationLimits, furnace.Correlations.Minimum[7], furnace.Correlations.Maximum[7], penaltyRegressionLimits, LPSettings.IsSoftControlLimit);
                    // Steam-to-hydrocarbon starts at its maximum.
                    steamhydrocarbon = AddLimitedValue(Names.FurnaceSteamHydrocarbon(f), 0.0, 1.0E20, furnace.MaximumSteamHydrocarbon, furnace.MinimumSteamHydrocarbon, furnace.MaximumSteamHydrocarbon, penaltyOperationLimits, furnace.Correlations.Minimum[2], furnace.Correlations.Maximum[2], penaltyRegressionLimits, LPSettings.IsSoftSteamHydrocarbonLimit);

                    NlpVariable totalFlowPerCoil = _nlp.CreateVariable(Names.FurnaceTotalFlowPerCoil(f), 0.0, 1.0E20, furnace.MinimumFlow * furnace.MinimumSteamHydrocarbon);
                    // Total per coil equals flow per coil times one plus the ratio. For example,
                    // 15 with ratio 0.4 gives 21.
                    _nlp.CreateEquation(totalFlowPerCoil.Name, NlpEquationType.Equal, 0.0).AddTerm(-1.0, totalFlowPerCoil).AddTerm(1.0, flowPerCoil).AddTerm(1.0, flowPerCoil, steamhydrocarbon);
                    
                    // Residence time per coil as the reciprocal of the total flow per coil
                    _nlp.CreateEquation(Names.FurnaceResidenceTimePerCoil(f), NlpEquationType.Equal, 1.0).AddTerm(1.0, totalFlowPerCoil, _nlp.CreateVariable(Names.FurnaceResidenceTimePerCoil(f), 0.0, 1.0E20, 1.0 / totalFlowPerCoil.Default));

                    NlpVariable tubeMetalTemperature;
                    // Tube metal temperature is softly or hard-limited to MinimumTubeTemperature
                    // up to the limiting temperature, with default 100 below the limit and no
                    // regression penalty. Its correlation includes the furnace's temperature bias.
                    AddCorrelationFor(f, tubeMetalTemperature = AddLimitedValue(Names.FurnaceTubeMetalTemperature(f), 0, 1.0E20, (furnace.LimitingTubeMetalTemperature - 100), furnace.MinimumTubeTemperature, furnace.LimitingTubeMetalTemperature, penaltyOperationLimits, 0, 1.0E20, null, LPSettings.IsSoftTmtLimit), furnace.Correlations.Correlation(FurnaceSupport.StandardFurnaceOutputs[1]), furnace.TubeMetalTemperatureBias);
                    // The tube duty variable is created and correlated only when missing or when
                    // the build mode is Reusing; otherwise the existing variable is used.
                    if (!_nlp.Variables.TryGetValue(Names.FurnaceTubeDuty(f), out variable) || _nlp.BuildMode == BuildMode.Reusing)
                    {
                        variable = _nlp.CreateVariable(Names.FurnaceTubeDuty(f), 0.0, 1.0E20, furnace.MinimumDuty / furnace.NumberOfCoils * furnace.FiringEfficiency);
                        AddCorrelationFor(f, variable, furnace.Correlations.Correlation(FurnaceSupport.StandardFurnaceOutputs[2]), 0.0);
                    }
                    NlpVariable firedDuty;
                    NlpEquation equation2;

                    firedDuty = AddLimitedValue(Names.FurnaceFiredDuty(f), 0.0, 1.0E20, furnace.MinimumDuty, furnace.MinimumDuty, furnace.MaximumDuty, penaltyOperationLimits, 0, 1.0E20, null, LPSettings.IsSoftDutyLimit);
                    equation2 = _nlp.CreateEquation(Names.FurnaceFiredDuty(f), NlpEquationType.Equal, 0.0);
                    equation2.AddTerm(furnace.FiringEfficiency, firedDuty);
                    // Efficiency times fired duty equals coils times tube duty. Efficiency 0.9, 4
                    // coils and tube duty 9 give fired duty 40.
                    equation2.AddTerm(-furnace.NumberOfCoils, variable);
                    // A furnace's own duty cost overrides the global default.
                    cost = furnace.DutyCost != 0.0 ? furnace.DutyCost : LPSettings.CostDuty;
                    if (costDuty != null && cost != 0.0)
                    {
                        costDuty.AddTerm(cost, _nlp.Variables[Names.FurnaceFiredDuty(f)]);
                    }

                    if (!_nlp.Variables.TryGetValue(Names.FurnaceEthyleneComposition(f), out variable) || _nlp.BuildMode == BuildMode.Reusing)
                    {
                        // Composition is treated as a percentage, hence the 0.01 factor in the
                        // flow equation. 20 percent of a flow of 100 gives 20.
                        variable = _nlp.CreateVariable(Names.FurnaceEthyleneComposition(f), 0.0, 1.0E20, 10.0);
                        AddCorrelationFor(f, variable, furnace.Correlations.Correlation("C2H4"), 0.0);
                    }
                    _nlp.CreateEquation(Names.FurnaceEthyleneFlow(f), NlpEquationType.Equal, 0.0).AddTerm(-1.0, _nlp.CreateVariable(Names.FurnaceEthyleneFlow(f), 0.0, 1.0E20, furnace.MaximumFlow / 10.0)).AddTerm(0.01, flow, variable);

                    if (!_nlp.Variables.TryGetValue(Names.FurnacePropyleneComposition(f), out variable) || _nlp.BuildMode == BuildMode.Reusing)
                    {
                        variable = _nlp.CreateVariable(Names.FurnacePropyleneComposition(f), 0.0, 1.0E20, 10.0);
                        AddCorrelationFor(f, variable, furnace.Correlations.Correlation("C3H6"), 0.0);
                    }
                    _nlp.CreateEquation(Names.FurnacePropyleneFlow(f), NlpEquationType.Equal, 0.0).AddTerm(-1.0, _nlp.CreateVariable(Names.FurnacePropyleneFlow(f), 0.0, 1.0E20, furnace.MaximumFlow / 10.0)).AddTerm(0.01, flow, variable);

                    if (!_nlp.Variables.TryGetValue(Names.FurnaceEthaneComposition(f), out variable) || _nlp.BuildMode == BuildMode.Reusing)
                    {
                        variable = _nlp.CreateVariable(Names.FurnaceEthaneComposition(f), 0.0, 1.0E20, 10.0);
                        AddCorrelationFor(f, variable, furnace.Correlations.Correlation("C2H6"), 0.0);
                    }
                    _nlp.CreateEquation(Names.FurnaceEthaneFlow(f), NlpEquationType.Equal, 0.0).AddTerm(-1.0, _nlp.CreateVariable(Names.FurnaceEthaneFlow(f), 0.0, 1.0E20, furnace.MaximumFlow / 10.0)).AddTerm(0.01, flow, variable);
                    
                    if (!_nlp.Variables.TryGetValue(Names.FurnacePropaneComposition(f), out variable) || _nlp.BuildMode == BuildMode.Reusing)
                    {
                        variable = _nlp.CreateVariable(Names.FurnacePropaneComposition(f), 0.0, 1.0E20, 10.0);
                        AddCorrelationFor(f, variable, furnace.Correlations.Correlation("C3H8"), 0.0);
                    }
                    _nlp.CreateEquation(Names.FurnacePropaneFlow(f), NlpEquationType.Equal, 0.0).AddTerm(-1.0, _nlp.CreateVariable(Names.FurnacePropaneFlow(f), 0.0, 1.0E20, furnace.MaximumFlow / 10.0)).AddTerm(0.01, flow, variable);
                    totalFlow += furnace.MaximumFlow;

                    // Called after this furnace's flow, control and steam variables exist, since
                    // defibrillation indexes them by name.
                    BuildDefibrillationEquations(lastInputs, lastOutputs, furnace, f, ref penaltyDefibrillate);
                }
            }

            // With production limiting, total ethylene has a soft maximum at the bank's cap,
            // penalized into penaltyProduction, and defaults to half the cap. Otherwise it is
            // unbounded and defaults to half the total flow.
            variable = AddLimitedValue("TotalEthyleneFlow", 0.0, 1.0E20, _limitEthylenePropyleneProduction ? _inputData.MaximumEthyleneMassFlowrate / 2.0 : totalFlow / 2.0, 0.0, _limitEthylenePropyleneProduction ? _inputData.MaximumEthyleneMassFlowrate : 1.0E20, penaltyProduction, 0.0, 1.0E20, null, true);

            equation = _nlp.CreateEquation("TotalEthyleneFlow", NlpEquationType.Equal, 0.0);
            equation.AddTerm(-1.0, variable);
            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                if (_inputData.Furnaces[f].IsRunning)
                {
                    equation.AddTerm(1.0, _nlp.Variables.Get(Names.FurnaceEthyleneFlow(f)));
                }
            }
            variable = AddLimitedValue("TotalPropyleneFlow", 0.0, 1.0E20, _limitEthylenePropyleneProduction ? _inputData.MaximumPropyleneMassFlowrate / 2.0 : totalFlow / 2.0, 0.0, _limitEthylenePropyleneProduction ? _inputData.MaximumPropyleneMassFlowrate : 1.0E20, penaltyProduction, 0.0, 1.0E20, null, true);
            equation = _nlp.CreateEquation("TotalPropyleneFlow", NlpEquationType.Equal, 0.0);
            equation.AddTerm(-1.0, variable);
            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                if (_inputData.Furnaces[f].IsRunning)
                {
                    equation.AddTerm(1.0, _nlp.Variables.Get(Names.FurnacePropyleneFlow(f)));
                }
            }
            // Ethane and propane totals have no limits; the recycle streams refer to them by name.
            equation = _nlp.CreateEquation("TotalEthaneFlow", NlpEquationType.Equal, 0.0);
            equation.AddTerm(-1.0, _nlp.CreateVariable("TotalEthaneFlow", 0.0, 1.0E20, totalFlow / 10.0));
            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                if (_inputData.Furnaces[f].IsRunning)
                {
                    equation.AddTerm(1.0, _nlp.Variables.Get(Names.FurnaceEthaneFlow(f)));
                }
            }
            equation = _nlp.CreateEquation("TotalPropaneFlow", NlpEquationType.Equal, 0.0);
            equation.AddTerm(-1.0, _nlp.CreateVariable("TotalPropaneFlow", 0.0, 1.0E20, totalFlow / 10.0));
            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                if (_inputData.Furnaces[f].IsRunning)
                {
                    equation.AddTerm(1.0, _nlp.Variables.Get(Names.FurnacePropaneFlow(f)));
                }
            }
            for (int s = 0; s < _inputData.Streams.Count; s++)
            {
                InputStream stream = _inputData.Streams[s];
                NlpVariable flow;
                double cost;

                // Free streams, and fixed streams with zero rate, get soft or hard bounds from
                // their own minimum and maximum. Fixed streams target their rate through the
                // recycle-match penalty. All other streams are unbounded in both directions.
                if (stream.IsFlowFree || (stream.IsFixed && stream.MassFlowRate == 0.0))
                {
                    flow = AddLimitedValue(Names.StreamFlow(s), 0, 1.0E20, totalFlow / _inputData.Streams.Count, stream.MinimumMassFlowRate, stream.MaximumMassFlowRate, penaltyOperationLimits, 0, 1.0E20, null, LPSettings.UseSplitPenalty);
                }
                else if (stream.IsFixed)
                {
                    // With the split penalty off, the bounds collapse to exactly the fixed rate.
                    flow = AddLimitedValue(Names.StreamFlow(s), 0, 1.0E20, stream.MassFlowRate, stream.MassFlowRate, stream.MassFlowRate, penaltyRecycleMatch, 0, 1.0E20, null, LPSettings.UseSplitPenalty);
                }
                else
                {
                    flow = _nlp.CreateVariable(Names.StreamFlow(s), -1.0E20, 1.0E20, totalFlow / _inputData.Streams.Count);
                }
                if (stream.IsEthaneRecycle)
                {
                    // Torn equality tying this stream to TotalEthaneFlow with factor 1 minus the
                    // ethane export rate, its mismatch penalized through penaltyRecycleMatch.
                    _nlp.AddTornEquality(stream.KeyComponentFraction, flow.Name, 1.0 - _inputData.EthaneExportRate, "TotalEthaneFlow", "EthaneRecycle", 1.0, penaltyRecycleMatch);
                }
                else if (stream.IsPropaneRecycle)
                {
                    _nlp.AddTornEquality(stream.KeyComponentFraction, flow.Name, 1.0 - _inputData.PropaneExportRate, "TotalPropaneFlow", "PropaneRecycle", 1.0, penaltyRecycleMatch);
                }
                // Recycle streams carry no feed cost.
                if (costFeed != null && !stream.IsPropaneRecycle && !stream.IsEthaneRecycle)
                {
                    cost = stream.FeedCost;
                    if (cost == 0.0)
                    {
                        // Fallback lookup in name/value pairs, matched without regard to case. The
                        // pair StreamA,300 adds 300 times StreamA's flow.
                        for (int i = 0; i < LPSettings.CostFeed.Length - 1; i += 2)
                        {
                            if (string.Compare(LPSettings.CostFeed[i], stream.StreamName, true, CultureInfo.InvariantCulture) == 0)
                            {
                                cost = double.Parse(LPSettings.CostFeed[i + 1], CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }
                    if (cost != 0.0)
                    {
                        costFeed.AddTerm(cost, flow);
                    }
                }
            }

            for (int f = 0; f < _inputData.Furnaces.Count; f++)
            {
                if (_inputData.Furnaces[f].IsRunning)
                {
                    NlpVariable split;

                    // Each running furnace's splits must sum to one. Splits exist only for
                    // positive manifold entries and start at the current manifold value.
                    equation = _nlp.CreateEquation(Names.SplitSum(f), NlpEquationType.Equal, 1.0);
                    for (int s = 0; s < _inputData.Streams.Count; s++)
                    {
                        if (_manifold[f, s] > 0.0)
                        {
                            split = _nlp.CreateVariable(Names.ManifoldSplit(f, s), 0.0, 1.0, _manifold[f, s]);
                            equation.AddTerm(1.0, split);
                        }
                    }
                }
            }

            for (int s = 0; s < _inputData.Streams.Count; s++)
            {
                // Stream flow equals the sum of split times furnace flow. Splits 0.6 of 100 and
                // 0.5 of 80 give 100.
                equation = _nlp.CreateEquation(Names.StreamFlow(s), NlpEquationType.Equal, 0.0);
                equation.AddTerm(-1.0, _nlp.Variables.Get(Names.StreamFlow(s)));
                for (int f = 0; f < _inputData.Furnaces.Count; f++)
                {
                    if (_inputData.Furnaces[f].IsRunning && _manifold[f, s] > 0.0)
                    {
                        equation.AddTerm(1.0, _nlp.Variables.Get(Names.ManifoldSplit(f, s)), _nlp.Variables.Get(Names.FurnaceFlow(f)));
                    }
                }
            }
            for (int s = 0; s < _inputData.Streams.Count; s++)
            {
                // Per-stream split balancing uses the flow penalty, with names such as Flow_1_.
                LoadBalance(LPSettings.LoadBalanceFlowPenalty, "Flow_" + (s + 1).ToString(CultureInfo.InvariantCulture) + "_", new ManifoldNameWrapper(s).ManifoldSplitName);
            }
            LoadBalance(LPSettings.LoadBalanceFlowPenalty, "Flow", Names.FurnaceFlowPerCoil);
            LoadBalance(LPSettings.LoadBalanceControlPenalty, "Control", Names.FurnaceControl);
            LoadBalance(LPSettings.LoadBalanceSteamHydrocarbonPenalty, "SteamHydrocarbon", Names.FurnaceSteamHydrocarbon);

            variable = _nlp.CreateVariable(economics.Name, -1.0E20, 1.0E20, 0.0);
            // Economics is the objective factors times total ethylene and propylene flows.
            economics.AddTerm(-1.0, variable).
                      AddTerm(_inputData.ObjectiveEthyleneFactor, _nlp.Variables.Get("TotalEthyleneFlow")).
                      AddTerm(_inputData.ObjectivePropyleneFactor, _nlp.Variables.Get("TotalPropyleneFlow"));

            equation = _nlp.CreateEquation("Objective", NlpEquationType.Equal, 0.0);
            // Objective equals the economic value times economics, minus each weighted penalty and
            // cost. The production penalty is included only when production is limited.
            equation.AddTerm(LPSettings.EconomicValue, variable);
            variable = _nlp.CreateVariable(penaltyProduction.Name, -1.0E20, 1.0E20, 0.0);            
            penaltyProduction.AddTerm(-1.0, variable);
            if (_limitEthylenePropyleneProduction)
            {
                equation.AddTerm(-LPSettings.PenaltyProductionValue, variable);
            }
            variable = _nlp.CreateVariable(penaltyOperationLimits.Name, -1.0E20, 1.0E20, 0.0);
            penaltyOperationLimits.AddTerm(-1.0, variable);
            equation.AddTerm(-LPSettings.PenaltyOperationValue, variable);
            variable = _nlp.CreateVariable(penaltyRecycleMatch.Name, -1.0E20, 1.0E20, 0.0);
            penaltyRecycleMatch.AddTerm(-1.0, variable);
            equation.AddTerm(-LPSettings.PenaltyRecycleValue, variable);
            variable = _nlp.CreateVariable(penaltyRegressionLimits.Name, -1.0E20, 1.0E20, 0.0);
            penaltyRegressionLimits.AddTerm(-1.0, variable);
            equation.AddTerm(-LPSettings.PenaltyRegressionValue, variable);
            variable = _nlp.CreateVariable(penaltySplitRequest.Name, -1.0E20, 1.0E20, 0.0);
            penaltySplitRequest.AddTerm(-1.0, variable);
            equation.AddTerm(-LPSettings.PenaltySplitValue, variable);
            if (penaltyDefibrillate != null)
            {
                variable = _nlp.CreateVariable(penaltyDefibrillate.Name, -1.0E20, 1.0E20, 0.0);
                penaltyDefibrillate.AddTerm(-1.0, variable);
                // Defibrillation, duty cost, feed cost and load balance enter with weight 1; their
                // own penalty and cost weights are already built into their terms.
                equation.AddTerm(-1.0, variable);
            }
            if (costDuty != null)
            {
                variable = _nlp.CreateVariable(costDuty.Name, -1.0E20, 1.0E20, 0.0);
                costDuty.AddTerm(-1.0, variable);
                equation.AddTerm(-1.0, variable);
            }
            if (costFeed != null)
            {
                variable = _nlp.CreateVariable(costFeed.Name, -1.0E20, 1.0E20, 0.0);
                costFeed.AddTerm(-1.0, variable);
                equation.AddTerm(-1.0, variable);
            }
            if (_nlp.Variables.TryGetValue("penaltyLoadBalance", out variable))
            {
                equation.AddTerm(-1.0, variable);
            }
            variable = _nlp.CreateVariable("Objective", -1.0E20, 1.0E20, 0.0);
            // The final -1 term makes the Objective variable equal the sum above; OBJFN then
            // optimizes that single variable.
            equation.AddTerm(-1.0, variable);

            _nlp.CreateEquation("OBJFN", NlpEquationType.Objective, 0.0).AddTerm(1.0, variable);
        }

        /// <summary>
        /// Logs every variable and equation with its solved value as tab-separated rows under the
        /// two headers.
        /// </summary>
        public void EquationDump()
        {
            
            _log.Log(MessageType.All, "Variable\tMinimum\tMaximum\tDefault\tScale\tSolved");
            
            foreach (NlpVariable variable in _nlp.Variables.Values)
            {
                _log.Log(MessageType.All, variable.ToString() + "\t" + variable.VariableValue(_solver).ToString("G4", CultureInfo.CurrentCulture));
            }
            _log.Log(MessageType.All, "Equation\tActual\tFormula");
            foreach (NlpEquation equation in _nlp.Equations.Values)
            {
                string type = equation.ToString();
                int i = type.IndexOf('\t');
                // Inserts the evaluated value after the first tab-separated field of the
                // equation's text, which must contain a tab; otherwise IndexOf returns -1 and
                // Substring throws.
                _log.Log(MessageType.All, type.Substring(0, i) + "\t" + equation.EquationValue(_solver).ToString("G4", CultureInfo.CurrentCulture) + type.Substring(i));
            }
        }
    }
}

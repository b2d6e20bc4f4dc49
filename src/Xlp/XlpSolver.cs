using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Maths.Xlp
{
    /// <summary>
    /// Solves an <see cref="NlpEquationSet"/> through the XLP adaptor (<see cref="XlpConnector"/>).
    /// The first build adds the model to the adaptor; later builds of the same equation set change
    /// bounds, values, coefficients and right-hand sides in place.
    /// </summary>
    /// <remarks>
    /// The solver works in scaled variables (value / <see cref="NlpVariable.Scaling"/>) and scaled rows
    /// (row / <see cref="NlpEquation.Scaling"/>). An equation reads "left-hand side op sum of terms";
    /// its constant terms move to the right-hand side of the adaptor's row.
    /// </remarks>
    public class XlpSolver : IDisposable
    {
        private const string NameSeparator = ",";

        private string _title;
        private Dictionary<string, string> _settings = new Dictionary<string, string>();
        private XlpManagerReference _manager;
        private XlpBuilderReference _builder;
        private XlpSolverReference _solver;
        private NlpEquationSet _equationSet;
        private int _initialiseError;
        private bool _disposed;

        /// <summary>
        /// Creates a solver; the model is added to the adaptor by the first <see cref="Build"/>.
        /// </summary>
        /// <param name="title">Title of the model</param>
        public XlpSolver(string title)
        {
            _title = title;
        }

        /// <summary>
        /// Releases the adaptor's model and solver when the solver was not disposed.
        /// </summary>
        ~XlpSolver()
        {
            Dispose(false);
        }

        /// <summary>
        /// Solver settings (name, value) handed to the adaptor when the model is first built.
        /// </summary>
        public Dictionary<string, string> Settings
        {
            get
            {
                return _settings;
            }
        }

        /// <summary>
        /// Builds the adaptor's model from the equation set: adds it on the first call (or for another
        /// equation set), otherwise changes bounds, initial values, coefficients and right-hand sides in place.
        /// </summary>
        /// <param name="set">Equation set, built and scaled</param>
        /// <param name="initialValues">Initial values by variable name, or null to start from the defaults</param>
        public void Build(NlpEquationSet set, InitialValueDictionary initialValues)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }

            if (_manager != null && object.ReferenceEquals(set, _equationSet) && IsAdded(set))
            {
                Change(set, initialValues);
            }
            else
            {
                Add(set, initialValues);
            }
        }

        /// <summary>
        /// Solves the model built last.
        /// </summary>
        /// <returns>The adaptor's code: 0 when solved, otherwise a code that <see cref="XlpConnector.ErrorMessage"/> reads</returns>
        public int Solve()
        {
            if (_solver == null)
            {
                return -2;
            }

            if (_initialiseError != 0)
            {
                return _initialiseError;
            }

            return XlpConnector.SolverCmdXslpSolve(_solver);
        }

        /// <summary>
        /// Writes the model in MPS format.
        /// </summary>
        /// <param name="fileName">Path of the file</param>
        public void SaveMpsFile(string fileName)
        {
            if (_manager != null)
            {
                XlpConnector.SaveMpsFile(_manager, fileName);
            }
        }

        /// <summary>
        /// Writes the algebraic listing of the model (rows, variables, collections).
        /// </summary>
        /// <param name="fileName">Path of the file</param>
        public void RenderAlgebraic(string fileName)
        {
            if (_manager != null)
            {
                XlpConnector.RenderAlgebraic(_manager, fileName);
            }
        }

        /// <summary>
        /// Value of a variable in the solver's (scaled) terms.
        /// </summary>
        /// <param name="variable">Adaptor variable</param>
        /// <returns>Value from the last solution, or the initial value before solving</returns>
        public static double VariableValue(XlpVariable variable)
        {
            return XlpConnector.VariableValue(variable);
        }

        /// <summary>
        /// Activity of a row in the solver's (scaled) terms: the sum of its terms, without the constants
        /// moved to the right-hand side.
        /// </summary>
        /// <param name="equation">Adaptor equation</param>
        /// <returns>Row activity at the last solution</returns>
        public static double EquationValue(XlpEquation equation)
        {
            return XlpConnector.EquationValue(equation);
        }

        /// <summary>
        /// Releases the adaptor's solver and model.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the adaptor's solver and model; with <paramref name="disposing"/> also forgets the
        /// adaptor references held by the equation set.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            Release(disposing);
            _disposed = true;
        }

        private void Release(bool clearEquationSet)
        {
            if (_solver != null)
            {
                XlpConnector.ReleaseSolverReference(_solver);
                _solver = null;
            }

            if (_manager != null)
            {
                XlpConnector.ReleaseManagerBuilderReference(_manager, _builder);
                _manager = null;
                _builder = null;
            }

            if (clearEquationSet && _equationSet != null)
            {
                _equationSet.ResetSolverInformation();
                foreach (NlpDictionary collection in _equationSet.Collections.Values)
                {
                    collection.Pointer = null;
                }
            }

            _equationSet = null;
        }

        private static bool IsAdded(NlpEquationSet set)
        {
            foreach (NlpVariable variable in set.Variables.Values)
            {
                if (variable.Pointer == null)
                {
                    return false;
                }
            }

            foreach (NlpEquation equation in set.Equations.Values)
            {
                if (equation.Pointer == null)
                {
                    return false;
                }
            }

            return true;
        }

        private static double ScaledInitialValue(NlpVariable variable, InitialValueDictionary initialValues)
        {
            double value = initialValues == null ? variable.Default : initialValues.Value(variable.Name, variable.Default);
            return value / variable.Scaling;
        }

        private static double ScaledTermCoefficient(NlpEquation equation, NlpEquationTerm term)
        {
            double coefficient = term.Coefficient;
            if (term.Type == NlpNonLinearType.Product)
            {
                for (int i = 0; i < term.Count; i++)
                {
                    coefficient *= term[i].Scaling;
                }
            }
            else if (term.Count != 1 || term[0].Scaling != 1.0)
            {
                // EXP(s*x) cannot be written with EXPX; LN(s*x) = LN(x) + LN(s) would need a moved constant
                throw new InvalidOperationException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Equation {0}: exponential and logarithm terms need one unscaled variable.",
                    equation.Name));
            }

            return coefficient / equation.Scaling;
        }

        // the row's right-hand side: the left-hand side less the constant terms, scaled
        private static double ScaledRightHandSide(NlpEquation equation)
        {
            double rightHandSide = equation.LeftHandSide;
            foreach (NlpEquationTerm term in equation.Terms)
            {
                if (term.Count == 0)
                {
                    rightHandSide -= term.Coefficient;
                }
            }

            return rightHandSide / equation.Scaling;
        }

        private void Add(NlpEquationSet set, InitialValueDictionary initialValues)
        {
            Release(true);
            _initialiseError = 0;
            _equationSet = set;

            _manager = XlpConnector.GetManagerReference();
            _builder = XlpConnector.GetBuilderReference(_manager);
            XlpConnector.SetModelTitle(_manager, _title);

            foreach (NlpVariable variable in set.Variables.Values)
            {
                variable.Pointer = XlpConnector.AddVariable(
                    _builder, variable.Name, variable.ScaledMinimum, variable.ScaledMaximum, ScaledInitialValue(variable, initialValues));
                XlpConnector.ChangeVariableStatus(variable.Pointer, variable.Type);
            }

            foreach (NlpEquation equation in set.Equations.Values)
            {
                AddEquation(equation);
            }

            foreach (NlpDictionary collection in set.Collections.Values)
            {
                collection.Pointer = XlpConnector.AddCollection(
                    _manager, collection.Name, collection.Direction == NlpDictionary.TransferDirection.Input ? 0 : 1);
                foreach (NlpVariable variable in collection.Values)
                {
                    XlpConnector.AddVariableToCollection(_manager, _builder, collection.Pointer, variable.Name);
                }
            }

            XlpConnector.BuildComplete(_manager);

            _solver = XlpConnector.GetSolverReference();
            string systemDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _initialiseError = XlpConnector.SolverInit(_solver, systemDirectory, Path.GetTempPath(), true);
            if (_initialiseError != 0)
            {
                return;
            }

            foreach (KeyValuePair<string, string> setting in _settings)
            {
                _initialiseError = XlpConnector.SolverSetting(_solver, setting.Key, setting.Value);
                if (_initialiseError != 0)
                {
                    return;
                }
            }

            _initialiseError = XlpConnector.SolverSet(_manager, _solver);
            if (_initialiseError == 0)
            {
                _initialiseError = XlpConnector.SolverCmdInit(_solver);
            }
        }

        private void AddEquation(NlpEquation equation)
        {
            double rightHandSide = ScaledRightHandSide(equation);
            switch (equation.Type)
            {
                case NlpEquationType.Objective:
                    equation.Pointer = XlpConnector.AddObjectiveEquation(_builder, equation.Name);
                    break;

                case NlpEquationType.GreaterOrEqual:
                    // left-hand side >= terms
                    equation.Pointer = XlpConnector.AddLEEquation(_builder, equation.Name, rightHandSide);
                    break;

                case NlpEquationType.LessOrEqual:
                    // left-hand side <= terms
                    equation.Pointer = XlpConnector.AddGEEquation(_builder, equation.Name, rightHandSide);
                    break;

                default:
                    equation.Pointer = XlpConnector.AddEquation(_builder, equation.Name, rightHandSide);
                    break;
            }

            foreach (NlpEquationTerm term in equation.Terms)
            {
                if (term.Count == 0)
                {
                    continue;
                }

                double coefficient = ScaledTermCoefficient(equation, term);
                switch (term.Type)
                {
                    case NlpNonLinearType.Exp:
                        term.Pointer = XlpConnector.AddNonlinearTerm1(_builder, equation.Name, XlpNonLinearType.Exp, term[0].Name, coefficient);
                        break;

                    case NlpNonLinearType.Log:
                        term.Pointer = XlpConnector.AddNonlinearTerm1(_builder, equation.Name, XlpNonLinearType.Log, term[0].Name, coefficient);
                        break;

                    default:
                        if (term.Count == 1)
                        {
                            term.Pointer = XlpConnector.AddLinearTerm(_builder, equation.Name, term[0].Name, coefficient);
                        }
                        else if (term.Count == 2)
                        {
                            term.Pointer = XlpConnector.AddNonlinearTerm2(
                                _builder, equation.Name, XlpNonLinearType.Product, term[0].Name, term[1].Name, coefficient);
                        }
                        else
                        {
                            string[] names = new string[term.Count];
                            for (int i = 0; i < term.Count; i++)
                            {
                                names[i] = term[i].Name;
                            }

                            term.Pointer = XlpConnector.AddNonlinearTerms(
                                _builder, equation.Name, XlpNonLinearType.Product, string.Join(NameSeparator, names), coefficient);
                        }
                        break;
                }
            }
        }

        private void Change(NlpEquationSet set, InitialValueDictionary initialValues)
        {
            foreach (NlpVariable variable in set.Variables.Values)
            {
                XlpConnector.ChangeVariable(
                    variable.Pointer, variable.ScaledMinimum, variable.ScaledMaximum, ScaledInitialValue(variable, initialValues));
                XlpConnector.ChangeVariableStatus(variable.Pointer, variable.Type);
            }

            foreach (NlpEquation equation in set.Equations.Values)
            {
                if (equation.Type != NlpEquationType.Objective)
                {
                    XlpConnector.ChangeRightHandSide(equation.Pointer, ScaledRightHandSide(equation));
                }

                foreach (NlpEquationTerm term in equation.Terms)
                {
                    if (term.Count > 0 && term.Pointer != null)
                    {
                        XlpConnector.ChangeTerm(term.Pointer, ScaledTermCoefficient(equation, term));
                    }
                }
            }

            if (_solver != null && _initialiseError == 0)
            {
                _initialiseError = XlpConnector.SolverCmdReset(_solver);
            }
        }
    }
}

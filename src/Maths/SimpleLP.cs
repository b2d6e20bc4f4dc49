using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace BelneLia.ProcessTools.Maths
{
    /// <summary>
    /// A small linear program solved by the two phase simplex method on a dense tableau.
    /// Variables are non-negative, every equation is a row "sum of terms &lt;= right-hand side" and
    /// the objective is maximised.
    /// </summary>
    public class SimpleLP
    {
        private const double _pivotTolerance = 1.0E-9;
        private const double _costTolerance = 1.0E-9;
        private const double _feasibilityTolerance = 1.0E-7;
        private const int _degenerateLimit = 50;

        /// <summary>
        /// Kind of equation
        /// </summary>
        public enum EquationType
        {
            /// <summary>
            /// Sum of terms &lt;= right-hand side
            /// </summary>
            LessThan
        }

        /// <summary>
        /// Outcome of Solve
        /// </summary>
        public enum SolveStatus
        {
            /// <summary>
            /// Solve has not been called since the model was made
            /// </summary>
            NotSolved,
            /// <summary>
            /// An optimum was found; the variables hold their values
            /// </summary>
            Solved,
            /// <summary>
            /// No point satisfies all the equations
            /// </summary>
            Infeasible,
            /// <summary>
            /// The objective can grow without limit
            /// </summary>
            Unbounded,
            /// <summary>
            /// The model holds a value that is not a number or infinite, or the iteration limit was reached
            /// </summary>
            Error
        }

        /// <summary>
        /// A non-negative variable of the LP
        /// </summary>
        public class Variable
        {
            private readonly SimpleLP _owner;
            private readonly string _name;
            private readonly int _index;
            private double _value;

            internal Variable(SimpleLP owner, string name, int index)
            {
                _owner = owner;
                _name = name;
                _index = index;
            }

            internal int Index
            {
                get { return _index; }
            }

            /// <summary>
            /// Value of the variable in the last solution (0 before a solve)
            /// </summary>
            public double Value
            {
                get { return _value; }
                internal set { _value = value; }
            }

            /// <summary>
            /// Soft upper limit: the variable may exceed maximum, each unit above costs penalty in equation
            /// </summary>
            /// <param name="maximum">The upper limit</param>
            /// <param name="penalty">Cost of each unit above the limit</param>
            /// <param name="equation">Equation that carries the penalty (a row, or the objective)</param>
            public void AddMaximum(double maximum, double penalty, Equation equation)
            {
                // this - over <= maximum
                Variable over = _owner.CreateVariable(_name + "_AboveMaximum");
                Equation row = _owner.CreateRow(_name + "_Maximum", EquationType.LessThan, maximum, false);
                row.Add(1, this);
                row.Add(-1, over);
                equation.AddPenalty(penalty, over);
            }

            /// <summary>
            /// Soft lower limit: the variable may fall below minimum, each unit below costs penalty in equation
            /// </summary>
            /// <param name="minimum">The lower limit</param>
            /// <param name="penalty">Cost of each unit below the limit</param>
            /// <param name="equation">Equation that carries the penalty (a row, or the objective)</param>
            public void AddMinimum(double minimum, double penalty, Equation equation)
            {
                // this + under >= minimum, written -this - under <= -minimum
                Variable under = _owner.CreateVariable(_name + "_BelowMinimum");
                Equation row = _owner.CreateRow(_name + "_Minimum", EquationType.LessThan, -minimum, false);
                row.Add(-1, this);
                row.Add(-1, under);
                equation.AddPenalty(penalty, under);
            }

            /// <summary>
            /// Soft equality with another variable: each unit of difference either way costs penalty in equation
            /// </summary>
            /// <param name="other">The variable this one should equal</param>
            /// <param name="penalty">Cost of each unit of difference</param>
            /// <param name="equation">Equation that carries the penalty (a row, or the objective)</param>
            public void AddEqual(Variable other, double penalty, Equation equation)
            {
                // this - other - above <= 0 and other - this - below <= 0
                Variable above = _owner.CreateVariable(_name + "_Above_" + other._name);
                Equation row = _owner.CreateRow(_name + "_Equal_" + other._name + "_Maximum", EquationType.LessThan, 0, false);
                row.Add(1, this);
                row.Add(-1, other);
                row.Add(-1, above);
                equation.AddPenalty(penalty, above);

                Variable below = _owner.CreateVariable(_name + "_Below_" + other._name);
                row = _owner.CreateRow(_name + "_Equal_" + other._name + "_Minimum", EquationType.LessThan, 0, false);
                row.Add(-1, this);
                row.Add(1, other);
                row.Add(-1, below);
                equation.AddPenalty(penalty, below);
            }

            /// <summary>
            /// The variable's name
            /// </summary>
            public override string ToString()
            {
                return _name;
            }
        }

        /// <summary>
        /// A row "sum of terms = right-hand side" (a soft limit's row: &lt;=), or the objective (sum of terms, maximised)
        /// </summary>
        public class Equation
        {
            private readonly string _name;
            private readonly EquationType _type;
            private readonly double _rightHandSide;
            private readonly bool _objective;
            private readonly bool _equality;
            private readonly List<Variable> _variables = new List<Variable>();
            private readonly List<double> _coefficients = new List<double>();

            internal Equation(string name, EquationType type, double rightHandSide, bool objective, bool equality)
            {
                _name = name;
                _type = type;
                _rightHandSide = rightHandSide;
                _objective = objective;
                _equality = equality;
            }

            internal bool IsEquality
            {
                get { return _equality; }
            }

            /// <summary>
            /// The equation's name
            /// </summary>
            public string Name
            {
                get { return _name; }
            }

            internal double RightHandSide
            {
                get { return _rightHandSide; }
            }

            internal List<Variable> Variables
            {
                get { return _variables; }
            }

            internal List<double> Coefficients
            {
                get { return _coefficients; }
            }

            /// <summary>
            /// Adds the term coefficient * variable (terms on the same variable add up)
            /// </summary>
            /// <param name="coefficient">Coefficient of the variable</param>
            /// <param name="variable">The variable</param>
            public void Add(double coefficient, Variable variable)
            {
                _variables.Add(variable);
                _coefficients.Add(coefficient);
            }

            /// <summary>
            /// Adds a term that penalises variable: lowers the objective, or tightens a row
            /// </summary>
            internal void AddPenalty(double penalty, Variable variable)
            {
                Add(_objective ? -penalty : penalty, variable);
            }

            /// <summary>
            /// The equation written out, e.g. "Row: 1 x + -2 y &lt;= 3"
            /// </summary>
            public override string ToString()
            {
                StringBuilder text = new StringBuilder();
                text.Append(_name);
                text.Append(_objective ? ": maximise" : ":");
                for (int i = 0; i < _variables.Count; i++)
                {
                    text.Append(i == 0 ? " " : " + ");
                    text.Append(_coefficients[i].ToString("G", CultureInfo.InvariantCulture));
                    text.Append(' ');
                    text.Append(_variables[i].ToString());
                }
                if (!_objective && _type == EquationType.LessThan)
                {
                    text.Append(_equality ? " = " : " <= ");
                    text.Append(_rightHandSide.ToString("G", CultureInfo.InvariantCulture));
                }
                return text.ToString();
            }
        }

        private readonly List<Variable> _variables = new List<Variable>();
        private readonly List<Equation> _equations = new List<Equation>();
        private Equation _objective;
        private SolveStatus _status = SolveStatus.NotSolved;

        // Tableau of the last solve: one row per equation then the objective row; columns are the
        // variables, one slack per equation, the artificials, then the right-hand side
        private double[,] _tableau;
        private int[] _basis;
        private int _rows;
        private int _rhsColumn;

        /// <summary>
        /// Creates the objective, the sum to be maximised (a later call replaces it)
        /// </summary>
        /// <param name="name">Name of the objective</param>
        public Equation CreateObjective(string name)
        {
            _objective = new Equation(name, EquationType.LessThan, 0, true, false);
            return _objective;
        }

        /// <summary>
        /// Creates an equation "sum of terms = rhs" (the callers' rows each define a variable); add its terms with Equation.Add
        /// </summary>
        /// <param name="name">Name of the equation</param>
        /// <param name="type">Kind of equation</param>
        /// <param name="rhs">Right-hand side</param>
        public Equation CreateEquation(string name, EquationType type, double rhs)
        {
            return CreateRow(name, type, rhs, true);
        }

        private Equation CreateRow(string name, EquationType type, double rhs, bool equality)
        {
            Equation equation = new Equation(name, type, rhs, false, equality);
            _equations.Add(equation);
            return equation;
        }

        /// <summary>
        /// Creates a variable, which is not negative
        /// </summary>
        /// <param name="name">Name of the variable</param>
        public Variable CreateVariable(string name)
        {
            Variable variable = new Variable(this, name, _variables.Count);
            _variables.Add(variable);
            return variable;
        }

        /// <summary>
        /// All variables, in the order made (those that soft limits add included)
        /// </summary>
        public IList<Variable> Variables
        {
            get { return new ReadOnlyCollection<Variable>(_variables); }
        }

        /// <summary>
        /// All equations but the objective, in the order made (those that soft limits add included)
        /// </summary>
        public IList<Equation> Equations
        {
            get { return new ReadOnlyCollection<Equation>(_equations); }
        }

        /// <summary>
        /// Outcome of the last Solve
        /// </summary>
        public SolveStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Solves the LP; read Status, then each Variable.Value
        /// </summary>
        public void Solve()
        {
            int variables = _variables.Count;
            int artificials = 0;
            int column;
            double largestRhs = 0;
            SolveStatus status;

            foreach (Variable variable in _variables)
            {
                variable.Value = 0;
            }
            _rows = _equations.Count;
            foreach (Equation equation in _equations)
            {
                if (equation.RightHandSide < 0 || equation.IsEquality)
                {
                    artificials++;
                }
            }
            _rhsColumn = variables + _rows + artificials;
            _tableau = new double[_rows + 1, _rhsColumn + 1];
            _basis = new int[_rows];

            // Rows, each with its slack; a negative right-hand side turns the row over and takes an artificial
            column = variables + _rows;
            for (int i = 0; i < _rows; i++)
            {
                Equation equation = _equations[i];
                double sign = equation.RightHandSide < 0 ? -1.0 : 1.0;
                for (int k = 0; k < equation.Variables.Count; k++)
                {
                    _tableau[i, equation.Variables[k].Index] += sign * equation.Coefficients[k];
                }
                _tableau[i, variables + i] = equation.IsEquality ? 0.0 : sign;
                _tableau[i, _rhsColumn] = sign * equation.RightHandSide;
                largestRhs = Math.Max(largestRhs, Math.Abs(equation.RightHandSide));
                if (sign < 0 || equation.IsEquality)
                {
                    _tableau[i, column] = 1.0;
                    _basis[i] = column;
                    column++;
                }
                else
                {
                    _basis[i] = variables + i;
                }
            }
            if (!Finite() || (_objective != null && !Finite(_objective)))
            {
                _status = SolveStatus.Error;
                return;
            }

            // Phase 1: maximise minus the sum of the artificials
            if (artificials > 0)
            {
                for (int i = 0; i < _rows; i++)
                {
                    if (_basis[i] >= variables + _rows)
                    {
                        for (int j = 0; j < variables + _rows; j++)
                        {
                            _tableau[_rows, j] -= _tableau[i, j];
                        }
                        _tableau[_rows, _rhsColumn] -= _tableau[i, _rhsColumn];
                    }
                }
                status = Iterate(variables + _rows);
                if (status != SolveStatus.Solved)
                {
                    _status = SolveStatus.Error;
                    return;
                }
                if (_tableau[_rows, _rhsColumn] < -_feasibilityTolerance * (1.0 + largestRhs))
                {
                    _status = SolveStatus.Infeasible;
                    return;
                }
                // Drive artificials still basic (at zero) out of the basis; a row without any other
                // entry is redundant and keeps its artificial at zero
                for (int i = 0; i < _rows; i++)
                {
                    if (_basis[i] >= variables + _rows)
                    {
                        for (int j = 0; j < variables + _rows; j++)
                        {
                            if (Math.Abs(_tableau[i, j]) > _pivotTolerance)
                            {
                                Pivot(i, j);
                                break;
                            }
                        }
                    }
                }
            }

            // Phase 2: the objective row in terms of the current basis
            for (int j = 0; j <= _rhsColumn; j++)
            {
                _tableau[_rows, j] = 0;
            }
            if (_objective != null)
            {
                for (int k = 0; k < _objective.Variables.Count; k++)
                {
                    _tableau[_rows, _objective.Variables[k].Index] -= _objective.Coefficients[k];
                }
                for (int i = 0; i < _rows; i++)
                {
                    if (_basis[i] < variables)
                    {
                        double cost = -_tableau[_rows, _basis[i]];
                        if (cost != 0)
                        {
                            for (int j = 0; j <= _rhsColumn; j++)
                            {
                                _tableau[_rows, j] += cost * _tableau[i, j];
                            }
                        }
                    }
                }
            }
            _status = Iterate(variables + _rows);
            if (_status == SolveStatus.Solved)
            {
                for (int i = 0; i < _rows; i++)
                {
                    if (_basis[i] < variables)
                    {
                        _variables[_basis[i]].Value = _tableau[i, _rhsColumn];
                    }
                }
            }
        }

        private bool Finite()
        {
            for (int i = 0; i < _rows; i++)
            {
                for (int j = 0; j <= _rhsColumn; j++)
                {
                    if (double.IsNaN(_tableau[i, j]) || double.IsInfinity(_tableau[i, j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool Finite(Equation equation)
        {
            foreach (double coefficient in equation.Coefficients)
            {
                if (double.IsNaN(coefficient) || double.IsInfinity(coefficient))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Simplex iterations on the tableau, entering only columns below columns; the most negative
        /// reduced cost enters, or the first negative one (Bland's rule) after a run of degenerate pivots
        /// </summary>
        private SolveStatus Iterate(int columns)
        {
            int limit = 50 * (_rows + columns + 10);
            int degenerate = 0;

            for (int iteration = 0; iteration < limit; iteration++)
            {
                int enter = -1;
                double best = -_costTolerance;
                for (int j = 0; j < columns; j++)
                {
                    if (_tableau[_rows, j] < best)
                    {
                        enter = j;
                        if (degenerate > _degenerateLimit)
                        {
                            break;
                        }
                        best = _tableau[_rows, j];
                    }
                }
                if (enter < 0)
                {
                    return SolveStatus.Solved;
                }

                // Ratio test; ties go to the lowest basic column
                int leave = -1;
                double ratio = double.MaxValue;
                for (int i = 0; i < _rows; i++)
                {
                    double a = _tableau[i, enter];
                    if (a > _pivotTolerance)
                    {
                        double r = Math.Max(0, _tableau[i, _rhsColumn]) / a;
                        if (r < ratio || (r == ratio && leave >= 0 && _basis[i] < _basis[leave]))
                        {
                            ratio = r;
                            leave = i;
                        }
                    }
                }
                if (leave < 0)
                {
                    return SolveStatus.Unbounded;
                }
                degenerate = ratio == 0 ? degenerate + 1 : 0;
                Pivot(leave, enter);
            }
            return SolveStatus.Error;
        }

        private void Pivot(int row, int column)
        {
            double pivot = _tableau[row, column];
            for (int j = 0; j <= _rhsColumn; j++)
            {
                _tableau[row, j] /= pivot;
            }
            _tableau[row, column] = 1.0;
            for (int i = 0; i <= _rows; i++)
            {
                if (i != row)
                {
                    double factor = _tableau[i, column];
                    if (factor != 0)
                    {
                        for (int j = 0; j <= _rhsColumn; j++)
                        {
                            _tableau[i, j] -= factor * _tableau[row, j];
                        }
                        _tableau[i, column] = 0;
                    }
                }
            }
            _basis[row] = column;
        }
    }
}

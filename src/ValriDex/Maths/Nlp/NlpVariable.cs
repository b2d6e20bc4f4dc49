using System;
using BelneLia.Ethylene.Maths.Xlp;
using System.Globalization;
namespace BelneLia.Ethylene.Maths.Nlp
{
    /// <summary>
    ///     A variable of an NLP equation set (including its rules). Its current value can be retrieved with the VariableValue method.
    /// </summary>
    public class NlpVariable : NlpBase
    {
        #region Member Variables
        private double _minimum;
        private double _maximum;
        private double _default;
        private double _typical;
        private double _scaling = 1.0;

        private NlpVariableDictionary _softMaximumVariable;
        private NlpVariableDictionary _softMinimumVariable;
        private NlpEquationDictionary _softEquations;
        private NlpEquationSet _equationSet;
        private XlpVariable _variablePtr;
        private NlpBase _definedBy;
        private NlpVariableType _isFixed;
        #endregion
        /// <summary>
        /// Gets/Sets the new name of this variable
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    if (_variablePtr != null)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, BelneLia.Ethylene.Furnace.Properties.Resources.VariableCannotBeRenamed, _name));
                    }
                    _name = value;
                    _equationSet.Variables.Renamed(this);
                    foreach (NlpDictionary collection in _equationSet.Collections.Values)
                    {
                        collection.Renamed(this);
                    }
                }
            }
        }
        /// <summary>
        /// Defined in this variable definition included (non-linear) z type. The value is null if not
        /// </summary>
        public NlpBase DefinedBy { get { return _definedBy; } }
        internal void SetDefinedBy(NlpBase definedBy) { _definedBy = definedBy; }
        /// <summary>
        /// The 'typical/starting' value for the variable. It is only really used to calculate the variables default scaling value
        /// </summary>
        public double Typical
        {
            get { return _typical; }
            set { _typical = value; }
        }
        /// <summary>
        /// The lower limit for the (unscaled) variable
        /// </summary>
        public double Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }
        /// <summary>
        /// The upper limit for the (unscaled) variable
        /// </summary>
        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }
        /// <summary>
        /// Provides access to the Type of variable (For instance ZTerm). Normal variables have a do not care type.
        /// </summary>
        public NlpVariableType Type
        {
            get { return _isFixed; }
            set { _isFixed = value; }
        }
        /// <summary>
        /// The lower limit of the variable after its scaling by its <see cref="Scaling"/> factor. It takes the value -1.0e20 if the variable does not have a minimum limit.
        /// </summary>
        public double ScaledMinimum { get { return _minimum <= -1.0e20 ? -1.0e20 : Math.Max(-1.0e20, _minimum / _scaling); } }
        /// <summary>
        /// The upper limit of the variable after its scaling by its <see cref="Scaling"/> factor. It takes the value 1.0e20 if the variable does not have a maximum limit.
        /// </summary>
        public double ScaledMaximum { get { return _maximum >= 1.0e20 ? 1.0e20 : Math.Min(1.0e20, _maximum / _scaling); } }
        /// <summary>
        /// The value that the variable is divided by for optimisation purposes. It may be set with the SetScale method
        /// </summary>
        public double Scaling { get { return _scaling; } }
        /// <summary>
        /// The default value of the variable. If set as the variable's default value, the typical value will also be set to this value
        /// </summary>
        public double Default
        {
            get { return _default; }
            set
            {
                //Setting the default also sets the typical value (if applicable) to be the same.
                if (_default == _typical)
                {
                    _typical = value;
                }
                _default = value;
            }
        }
        /// <summary>
        /// The default value (of the variable) after scaling (By <see cref="Scaling"/>)
        /// </summary>
        public double ScaledDefault { get { return _default / _scaling; } }
        /// <summary>
        /// The penalised but attainable minimum variable value (if it was set)
        /// </summary>
        public NlpVariableDictionary SoftMinimum { get { return _softMinimumVariable; } }
        /// <summary>
        /// The penalised but attainable maximum variable value (if it was set)
        /// </summary>
        public NlpVariableDictionary SoftMaximum { get { return _softMaximumVariable; } }
        /// <summary>
        /// The equations associated with this variable. Most likely the soft bounding equations.
        /// </summary>
        public NlpEquationDictionary SoftEquations { get { return _softEquations; } }
        /// <summary>
        /// True of a minimum limit was set for the unscaled value of the variable
        /// </summary>
        public bool IsMinimumBound { get { return _minimum > -1.0e20; } }
        /// <summary>
        /// True of a maximum limit was set for the unscaled value of the variable
        /// </summary>
        public bool IsMaximumBound { get { return _maximum < 1.0e20; } }
        /// <summary>
        /// The enclosing equation set to which this variable belongs
        /// </summary>
        public NlpEquationSet EquationSet { get { return _equationSet; } }
        internal XlpVariable Pointer { get { return _variablePtr; } set { _variablePtr = value; } }
        internal NlpVariable(NlpEquationSet equationSet, string lPVariableName, double minimum, double maximum, double defaultValue, double typical)
        {
            _equationSet = equationSet;
            _name = lPVariableName;
            _minimum = minimum;
            _maximum = maximum;
            _default = defaultValue;
            _typical = typical;
        }
        internal void BeginBuild()
        {
            if (_softMaximumVariable != null)
            {
                _softMaximumVariable.Clear();
            }
            if (_softMinimumVariable != null)
            {
                _softMinimumVariable.Clear();
            }
            if (_softEquations != null)
            {
                _softEquations.Clear();
            }
        }
        /// <summary>
        /// Sets the scaling of the variable based on the defined mode
        /// </summary>
        /// <param name="scaleMode">The scaling mode to be applied to the variable</param>
        public void SetScale(ScalingMode scaleMode)
        {
            if (_default == 0.0 || scaleMode == ScalingMode.None)
            {
                _scaling = 1.0;
                return;
            }
            if (scaleMode == ScalingMode.Exact)
            {
                _scaling = _typical;
                return;
            }
            _scaling = Math.Pow(10.0, Math.Floor(Math.Log10(Math.Abs(_typical))));
        }
        /// <summary>
        /// Provides the current value of this variable when the LP model has been solved by the specified (XlpSolver) solver
        /// </summary>
        /// <param name="solver">An XlpSolver solver that has been used to solve the model</param>
        public double VariableValue(XlpSolver solver)
        {
            if (solver == null)
            {
                return double.NaN;
            }
            if (_variablePtr == null)
            {
                return double.NaN;
            }
            return _scaling * XlpSolver.VariableValue(_variablePtr);
        }
        /// <summary>
        /// The penalty for breaking any rules derived from defining soft bounds (Minimum or Maximum). If neither soft minimum nor soft maximum have been set this method returns 0.
        /// </summary>
        /// <param name="solver">The XlpSolver used to solve the model</param>
        /// <returns></returns>
        public double VariablePenaltyValue(XlpSolver solver)
        {
            double penalty = 0.0;
            if (_softMaximumVariable != null)
            {
                foreach (NlpVariable variable in _softMaximumVariable.Values)
                {
                    penalty += variable.VariableValue(solver);
                }
            }
            if (_softMinimumVariable != null && penalty == 0.0)
            {
                foreach (NlpVariable variable in _softMinimumVariable.Values)
                {
                    penalty -= variable.VariableValue(solver);
                }
            }
            return penalty;
        }


        #region AddMaximum
        #region Private Versions
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="maxVariable">The maximum value for the variable with this variable. Has priority over the fixed maximum</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        private NlpVariable AddMaximum(double maximum, NlpVariable maxVariable, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            NlpEquation maxDummy;
            return AddMaximum(maximum, maxVariable, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode, out maxDummy);

        }
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="maxVariable">The maximum value for the variable with this variable. Has priority over the fixed maximum</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        private NlpVariable AddMaximum(double maximum, NlpVariable maxVariable, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode, out NlpEquation equation)
        {
            equation = null;
            if (penaltyEquation == null)
            {
                throw new ArgumentNullException("penaltyEquation");
            }
            if (mode == PenaltyMode.None)
            {
                return this;
            }
            object equOrVarTag = _equationSet.PropogateTags ? this.Tag : null;

            if (_softMaximumVariable == null)
            {
                _softMaximumVariable = new NlpVariableDictionary();
            }
            NlpVariable maxPenaltyVariable = _equationSet.CreateVariable(Name + "Max" + (_softMaximumVariable.Count + 1).ToString(CultureInfo.InvariantCulture), 0.0, 1.0e20, 0.0, this.Typical);
            maxPenaltyVariable.Tag = equOrVarTag;
            equation = _equationSet.CreateEquation(maxPenaltyVariable.Name, NlpEquationType.GreaterOrEqual, maximum);
            equation.Tag = equOrVarTag;
            if (_softEquations == null)
            {
                _softEquations = new NlpEquationDictionary();
            }
            _softEquations.Add(equation);
            equation.AddTerm(1.0, new NlpVariable[]{this});
            if (maxVariable != null)
            {
                equation.AddTerm(-1.0, new NlpVariable[]{maxVariable});
            }
            switch (deviation)
            {
                case PenaltyDeviation.Absolute:
                default:
                    equation.AddTerm(-1.0, new NlpVariable[]{maxPenaltyVariable});
                    break;
                case PenaltyDeviation.FractionalLimit:
                    if (maxVariable != null)
                    {
                        equation.AddTerm(-1.0, new NlpVariable[]{maxVariable, maxPenaltyVariable});
                        break;
                    }
                    equation.AddTerm(-maximum, new NlpVariable[]{maxPenaltyVariable});
                    break;
                case PenaltyDeviation.FractionalValue:
                    equation.AddTerm(-1.0, new NlpVariable[]{this, maxPenaltyVariable});
                    break;
            }
            if (mode == PenaltyMode.Linear)
            {
                if (penaltyVariable == null)
                {
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{maxPenaltyVariable});
                }
                else
                {
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, maxPenaltyVariable});
                }
            }
            else if (penaltyVariable == null)
            {
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{maxPenaltyVariable, maxPenaltyVariable});
            }
            else
            {
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, maxPenaltyVariable, maxPenaltyVariable});
            }
            _softMaximumVariable.Add(maxPenaltyVariable);
            return this;
        }
        #endregion
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        public NlpVariable AddMaximum(double maximum, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMaximum(maximum, null, relativePenalty, null, deviation, penaltyEquation, mode);
        }
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <param name="maxEquation">The nlp equation that defines the entire penality function for 
        /// this variable. </param>
        /// <returns></returns>
        public NlpVariable AddMaximum(double maximum, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode, out NlpEquation maxEquation)
        {
            return AddMaximum(maximum, null, relativePenalty, null, deviation, penaltyEquation, mode, out maxEquation);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        public NlpVariable AddMaximum(NlpVariable maximum, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMaximum(0.0, maximum, relativePenalty, null, deviation, penaltyEquation, mode);
        }
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        public NlpVariable AddMaximum(double maximum, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMaximum(maximum, null, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode);
        }
       /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="maximum">The maximum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        public NlpVariable AddMaximum(NlpVariable maximum, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMaximum(0.0, maximum, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode);
        }
        #endregion
        #region AddMinimum
        #region Private versions
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="minVariable">The minimum value for the variable with this variable. Has priority over the fixed minimum</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        private NlpVariable AddMinimum(double minimum, NlpVariable minVariable, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            NlpEquation minDummy;
            return AddMinimum(minimum, minVariable, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode, out minDummy);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="minVariable">The minimum value for the variable with this variable. Has priority over the fixed minimum</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        private NlpVariable AddMinimum(double minimum, NlpVariable minVariable, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode, out NlpEquation equation)
        {
            equation = null;
            if (penaltyEquation == null)
            {
                throw new ArgumentNullException("penaltyEquation");
            }
            if (mode == PenaltyMode.None)
            {
                return this;
            }
            if (_softMinimumVariable == null)
            {
                _softMinimumVariable = new NlpVariableDictionary();
            }
            object equOrVarTag = _equationSet.PropogateTags ? this.Tag : null;
            NlpVariable minPenaltyVariable = _equationSet.CreateVariable(Name + "Min" + (_softMinimumVariable.Count + 1).ToString(CultureInfo.InvariantCulture), 0.0, 1.0e20, 0.0, this.Typical);
            minPenaltyVariable.Tag = equOrVarTag;
            equation = _equationSet.CreateEquation(minPenaltyVariable.Name, NlpEquationType.LessOrEqual, minimum);
            equation.Tag = equOrVarTag;
            if (_softEquations == null)
            {
                _softEquations = new NlpEquationDictionary();
            }
            _softEquations.Add(equation);
            equation.AddTerm(1.0, new NlpVariable[]{this});
            if (minVariable != null)
            {
                equation.AddTerm(-1.0, new NlpVariable[]{minVariable});
            }
            switch (deviation)
            {
                case PenaltyDeviation.Absolute:
                default:
                    equation.AddTerm(1.0, new NlpVariable[]{minPenaltyVariable});
                    break;
                case PenaltyDeviation.FractionalLimit:
                    if (minVariable != null)
                    {
                        equation.AddTerm(1.0, new NlpVariable[]{minVariable, minPenaltyVariable});
                        break;
                    }
                    equation.AddTerm(minimum, new NlpVariable[]{minPenaltyVariable});
                    break;
                case PenaltyDeviation.FractionalValue:
                    equation.AddTerm(1.0, new NlpVariable[]{this, minPenaltyVariable});
                    break;
            }
            if (mode == PenaltyMode.Linear)
            {
                if (penaltyVariable == null)
                {
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{minPenaltyVariable});
                }
                else
                {
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, minPenaltyVariable});
                }
            }
            else if (penaltyVariable == null)
            {
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{minPenaltyVariable, minPenaltyVariable});
            }
            else
            {
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, minPenaltyVariable, minPenaltyVariable});
            }
            _softMinimumVariable.Add(minPenaltyVariable);
            return this;
        }
        #endregion
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        public NlpVariable AddMinimum(double minimum, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMinimum(minimum, null, relativePenalty, null, deviation, penaltyEquation, mode);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <param name="minEquation">The nlp equation that defines the entire penality function for 
        /// this variable.</param>
        /// <returns></returns>
        public NlpVariable AddMinimum(double minimum, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode, out NlpEquation minEquation)
        {
            return AddMinimum(minimum, null, relativePenalty, null, deviation, penaltyEquation, mode, out minEquation);
        }
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        public NlpVariable AddMinimum(NlpVariable minimum, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMinimum(0.0, minimum, relativePenalty, null, deviation, penaltyEquation, mode);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        public NlpVariable AddMinimum(double minimum, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMinimum(minimum, null, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value exceeds this limit a penalty will be incurred.
        /// </summary>
        /// <param name="minimum">The minimum value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        public NlpVariable AddMinimum(NlpVariable minimum, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddMinimum(0.0, minimum, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode);
        }
        #endregion
        #region AddEqual
        #region Private versions
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value strays from the limit a penalty will be incurred.
        /// </summary>
        /// <param name="equal">The target value for this variable</param>
        /// <param name="equalVariable">The target value for the variable with this variable. Has priority over the fixed target</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        private NlpVariable AddEqual(double equal, NlpVariable equalVariable, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            if (penaltyEquation == null)
            {
                throw new ArgumentNullException("penaltyEquation");
            }
            if (mode == PenaltyMode.None)
            {
                return this;
            }
            object equOrVarTag = _equationSet.PropogateTags ? this.Tag : null;

            if (_softMinimumVariable == null)
            {
                _softMinimumVariable = new NlpVariableDictionary();
            }
            NlpVariable minPenaltyVariable = _equationSet.CreateVariable(Name + "Min" + (_softMinimumVariable.Count + 1).ToString(CultureInfo.InvariantCulture), 0.0, 1.0e20, 0.0, this.Typical);
            minPenaltyVariable.Tag = equOrVarTag;
            if (_softMaximumVariable == null)
            {
                _softMaximumVariable = new NlpVariableDictionary();
            }
            NlpVariable maxPenaltyVariable = _equationSet.CreateVariable(Name + "Max" + (_softMaximumVariable.Count + 1).ToString(CultureInfo.InvariantCulture), 0.0, 1.0e20, 0.0, this.Typical);
            maxPenaltyVariable.Tag = equOrVarTag;
            NlpEquation equation1 = _equationSet.CreateEquation(maxPenaltyVariable.Name, NlpEquationType.Equal, equal);
            equation1.Tag = equOrVarTag;
            if (_softEquations == null)
            {
                _softEquations = new NlpEquationDictionary();
            }
            _softEquations.Add(equation1);
            equation1.AddTerm(1.0, new NlpVariable[]{this});
            if (equalVariable != null)
            {
                equation1.AddTerm(-1.0, new NlpVariable[]{equalVariable});
            }
            switch (deviation)
            {
                case PenaltyDeviation.Absolute:
                default:
                    equation1.AddTerm(1.0, new NlpVariable[]{minPenaltyVariable});
                    equation1.AddTerm(-1.0, new NlpVariable[]{maxPenaltyVariable});
                    break;
                case PenaltyDeviation.FractionalLimit:
                    if (equalVariable != null)
                    {
                        equation1.AddTerm(1.0, new NlpVariable[]{equalVariable, minPenaltyVariable});
                    }
                    else
                    {
                        equation1.AddTerm(equal, new NlpVariable[]{minPenaltyVariable});
                    }
                    if (equalVariable != null)
                    {
                        equation1.AddTerm(-1.0, new NlpVariable[]{equalVariable, maxPenaltyVariable});
                        break;
                    }
                    equation1.AddTerm(-equal, new NlpVariable[]{maxPenaltyVariable});
                    break;
                case PenaltyDeviation.FractionalValue:
                    equation1.AddTerm(1.0, new NlpVariable[]{this, minPenaltyVariable});
                    equation1.AddTerm(-1.0, new NlpVariable[]{this, maxPenaltyVariable});
                    break;
            }
            if (mode == PenaltyMode.Linear)
            {
                if (penaltyVariable == null)
                {
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{minPenaltyVariable});
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{maxPenaltyVariable});
                }
                else
                {
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, minPenaltyVariable});
                    penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, maxPenaltyVariable});
                }
            }
            else if (penaltyVariable == null)
            {
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{minPenaltyVariable, minPenaltyVariable});
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{maxPenaltyVariable, maxPenaltyVariable});
            }
            else
            {
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, minPenaltyVariable, minPenaltyVariable});
                penaltyEquation.AddTerm(relativePenalty, new NlpVariable[]{penaltyVariable, maxPenaltyVariable, maxPenaltyVariable});
            }
            _softMinimumVariable.Add(minPenaltyVariable);
            _softMaximumVariable.Add(maxPenaltyVariable);
            return this;
        }
        #endregion
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value strays from this limit a penalty will be incurred.
        /// </summary>
        /// <param name="equal">The target value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        public NlpVariable AddEqual(double equal, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddEqual(equal, null, relativePenalty, null, deviation, penaltyEquation, mode);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value strays from this limit a penalty will be incurred.
        /// </summary>
        /// <param name="equal">The target value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        /// <returns></returns>
        public NlpVariable AddEqual(NlpVariable equal, double relativePenalty, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddEqual(0.0, equal, relativePenalty, null, deviation, penaltyEquation, mode);
        }

        /// <summary>
        /// Defines a soft limit on the variable. If the variable value strays from this limit a penalty will be incurred.
        /// </summary>
        /// <param name="equal">The target value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        public NlpVariable AddEqual(double equal, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddEqual(equal, null, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode);
        }
        /// <summary>
        /// Defines a soft limit on the variable. If the variable value strays from this limit a penalty will be incurred.
        /// </summary>
        /// <param name="equal">The target value for this variable</param>
        /// <param name="relativePenalty">The penalty incurred for unit deviation from the limit</param>
        /// <param name="penaltyVariable">The penalty incurred for unit deviation from the limit</param>
        /// <param name="deviation">Defines the mode used to calculate the deviation from the limit</param>
        /// <param name="penaltyEquation">The equation used to define the penalties that will be incurred for breaking the rules.</param>
        /// <param name="mode">The method used to calculate the actual penalty to be incurred</param>
        public NlpVariable AddEqual(NlpVariable equal, double relativePenalty, NlpVariable penaltyVariable, PenaltyDeviation deviation, NlpEquation penaltyEquation, PenaltyMode mode)
        {
            return AddEqual(0.0, equal, relativePenalty, penaltyVariable, deviation, penaltyEquation, mode);
        }
        #endregion

        /// <summary>
        /// Provides the text defining this variable (Name, Minimum, Maximum, Default, Scaling) as [name]\t[value]\t[value]\t[value]\t[value]
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}\t{1:G4}\t{2:G4}\t{3:G4}\t{4:G4}", _name, _minimum, _maximum, _default, _scaling);
        }
        /// <summary>
        /// Gets all the equations that use this variable 
        /// </summary>
        public NlpEquationDictionary GetUsedIn()
        {
            NlpEquationDictionary result = new NlpEquationDictionary();
            foreach (NlpEquation equation in _equationSet.Equations.Values)
            {
                foreach (NlpEquationTerm term in equation.Terms)
                {
                    bool flag = false;
                    for (int i = 0; i < term.Count; i++)
                    {
                        if (term[i] == this)
                        {
                            result.Add(equation);
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        break;
                    }
                }
            }
            return result;
        }
    }
}

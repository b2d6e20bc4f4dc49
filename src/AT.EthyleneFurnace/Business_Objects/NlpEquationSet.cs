namespace BelneLia.Ethylene.Maths.Nlp
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;

   using BelneLia.Common.Library;
   using BelneLia.Ethylene.Furnace;
   using BelneLia.Ethylene.Furnace.Properties;

   public class NlpEquationSet
   {
      #region Public constants
      public const string SoftMaximumSuffix = "Max";
      public const string SoftMinimumSuffix = "Min";
      public const string TearSuffix        = "Tear";

      public const double LimitMinimum = -1.0e20;
      public const double LimitMaximum =  1.0e20;
      #endregion

      #region Public properties
      private static NlpVariable _undefined = new NlpVariable(
                                                 null, "Undefined", double.NaN, double.NaN, double.NaN, double.NaN);
      public static NlpVariable UndefinedVariable
      {
         get
         {
            return NlpEquationSet._undefined;
         }
      }
      #endregion

      #region Public members
      private NlpVariableDictionary _variables;
      private NlpEquationDictionary _equations;
      private NlpCollectionDictionary _collections;
      #endregion

      #region Public methods
      public NlpEquationSet()
      {
         _variables    = new NlpVariableDictionary();
         _equations    = new NlpEquationDictionary();
         _collections = new NlpCollectionDictionary();
      }

      public NlpVariableDictionary Variables
      {
         get
         {
            return _variables;
         }
      }

      public bool PropogateTags { get; set; }

      public NlpEquationDictionary Equations
      {
         get
         {
            return _equations;
         }
      }

      public NlpCollectionDictionary Collections
      {
         get
         {
             return this._collections;
         }
      }
      #endregion

      #region Build members
      private BuildMode _buildMode;
      public BuildMode BuildMode
      {
         get
         {
            return _buildMode;
         }
      }

      private int _buildCount;
      public int BuildCount
      {
         get
         {
            return _buildCount;
         }
      }
      #endregion

      #region Build methods

      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public void BeginBuild()
      {
         if (_buildMode == BuildMode.Empty)
         {
            _buildMode = BuildMode.Building;
         }
         else if (_buildMode == BuildMode.Built)
         {
            _buildMode = BuildMode.Reusing;
         }
         else
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         foreach (NlpVariable variable in _variables.Values)
         {
            variable.BeginBuild();
         }

         _buildCount++;
      }

      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public void EndBuild()
      {
         if (_buildMode == BuildMode.Building || _buildMode == BuildMode.Reusing)
         {
            _buildMode = BuildMode.Built;
         }
         else
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }
      }

      public void ResetTerms()
      {
         foreach (NlpEquation equation in _equations.Values)
         {
            foreach (NlpEquationTerm term in equation.Terms)
            {
               term.Coefficient = 0.0;
            }
         }
      }

      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public NlpEquation CreateEquation(
         string           equationName,
         NlpEquationType type,
         double           leftHandSide)
      {
         NlpEquation equation;

         if (_buildMode == BuildMode.Building)
         {
            // we are building - create a new equation
            equation = new NlpEquation(this, equationName, type, leftHandSide);
            _equations.Add(equation);
         }
         else if (_buildMode == BuildMode.Reusing)
         {
            // we are re-building - reuse the existing equation - the structure is presumed constant
            equation = _equations.Get(equationName);
            if (equation.Type != type)
            {
               throw new ArgumentException(Resources.MismatchedEquationType, "type");
            }
            equation.LeftHandSide = leftHandSide;
         }
         else
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         return equation;
      }

      public NlpVariable CreateVariable(
         string  variableName,
         double  minimum,
         double  maximum,
         double  defaultValue)
      {
         return this.CreateVariable(variableName, minimum, maximum, defaultValue, defaultValue);
      }

      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public NlpVariable CreateVariable(
         string  variableName,
         double  minimum,
         double  maximum,
         double  defaultValue,
         double  typicalValue)
      {
         NlpVariable variable;

         if (_buildMode == BuildMode.Building)
         {
            // we are building - create a new variable
            variable = new NlpVariable(this, variableName, minimum, maximum, defaultValue, typicalValue);
            _variables.Add(variable);
         }
         else if (_buildMode == BuildMode.Reusing)
         {
            // we are re-building - reuse the existing variable - presumed same type
            variable = _variables.Get(variableName);
            variable.Minimum = minimum;
            variable.Maximum = maximum;
            variable.Default  = double.IsNaN(defaultValue) ? (minimum + maximum) / 2.0 : defaultValue;
            variable.Typical = typicalValue;
         }
         else
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         return variable;
      }

      public NlpDictionary CreateCollection(
         string name, NlpDictionary.TransferDirection direction
         )
      {
         NlpDictionary collection = new NlpDictionary(name, direction);
         this._collections.Add(name, collection);
         return collection;
      }

      // this binds two variables together (to within a tear penalty) and adds the penalty to the
      // equation given
      public void AddTornEquality(
         double       factor1,
         string       variable1Name,
         double       factor2,
         string       variable2Name,
         string       tearName,
         double       relativePenalty,
         NlpEquation  penaltyEquation)
      {
         NlpVariable variable1 = _variables.Get(variable1Name);
         NlpVariable variable2 = _variables.Get(variable2Name);

         this.AddTornEquality(factor1, variable1, factor2, variable2, tearName, relativePenalty, penaltyEquation);
      }

      public void AddTornEquality(
         double       factor1,
         NlpVariable  variable1,
         double       factor2,
         NlpVariable  variable2,
         string       tearName,
         double       relativePenalty,
         NlpEquation  penaltyEquation)
      {
         // validate the arguments
         if (penaltyEquation == null)
         {
            throw new ArgumentNullException("penaltyEquation");
         }

         if (variable1 == null)
         {
            throw new ArgumentNullException("variable1");
         }

         if (variable2 == null)
         {
            throw new ArgumentNullException("variable2");
         }

         // maximum deviation of the variables from each other - this means move
         // one or the other down by the maximum deviation
         NlpVariable maximumVariable = this.CreateVariable(
            tearName + TearSuffix + SoftMaximumSuffix, 0.0, LimitMaximum, 0.0, (variable1.Typical + variable2.Typical) / 2.0);

         // minimum deviation of the variables from each other - this means move
         // one or the other up by the minimum deviation
         NlpVariable minimumVariable = this.CreateVariable(
            tearName + TearSuffix + SoftMinimumSuffix, 0.0, LimitMaximum, 0.0, maximumVariable.Typical);

         // note these variables are each set to zero by default, meaning if we move
         // to nonzero on one, we must move to zero on the other so that we actually
         // reduce the distance between the variables!

         // both maxima and minima are >= 0, so turn this into an equality equation
         this.CreateEquation(tearName + TearSuffix, NlpEquationType.Equal, 0.0)
            .AddTerm(factor1,  variable1)
            .AddTerm(-factor2, variable2)
            .AddTerm(-1.0, maximumVariable)
            .AddTerm(1.0,  minimumVariable);

         // add the linear penalty on to the given equation

         // scale with the geometric mean of the typicals, but make sure this is nonzero
         double scaling = Math.Sqrt(variable1.Typical * variable2.Typical);
         if (scaling <= 0)
         {
            // if this is zero, just scale with the larger magnitude, which may still be zero
            scaling = Math.Max(Math.Abs(variable1.Typical), Math.Abs(variable2.Typical));
         }
         if (scaling <= 0)
         {
            // if all else fails, just use one
            scaling = 1.0;
         }

         penaltyEquation
            .AddTerm(relativePenalty / (scaling), maximumVariable)
            .AddTerm(relativePenalty / (scaling), minimumVariable);
      }

      public void SetScale(ScalingMode variableScaleMode, bool leaveCollectionVariablesUnscaled)
      {
         this.SetScale(variableScaleMode, leaveCollectionVariablesUnscaled, ScalingMode.None);
      }

      public void SetScale(
         ScalingMode variableScaleMode,
         bool        leaveCollectionVariablesUnscaled,
         ScalingMode equationScaleMode)
      {
         foreach (NlpVariable variable in _variables.Values)
         {
            variable.SetScale(variableScaleMode);
         }

         if (leaveCollectionVariablesUnscaled)
         {
            foreach (NlpDictionary collection in this._collections.Values)
            {
               foreach (NlpVariable variable in collection.Values)
               {
                  variable.SetScale(ScalingMode.None);
               }
            }
         }

         foreach (NlpEquation equation in _equations.Values)
         {
            equation.SetScale(equationScaleMode);
         }
      }

      [SuppressMessage(
          "Microsoft.Maintainability",
          "CA1502:AvoidExcessiveComplexity",
          Justification = "Adding additional complexity here would be counter productive to readability")]
      public void ResetSolverInformation()
      {
         // this is only needed internally by the solver - free up any internal memory, file handles, etc
         // now.
         foreach (NlpVariable variable in _variables.Values)
         {
            variable.Pointer = null;
         }

         foreach (NlpEquation equation in _equations.Values)
         {
            equation.Pointer = null;
            foreach (NlpEquationTerm term in equation.Terms)
            {
               term.Pointer = null;
            }
         }
      }
      #endregion

      #region Public methods
      private static void AddLink(NlpBase item, Report report, string hyperlinkPrefix)
      {
         if (string.IsNullOrEmpty(hyperlinkPrefix))
         {
            report.Text(item.Name);
         }
         else
         {
            report.LinkTo(item.Name, hyperlinkPrefix + item.Name);
         }
      }

      public void Check(Report report, string variableHyperlinkPrefix, string equationHyperlinkPrefix, bool includeNotExplicit)
      {
         var reportItems = new List<NlpBase>();

         // first find the variables that are not fixed, but have limits that do not bound the typical value, and
         // variables that are outside their default limits. While we are doing this, pick out variables that are fixed
         foreach (NlpVariable variable in this.Variables.Values)
         {
            if (variable.Maximum == variable.Minimum)
            {
               // this is by definition fixed
               variable.SetDefinedBy(variable);
            }
            else
            {
               // otherwise, it's not fixed by definition
               variable.SetDefinedBy(null);

               if (variable.Typical < variable.Minimum || variable.Typical > variable.Maximum)
               {
                  report.ItemBegin();
                  report.Text("Variable ");
                  AddLink(variable, report, variableHyperlinkPrefix);
                  report.Text(
                     String.Format(
                           CultureInfo.CurrentCulture,
                           " typical value {1:G4} outside limits {2:G4}-{3:G4}",
                           variable.Name,
                           variable.Typical,
                           variable.Minimum,
                           variable.Maximum));
                  report.ItemEnd();
               }
            }

            if (variable.Default < variable.Minimum || variable.Default > variable.Maximum)
            {
               report.ItemBegin();
               report.Text("Variable ");
               AddLink(variable, report, variableHyperlinkPrefix);
               report.Text(
                  String.Format(
                        CultureInfo.CurrentCulture,
                        " default {1:G4} outside limits {2:G4}-{3:G4}",
                        variable.Name,
                        variable.Default,
                        variable.Minimum,
                        variable.Maximum));
               report.ItemEnd();
            }
         }

         // from this find all the equations that do not explicitly define a variable
         foreach (NlpEquation equation in this.Equations.Values)
         {
            // objectives never define a variable
            if (equation.Type == NlpEquationType.Objective)
            {
               equation.SetDefines(NlpEquationSet.UndefinedVariable);
            }
            else
            {
               equation.SetDefines(null);
            }
         }

         // find any variables that are explicitly defined by only one equation
         foreach (NlpVariable variable in this.Variables.Values)
         {
            if (variable.DefinedBy == null)
            {
               var used = variable.GetUsedIn();
               if (used.Count == 0)
               {
                  report.ItemBegin();
                  report.Text("Variable ");
                  AddLink(variable, report, variableHyperlinkPrefix);
                  report.Text(" not used in any equations.");
                  report.ItemEnd();
               }
               else if (used.Count == 1)
               {
                  foreach (NlpEquation equation in used.Values)
                  {
                     if (equation.Defines != null)
                     {
                        // two variables explicitly defined by this equation - report back
                        report.ItemBegin();
                        report.Text("Variable ");
                        AddLink(variable, report, variableHyperlinkPrefix);
                        report.Text(" is only used in equation ");
                        AddLink(equation, report, equationHyperlinkPrefix);
                        report.Text(" but this equation already defines ");
                        AddLink(equation.Defines, report, variableHyperlinkPrefix);
                        report.Text(".");
                        report.ItemEnd();
                     }
                     else
                     {
                        // only one equation, and only one variable, defined by the equation - mark all as resolved
                        equation.SetDefines(variable);
                        variable.SetDefinedBy(equation);
                     }
                  }
               }
            }
         }

         // now go through and look for equations that only have one variable not yet defined - add these
         // in and keep looping until we can resolve no more definitions this way
         bool addedSomeDefinitions = true;
         while (addedSomeDefinitions)
         {
            addedSomeDefinitions = false;

            foreach (NlpEquation equation in this.Equations.Values)
            {
               // only need to check these here - what's special about these equations is that they must define all variables otherwise we would have not
               // been able to solve anything
               if (equation.Type == NlpEquationType.Equal && equation.Defines == null)
               {
                  NlpVariable resolvsableVariable = null;
                  bool hasSeveralUnresolved = false;

                  reportItems.Clear();

                  foreach (NlpEquationTerm term in equation.Terms)
                  {
                     if (term.Count > 0)
                     {
                        // we only care about non-constant terms in this analysis
                        for (int iv = 0; iv < term.Count; iv++)
                        {
                           NlpVariable termVariable = term[iv];
                           if (termVariable.DefinedBy != null)
                           {
                              // this is already defined - we can't resolve it by definition
                              reportItems.Add(termVariable);
                           }
                           else
                           {
                              if (resolvsableVariable == null)
                              {
                                 // this is the first unresolved variable we've seen - it's our first candidate
                                 resolvsableVariable = termVariable;
                              }
                              else if (resolvsableVariable != termVariable)
                              {
                                 // this is another variable which we haven't resolved, meaning we can't resolve this either
                                 hasSeveralUnresolved = true;
                                 break;
                              }
                           }
                        }
                     }

                     if (hasSeveralUnresolved)
                     {
                        break;
                     }
                  }

                  if (!hasSeveralUnresolved)
                  {
                     if (resolvsableVariable == null)
                     {
                        report.ItemBegin();
                        report.Text("Equation ");
                        AddLink(equation, report, equationHyperlinkPrefix);
                        report.Text(
                           " only contains variables fully-specified elsewhere.");
                        report.Break();
                        for (int ir = 0; ir < reportItems.Count; ir++)
                        {
                           if (ir > 0)
                           {
                              report.Text(", ");
                           }

                           AddLink(reportItems[ir], report, variableHyperlinkPrefix);
                           var variable = reportItems[ir] as NlpVariable;
                           if (variable != null && variable.DefinedBy is NlpEquation)
                           {
                              report.Text(" (");
                              AddLink(variable.DefinedBy, report, equationHyperlinkPrefix);
                              report.Text(")");
                           }
                        }
                        report.ItemEnd();

                        equation.SetDefines(NlpEquationSet.UndefinedVariable);
                     }
                     else
                     {
                        // only one unresolved variable - mark the equation as explicitly defining this variable
                        equation.SetDefines(resolvsableVariable);
                        resolvsableVariable.SetDefinedBy(equation);
                        addedSomeDefinitions = true;
                     }
                  }
               }
            }
         }

         // OK, we now have all the variables and equations marked up explicitly as they are, now list equations
         // not explicitly defining a variable
         if (includeNotExplicit)
         {
            reportItems.Clear();
            foreach (NlpEquation equation in this.Equations.Values)
            {
               if (equation.Defines == null)
               {
                  reportItems.Add(equation);
               }
            }

            if (reportItems.Count > 0)
            {
               report.ItemBegin();
               report.Text("Equations not explicitly defining a variable: ");
               for (int i = 0; i < reportItems.Count; i++)
               {
                  if (i > 0)
                  {
                     report.Text(", ");
                  }
                  AddLink(reportItems[i], report, equationHyperlinkPrefix);
               }
               report.ItemEnd();
            }

            // OK, now list variables not explicitly defined
            reportItems.Clear();
            foreach (NlpVariable variable in this.Variables.Values)
            {
               if (variable.DefinedBy == null)
               {
                  reportItems.Add(variable);
               }
            }

            if (reportItems.Count > 0)
            {
               report.ItemBegin();
               report.Text("Variables not explicitly defined: ");
               for (int i = 0; i < reportItems.Count; i++)
               {
                  if (i > 0)
                  {
                     report.Text(", ");
                  }
                  AddLink(reportItems[i], report, variableHyperlinkPrefix);
               }
               report.ItemEnd();
            }
         }
      }
      #endregion
   }
}

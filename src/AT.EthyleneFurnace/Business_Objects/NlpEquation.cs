/*
 * Holds one equation of a nonlinear program: a left-hand constant, a relation type and a
 * collection of terms, each a coefficient on a product, exp or other form of variables. Terms are
 * added only while the owning equation set is Building or Reusing. In Reusing mode only the
 * coefficients of terms that already exist may change, so the structure built the first time is
 * kept. SetScale derives a factor from the variables' typical values, and EquationValue multiplies
 * the solver's raw value by it. Once the solver pointer is assigned, the name can no longer
 * change.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;

   using BelneLia.Common.Library;
   using BelneLia.Ethylene.Furnace;
   using BelneLia.Ethylene.Furnace.Properties;
   using BelneLia.Ethylene.Maths.Xlp;

   public class NlpEquation : NlpBase
   {
      #region Public accessors
      /// <summary>
      /// Renaming is allowed only before a solver equation exists; afterwards it throws
      /// InvalidOperationException.
      /// </summary>
      public string Name
      {
         get
         {
            return _name;
         }
         set
         {
            if (_name != value)
            {
               // change to new name
               if (_equationPtr != null)
               {
                  throw new InvalidOperationException(
                     String.Format(CultureInfo.CurrentCulture,
                                   Resources.EquationCreatedNoRename,
                                   _name));
               }

               _name = value;
               // Renamed locates this object by reference and re-keys it under the new name. If
               // the equation is not in the dictionary yet, nothing happens. If another equation
               // already uses the new name, the Add inside Renamed throws.
               _equationSet.Equations.Renamed(this);
            }
         }
      }

      public NlpVariable Defines
      {
         get
         {
            return _defines;
         }
      }

      /// <summary>
      /// Written by NlpEquationSet.Check: null means no variable has been assigned yet.
      /// UndefinedVariable marks objectives and equations whose variables are all determined
      /// elsewhere.
      /// </summary>
      internal void SetDefines(
         NlpVariable variable)
      {
         _defines = variable;
      }

      public NlpEquationType Type
      {
         get
         {
            return _type;
         }
      }

      /// <summary>
      /// CreateEquation overwrites this when it reuses an existing equation; the type and terms
      /// stay as they were built.
      /// </summary>
      public double LeftHandSide
      {
         get
         {
            return _leftHandSide;
         }
         set
         {
            _leftHandSide = value;
         }
      }

      /// <summary>
      /// Starts at 1.0 and is changed only by SetScale.
      /// </summary>
      public double Scaling
      {
         get
         {
            return _scaling;
         }
      }

      public NlpEquationTermCollection Terms
      {
         get
         {
            return _terms;
         }
      }

      public NlpEquationSet EquationSet
      {
         get
         {
            return _equationSet;
         }
      }
      #endregion

      #region Internal accessors
      /// <summary>
      /// Solver-side handle, null until assigned and reset to null by ResetSolverInformation. While
      /// it is null, EquationValue returns NaN.
      /// </summary>
      internal XlpEquation Pointer
      {
         get
         {
            return _equationPtr;
         }
         set
         {
            _equationPtr = value;
         }
      }
      #endregion

      #region Private members
      private NlpEquationType        _type;
      private double                 _leftHandSide;
      private NlpEquationSet         _equationSet;
      private XlpEquation            _equationPtr;
      private NlpEquationTermCollection _terms = new NlpEquationTermCollection();
      private double                 _scaling = 1.0;
      private NlpVariable            _defines;
      #endregion

      #region Constructors and Destructor
      /// <summary>
      /// Internal: NlpEquationSet.CreateEquation builds equations and adds them to its Equations
      /// dictionary.
      /// </summary>
      internal NlpEquation(
         NlpEquationSet    equationSet,
         string            equationName,
         NlpEquationType   type,
         double            leftHandSide)
      {
         _equationSet  = equationSet;
         _name         = equationName;
         _type         = type;
         _leftHandSide = leftHandSide;
      }
      #endregion

      #region Public methods
      [SuppressMessage("Microsoft.Globalization", "CA1300")]
      public NlpEquation AddTermConstant(
         double coefficient)
      {
         // Terms may be changed only between BeginBuild and EndBuild.
         if (_equationSet.BuildMode != BuildMode.Building && _equationSet.BuildMode != BuildMode.Reusing)
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         // make a minor effort to not add constant terms multiple times
         foreach (NlpEquationTerm term in _terms)
         {
            // A term with no variables is the constant, so adding to it keeps a single constant
            // term. This merge is allowed in Reusing mode too.
            if (term.Count == 0)
            {
               term.Coefficient += coefficient;
               return this;
            }
         }

         // A new term changes the structure, which Reusing forbids. For example, a rebuild that
         // adds a constant the first build lacked throws here.
         if (_equationSet.BuildMode != BuildMode.Building)
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         // add as a coefficient on a variable that does not exist
         NlpEquationTerm constantTerm = new NlpEquationTerm(NlpNonLinearType.Product);
         constantTerm.Coefficient = coefficient;
         _terms.Add(constantTerm);
         return this;
      }

      public NlpEquation AddTerm(
         double                 coefficient,
         List<NlpVariable> variables)
      {
         // A null or empty list is treated as a constant term rather than an empty product.
         if (variables != null && variables.Count > 0)
         {
            return AddTerm(coefficient, variables.ToArray());
         }
         else
         {
            return AddTermConstant(coefficient);
         }
      }

      [SuppressMessage("Microsoft.Globalization", "CA1300")]
      public NlpEquation AddTerm(
         double                 coefficient,
         params NlpVariable[]  variables)
      {
         if (_equationSet.BuildMode != BuildMode.Building && _equationSet.BuildMode != BuildMode.Reusing)
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         // see if there is a matching term - if so add in the coefficient
         NlpEquationTerm foundTerm = _terms.FindTerm(variables);
         // When FindTerm returns a term, the coefficient accumulates instead of a duplicate being
         // added. For example, AddTerm(2, x) followed by a matching AddTerm(3, x) leaves one term
         // with coefficient 5.
         if (foundTerm != null)
         {
            foundTerm.Coefficient += coefficient;
         }
         else
         {
            // Only Building mode may append a term; a Reusing rebuild must match an existing term.
            if (_equationSet.BuildMode != BuildMode.Building)
            {
               throw new InvalidOperationException(Resources.EquationSetInInvalidState);
            }

            // add as a new product term
            NlpEquationTerm term = new NlpEquationTerm(NlpNonLinearType.Product);
            term.Coefficient = coefficient;
            foreach (NlpVariable variable in variables)
            {
               term.Add(variable);
            }

            _terms.Add(term);
         }

         return this;
      }

      [SuppressMessage("Microsoft.Globalization", "CA1300")]
      public NlpEquation AddExpTerm(
         double        coefficient,
         NlpVariable   variable)
      {
         if (_equationSet.BuildMode != BuildMode.Building && _equationSet.BuildMode != BuildMode.Reusing)
         {
            throw new InvalidOperationException(Resources.EquationSetInInvalidState);
         }

         // see if there is a matching term - if so, add in the coefficient
         NlpEquationTerm foundTerm = _terms.FindTerm(variable);
         // Whatever term FindTerm returns for this variable receives the coefficient. Only when
         // none is found is a new Exp term created, and only in Building mode.
         if (foundTerm != null)
         {
            foundTerm.Coefficient += coefficient;
         }
         else
         {
            if (_equationSet.BuildMode != BuildMode.Building)
            {
               throw new InvalidOperationException(Resources.EquationSetInInvalidState);
            }

            NlpEquationTerm term = new NlpEquationTerm(NlpNonLinearType.Exp);
            term.Coefficient = coefficient;
            term.Add(variable);
            _terms.Add(term);
         }

         return this;
      }

      [SuppressMessage("Microsoft.Globalization", "CA1300")]
      public string Formula
      {
         get
         {
            // An Equal equation with a zero left side, whose first term is exactly -1 times one
            // variable, is shown as an assignment. For example, 0 = -1·y + 2·x renders as "y = "
            // followed by the remaining terms.
            if (_leftHandSide         == 0.0            &&
                _type             == NlpEquationType.Equal        &&
                _terms.Count           >  0            &&
                _terms[0].Coefficient     == -1.0           &&
                _terms[0].Count             == 1)
            {
               return _terms[0][0].Name
                    + " = "
                    + _terms.ToStringExcept(_terms[0]);
            }
            else
            {
               // Otherwise the left side is printed to four significant digits, so 1234.56 prints
               // as 1235. The relation symbol and all the terms follow it.
               string r = _leftHandSide.ToString("G4", CultureInfo.CurrentCulture);
               string s;
               switch (_type)
               {
                  case NlpEquationType.Objective:
                     s = "=";
                     // Objectives show a label in place of the number, so their left-hand side
                     // never appears.
                     r = "[Objective]";
                     break;

                  case NlpEquationType.Equal:
                     s = "=";
                     break;

                  case NlpEquationType.LessOrEqual:
                     s = "<=";
                     break;

                  case NlpEquationType.GreaterOrEqual:
                     s = ">=";
                     break;

                  // Values outside the four enum members fall back to "=".
                  default:
                     s = "=";
                     break;
               }

               return r
                    + " "
                    + s
                    + " "
                    + _terms.ToString();
            }
         }
      }

      public override string ToString()
      {
         // Tab-separated name, formula and scale factor.
         return String.Format(CultureInfo.CurrentCulture, "{0}\t{1}\t{2}", _name, Formula, _scaling);
      }

      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public double EquationValue(XlpSolver solver)
      {
         // Returns NaN rather than throwing when there is no solver or no solver equation. The
         // solver is only null-checked, because the value comes from the static
         // XlpSolver.EquationValue.
         if (solver == null)
         {
            return Double.NaN;
         }

         if (_equationPtr == null)
         {
            return Double.NaN;
         }

         // With a scale of 100, a raw value of 0.5 is returned as 50.
         return _scaling * XlpSolver.EquationValue(_equationPtr);
      }

      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public void SetScale(
         ScalingMode scaleMode)
      {
         // None, or an equation with no terms, resets the factor to 1.
         if (scaleMode == ScalingMode.None || _terms.Count == 0)
         {
            _scaling = 1.0;
            return;
         }

         // The factor is the mean over all terms of |coefficient × magnitude|. Magnitude is the
         // product of the term's variables' typical values, passed through log or exp for those
         // term types. A constant term has magnitude 1, so it contributes |coefficient|. Example:
         // 2·x with typical 10 and -3·y·z with typicals 4 and 5 give (20 + 60) / 2 = 40.
         double scaling = 0.0;
         foreach (NlpEquationTerm term in _terms)
         {
            double termScaling = 1.0;
            for (int iv = 0; iv < term.Count; iv++)
            {
               termScaling *= term[iv].Typical;
            }

            // for log and exponentiation, just use the variable's values
            switch (term.Type)
            {
               case NlpNonLinearType.Log:
                  // The log of a nonpositive product has no finite value, so the smallest positive
                  // double is used instead, giving about -744.4.
                  termScaling = (termScaling <= 0.0) ? Math.Log(Double.Epsilon) : Math.Log(termScaling);
                  break;

               case NlpNonLinearType.Exp:
                  // Typical products above about 709.8 overflow Math.Exp to positive infinity.
                  termScaling = Math.Exp(termScaling);
                  break;

               default:
                  break;
            }

            scaling += Math.Abs(termScaling * term.Coefficient);
         }
         scaling /= _terms.Count;

         // Exact keeps the mean, 40 in the example above. Any other non-None mode rounds down to a
         // power of ten, so 40 becomes 10 and 0.05 becomes 0.01. A mean of 0 gives log10 of
         // -infinity and therefore a factor of 0.
         if (scaleMode == ScalingMode.Exact)
         {
            _scaling = scaling;
         }
         else
         {
            // nearest decade
            _scaling = Math.Pow(10.0, Math.Floor(Math.Log10(Math.Abs(scaling))));
         }
      }

      /// <summary>
      /// Collects each distinct variable across all terms, keyed by name, so a variable that
      /// appears in several terms is listed once.
      /// </summary>
      private NlpVariableDictionary GetUses()
      {
         NlpVariableDictionary uses = new NlpVariableDictionary();
         foreach (NlpEquationTerm term in _terms)
         {
            for (int iv = 0; iv < term.Count; iv++)
            {
               if (!uses.ContainsKey(term[iv].Name))
               {
                  uses.Add(term[iv]);
               }
            }
         }
         return uses;
      }
      #endregion
   }
}

/*
 * Turns an equation's terms into readable text and finds the term made from a given set of
 * variables. ToStringExcept walks the terms in list order, wraps Log and Exp terms in LN(...) or
 * EXP(...), and rewrites minus signs so terms join as "a + b - c"; ToString is the same call with
 * no term skipped. FindTerm matches variables regardless of order and returns the first matching
 * term, or null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelneLia.Ethylene.Maths.Nlp
{
    /// <summary>
    /// A collection or Equation Terms (of one NlpEquation)
    /// </summary>
    public class NlpEquationTermCollection : List<NlpEquationTerm>
     {
         /// <summary>
         /// Passing null skips no term, since no term in the list equals null.
         /// </summary>
         internal string ToStringExcept(NlpEquationTerm notThisTerm)
         {
             StringBuilder result = new StringBuilder();
             foreach (NlpEquationTerm term in this)
             {
                 if (term == notThisTerm)
                 {
                     continue;
                 }
                 string termValue = term.ToString();
                 switch (term.Type)
                 {
                     case NlpNonLinearType.Log:
                         termValue = "LN(" + termValue + ")";
                         break;
                     case NlpNonLinearType.Exp:
                         termValue = "EXP(" + termValue + ")";
                         break;
                 }
                 // The first term gets no separator; only a "-1*" prefix is rewritten, so "-1*x"
                 // becomes "- x" while "-2.5*x" stays as it is.
                 if (result.Length == 0)
                 {
                     if (termValue.StartsWith("-1*"))
                     {
                         result.Append("- ");
                         result.Append(termValue.Substring(3));
                         continue;
                     }
                     result.Append(termValue);
                     continue;
                 }
                 // Later terms take a spaced sign: "-2.5*y" gives " - 2.5*y", "-1*y" gives " - y",
                 // and "3*z" gives " + 3*z".
                 result.Append(" ");
                 if (termValue.StartsWith("-"))
                 {
                     result.Append("- ");
                     if (termValue.StartsWith("-1*"))
                     {
                         result.Append(termValue.Substring(3));
                         continue;
                     }
                     result.Append(termValue.Substring(1));
                     continue;
                 }
                 result.Append("+ ");
                 result.Append(termValue);
             }
             return result.ToString();
         }
         /// <summary>
         /// Provides the text defining the term (a combination of this colelction of Equation Terms)
         /// </summary>
         public override string ToString()
         {
             return ToStringExcept(null);
         }
         /// <summary>
         /// Provides the term that defines the combination of the collection of specified variables
         /// </summary>
         /// <param name="variables">A collection of variables</param>
         public NlpEquationTerm FindTerm(params NlpVariable[] variables)
         {
             foreach (NlpEquationTerm term in this)
             {
                 // Counts must match first, so an empty array matches a term with no variables.
                 if (term.Count != variables.Length)
                 {
                     continue;
                 }
                 if (term.Count == 1)
                 {
                     if (term[0] != variables[0])
                     {
                         continue;
                     }
                     return term;
                 }
                 if (term.Count == 2)
                 {
                     // Two-variable terms match in either order, so x*y matches (y, x).
                     if ((term[0] != variables[0] || term[1] != variables[1]) && (term[0] != variables[1] || term[1] != variables[0]))
                     {
                         continue;
                     }
                     return term;
                 }
                 // Each requested variable removes one copy from a copy of the term's variables,
                 // and a miss stops early, so x*x*y matches (x, y, x) but not (x, y, y).
                 List<NlpVariable> list = new List<NlpVariable>();
                 term.CopyTo(list);
                 foreach (NlpVariable variable in variables)
                 {
                     if (!list.Remove(variable))
                     {
                         break;
                     }
                 }
                 if (list.Count == 0) return term;
             }
             return null;
         }
    }
}

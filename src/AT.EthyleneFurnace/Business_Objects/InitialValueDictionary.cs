/*
 * Maps names to starting values, returning a caller's default for missing names and ignoring NaN
 * writes.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;

   public class InitialValueDictionary : Dictionary<string, double>
   {
      #region Public methods
      /// <summary>
      /// A miss returns the default without storing it, so repeated lookups leave the dictionary
      /// unchanged.
      /// </summary>
      public double Value(string name, double defaultValue)
      {
         if (ContainsKey(name))
         {
            return this[name];
         }
         else
         {
            return defaultValue;
         }
      }

      [SuppressMessage(
         "Microsoft.Maintainability",
         "CA1502:AvoidExcessiveComplexity",
         Justification = "Adding additional complexity here would be counter productive to readability")]
      public void Set(string name, double value)
      {
         // we simply ignore NaNs to allow callers to more quickly populate a number of fields with
         // minimal error checking
         if (double.IsNaN(value))
         {
            return;
         }

         // Once NaN is filtered out, this behaves like an indexer assignment: it overwrites an
         // existing entry or adds a new one. A NaN therefore never erases a value that is already
         // stored.
         if (ContainsKey(name))
         {
            this[name] = value;
         }
         else
         {
            this.Add(name, value);
         }
      }
      #endregion
   }
}

/*
 * Keeps an equation set's equations sorted by name and rejects duplicates. Add keys each equation
 * by its current Name. Get throws on an unknown name instead of returning null. Renamed and Remove
 * find an equation by reference with a linear scan of the keys, because its name may already
 * differ from its key. Both stop at the first match.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;

   using BelneLia.Ethylene.Furnace;
   using BelneLia.Ethylene.Furnace.Properties;

   public class NlpEquationDictionary : SortedDictionary<string, NlpEquation>
   {
      #region Constructors
      /// <summary>
      /// Internal, so instances come from within the assembly, such as the one each NlpEquationSet
      /// creates.
      /// </summary>
      internal NlpEquationDictionary()
      {
      }
      #endregion

      #region Public methods
      [SuppressMessage(
         "Microsoft.Design",
         "CA1062:ValidateArgumentsOfPublicMethods",
         Justification = "Argument validated before use")]
      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public NlpEquation Add(
         NlpEquation equation)
      {
         // validate the argument
         if (equation == null)
         {
            throw new ArgumentNullException("equation");
         }

         // A duplicate raises ArgumentException carrying the equation's name, checked before the
         // base Add, which would throw its own duplicate-key error.
         if (ContainsKey(equation.Name))
         {
            throw new ArgumentException(
               String.Format(
                  CultureInfo.CurrentCulture,
                  Resources.DuplicateEquation,
                  equation.Name),
               "equation");
         }

         Add(equation.Name, equation);

         return equation;
      }

      [SuppressMessage(
         "Microsoft.Usage",
         "CA2201:DoNotRaiseReservedExceptionTypes",
         Justification = "Exception string properly instantiated")]
      [SuppressMessage("Microsoft.Globalization", "CA1303")]
      public NlpEquation Get(
         string name)
      {
         NlpEquation equation;

         // A null name makes TryGetValue throw ArgumentNullException before the unknown-name
         // message is reached.
         if (TryGetValue(name, out equation))
         {
            return equation;
         }
         else
         {
            throw new ArgumentException(
               String.Format(
                     CultureInfo.CurrentCulture,
                     Resources.UnknownEquation,
                     name),
               "name");
         }
      }
      #endregion

      #region Internal methods
      [SuppressMessage(
         "Microsoft.Maintainability",
         "CA1502:AvoidExcessiveComplexity",
         Justification = "Adding additional complexity here would be counter productive to readability")]
      internal void Renamed(
         NlpEquation equation)
      {
         // The search is by reference, because the key still holds the old name while Name already
         // returns the new one. Add then files the equation under the new name.
         foreach (string existingName in Keys)
         {
            if (this[existingName] == equation)
            {
               // we've found it - change it
               Remove(existingName);
               // The collection changes during enumeration, so the method returns straight after
               // Add and the enumerator is never advanced again.
               Add(equation);
               return;
            }
         }

         // we haven't found it - presumably it's not added yet, so don't worry
      }

      [SuppressMessage(
         "Microsoft.Maintainability",
         "CA1502:AvoidExcessiveComplexity",
         Justification = "Adding additional complexity here would be counter productive to readability")]
      public void Remove(
         NlpEquation equation)
      {
         // Runs in time linear in the number of equations, and an equation not present is silently
         // ignored. Like Renamed, it returns immediately after removing the entry so the
         // enumeration is not resumed.
         foreach (string existingName in Keys)
         {
            if (this[existingName] == equation)
            {
               // we've found it - remove it
               Remove(existingName);
               return;
            }
         }
      }
      #endregion
   }
}

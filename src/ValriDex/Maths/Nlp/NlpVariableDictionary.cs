using System;
using System.Collections.Generic;
using System.Globalization;
namespace BelneLia.Ethylene.Maths.Nlp
{
    /// <summary>
    /// A sorted dictionary for the variables in an NLP Equation Set. The key is the Variable Name
    /// </summary>
     public class NlpVariableDictionary : SortedDictionary<string,NlpVariable>
    {
        /// <summary>
        /// Adds the specified variable to the dictionary. It uses the variable name as the index
        /// </summary>
        /// <param name="variable">The variable to add</param>
        public NlpVariable Add(NlpVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            if (ContainsKey(variable.Name))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, BelneLia.Ethylene.Furnace.Properties.Resources.DuplicateVariable, variable.Name), "variable");
            }
            Add(variable.Name, variable);
            return variable;
        }
        /// <summary>
        /// Gets a specified variable from the collection
        /// </summary>
        /// <param name="name">The name of the desired variable</param>
        /// <returns>A variable that is defined by the specified name</returns>
        public NlpVariable Get(string name)
        {
            NlpVariable variable;
            bool success = TryGetValue(name, out variable);

            if (success)
            {
                return variable;
            }
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, BelneLia.Ethylene.Furnace.Properties.Resources.UnknownVariable, name), "name");

        }
        /// <summary>
        /// Provides the current value of the named variable when the LP model has been solved by the specified (XlpSolver) solver
        /// </summary>
        /// <param name="solver">An XlpSolver solver that has been used to solve the model</param>
        public double Value(string name, BelneLia.Ethylene.Maths.Xlp.XlpSolver solver)
        {
            NlpVariable variable;
            bool success = TryGetValue(name, out variable);
            if (success)
            {
                return variable.VariableValue(solver);
            }
            return double.NaN;
        }
        /// <summary>
        /// Remvoes the given variable from the colelction if it exists
        /// </summary>
        /// <param name="variable"></param>
        public void Remove(NlpVariable variable)
        {
            foreach (string name in this.Keys)
            {
                if (this[name] == variable)
                {
                    this.Remove(name);
                    break;;
                }
            }
        }

        internal void Renamed(NlpVariable variable)
        {
            foreach (string name in Keys)
            {
                if (this[name] == variable)
                {
                    Remove(name);
                    Add(variable);
                    break;
                }
            }
        }
    }
}

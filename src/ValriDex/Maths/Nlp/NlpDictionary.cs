using System;
using System.Collections.Generic;
namespace BelneLia.Ethylene.Maths.Nlp
{
    /// <summary>
    /// A Dictionary of NLP Variables (NlpVariableDictionary). Where the NlpVariables are typically inputs or outputs from the LP
    /// </summary>
    public class NlpDictionary : NlpVariableDictionary
    {
        /// <summary>
        /// The direction in which the collection of variables passes data between NLP and LP. Either Input or Output
        /// </summary>
        public enum TransferDirection
        {
            Input,
            Output
        }
        private string _name;
        private object _tag;
        private TransferDirection _direction;
        private BelneLia.Ethylene.Maths.Xlp.XlpCollection _pointer;

        internal NlpDictionary(string name, TransferDirection direction)
        {
            _name = name;
            _direction = direction;
        }
        public BelneLia.Ethylene.Maths.Xlp.XlpCollection Pointer
        {
            get { return _pointer; }
            set { _pointer = value; }
        }
        /// <summary>
        /// Provides or Sets a user defined Tag for this variable type
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        /// <summary>
        /// The name of this variable type. For example "CCP"
        /// </summary>
        public string Name { get { return _name; } }
        /// <summary>
        /// The direction in which this collection exchanges information with the LP.
        /// </summary>
        public TransferDirection Direction { get { return _direction; } }
        /// <summary>
        /// Adds a new variable to this collection
        /// </summary>
        /// <param name="variable"></param>
        public new void Add(NlpVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            Add(variable.Name, variable);
        }
    }

     /// <summary>
     /// A sorted dictionary of NLP Dictionaries of NLP variables. The collection of NlpDictionaries define the variables as 
     /// well as the input and output variables for a given NLP domain (like Nova)
     /// </summary>
     public class NlpCollectionDictionary : SortedDictionary<string, NlpDictionary>
     {
         internal NlpCollectionDictionary()
         {
         }
     }
}

using System;
using System.Collections.Generic;
using BelneLia.Ethylene.Maths.Xlp;
using System.Text;
using System.Globalization;
namespace BelneLia.Ethylene.Maths.Nlp
{
     /// <summary>
     /// Defines a single term of a linear or non-linear combination of variables
     /// </summary>
     public class NlpEquationTerm
     {
         private double _coefficient;
         private NlpVariable _term;
         private List<NlpVariable> _terms;
         private XlpTerm _pointer;
         private NlpNonLinearType _type;

         /// <summary>
         /// The constant multiplier for all of the variables of the term
         /// </summary>
         public double Coefficient
         {
             get { return _coefficient; }
             set { _coefficient = value; }
         }
         public XlpTerm Pointer
         {
             get { return _pointer; }
             set { _pointer = value; }
         }
         /// <summary>
         /// Indicates the type of non-linearity that this term exhibits
         /// </summary>
         public NlpNonLinearType Type { get { return _type; } }
         internal NlpEquationTerm(NlpNonLinearType type)
         {
             _type = type;
         }
         /// <summary>
         /// The number of variables that exist within this term
         /// </summary>
         public int Count
         {
             get
             {
                 if (_terms != null)
                 {
                     return _terms.Count;
                 }
                 if (_term != null)
                 {
                     return 1;
                 }
                 return 0;
             }

         }
         /// <summary>
         /// Copies the contents of the term to the specified collection
         /// </summary>
         /// <param name="variables">List of NLP variables to copy to</param>
         public void CopyTo(List<NlpVariable> variables)
         {
             variables.Clear();
             if (_terms != null)
             {
                 variables.AddRange(_terms);
             }
             else if (_term != null)
             {
                 variables.Add(_term);
             }
         }
         /// <summary>
         /// Provides access to the individual variables of the term
         /// </summary>
         /// <param name="index">The index of the variable to obtain</param>
         public NlpVariable this[int index]
         {
             get
             {
                 if (_terms != null)
                 {
                     return _terms[index];
                 }
                 if (index == 0 && _term != null)
                 {
                     return _term;
                 }
                 throw new ArgumentOutOfRangeException("index", BelneLia.Ethylene.Furnace.Properties.Resources.IndexOutOfRange);
             }
             set
             {
                 if (value == null)
                 {
                     throw new ArgumentNullException();
                 }
                 if (_terms != null)
                 {
                     _terms[index] = value;
                     return;
                 }
                 if (index == 0)
                 {
                     _term = value;
                     return;
                 }
                 throw new ArgumentOutOfRangeException("index", BelneLia.Ethylene.Furnace.Properties.Resources.IndexOutOfRange);
             }
         }
         /// <summary>
         /// Adds a new variable to the end of the collection
         /// </summary>
         /// <param name="variable"></param>
         public void Add(NlpVariable variable)
         {
             if (_terms != null)
             {
                 _terms.Add(variable);
                 return;
             }
             if (_term == null)
             {
                 _term = variable;
                 return;
             }
             _terms = new List<NlpVariable>();
             _terms.Add(_term);
             _term = null;
             _terms.Add(variable);
         }
         /// <summary>
         /// Provides the (text) definition of this term
         /// </summary>
         public override string ToString()
         {
             StringBuilder stringBuilder = new StringBuilder();
             if (_coefficient != 1.0 || Count == 0)
             {
                 stringBuilder.Append(_coefficient.ToString("G4", CultureInfo.CurrentCulture)); 
             }
             for (int i = 0; i < Count; i++)
             {
                 if (stringBuilder.Length > 0)
                 {
                     stringBuilder.Append("*");
                 }
                 stringBuilder.Append(this[i].Name);
             }
             return stringBuilder.ToString();
         }
     }
}

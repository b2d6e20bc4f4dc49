/*
 * Relation of an equation: objective, equality, or one-sided inequality.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum NlpEquationType
   {
      Objective = 0,
      Equal = 1,
      LessOrEqual = 2,
      GreaterOrEqual = 3,
   }
}

/*
 * Three ways of measuring a penalty deviation, numbered zero to two.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum PenaltyDeviation
   {
      Absolute = 0,
      FractionalValue = 1,
      FractionalLimit = 2,
   }
}

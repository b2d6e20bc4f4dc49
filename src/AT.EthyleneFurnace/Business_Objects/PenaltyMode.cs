/*
 * Penalty shape options, numbered zero to two: none, linear or square.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum PenaltyMode
   {
      None = 0,
      Linear = 1,
      Square = 2,
   }
}

/*
 * Solver-side term forms, numbered like NlpNonLinearType: product, log, exp.
 */
namespace BelneLia.Ethylene.Maths.Xlp
{
   public enum XlpNonLinearType
   {
      Product = 0,

      Log = 1,

      Exp = 2,
   }
}

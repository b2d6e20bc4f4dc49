/*
 * Form of an equation term: product of variables, log, or exp.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum NlpNonLinearType
   {
      Product = 0,

      Log = 1,

      Exp = 2,
   }
}

/*
 * Variable classification values: automatic, free, fixed or independent.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum NlpVariableType
   {
      Automatic     = 0,
      Free          = 1,
      Fixed         = 2,
      Independent   = 3,
   }
}

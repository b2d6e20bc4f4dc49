/*
 * States an equation set passes through while it is built or rebuilt.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum BuildMode
   {
      Empty = 0,
      Building = 1,
      Built = 2,
      Reusing = 3,
   }
}

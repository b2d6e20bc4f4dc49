/*
 * Scaling choices: None gives factor 1, NearestDecade rounds down to a power of ten, and Exact
 * keeps the mean.
 */
namespace BelneLia.Ethylene.Maths.Nlp
{
   public enum ScalingMode
   {
      None = 0,
      NearestDecade = 1,
      Exact = 2,
   }
}

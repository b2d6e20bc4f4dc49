using System.Collections.Generic;

namespace BelneLia.Ethylene.Furnace
{
   /// <summary>
   /// A list of double values.
   /// </summary>
   public class CompositionCollection : List<double>
   {
   }
}

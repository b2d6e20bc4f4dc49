using System.Collections.Generic;

namespace BelneLia.Ethylene.Furnace
{
   /// <summary>
   /// A list of <see cref="InputStream"/> values.
   /// </summary>
   public class InputStreamCollection : List<InputStream>
   {
   }
}

using System.Collections.Generic;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// A list of <see cref="FurnaceInput"/> values.
    /// </summary>
    public class FurnaceInputCollection : List<FurnaceInput>
    {
    }
}

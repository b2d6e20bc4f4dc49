namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// The scheduled state of a furnace.
    /// </summary>
    public enum FurnaceState
    {
        /// <summary>Cracking.</summary>
        OnLine,
        /// <summary>Cracking at the end of its run.</summary>
        EndOfRun,
        /// <summary>Off line.</summary>
        OffLine,
        /// <summary>Hot standby.</summary>
        Standby,
        /// <summary>Not available.</summary>
        NotAvailable
    }
}

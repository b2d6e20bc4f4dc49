namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// The kind of a logged message.
    /// </summary>
    public enum MessageType
    {
        /// <summary>Every message.</summary>
        All,
        /// <summary>Debugging detail.</summary>
        Debug,
        /// <summary>Trace of values.</summary>
        Trace,
        /// <summary>Information.</summary>
        Information,
        /// <summary>A tip to the user.</summary>
        Tip,
        /// <summary>A warning.</summary>
        Warning,
        /// <summary>An error.</summary>
        Error,
        /// <summary>Optimization results.</summary>
        Optimization,
        /// <summary>A message for the screen.</summary>
        Onscreen
    }

    /// <summary>
    /// The log that the host hands to the calculation.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Logs a message of the given type.
        /// </summary>
        /// <param name="messageType">The kind of message.</param>
        /// <param name="message">The text.</param>
        void Log(MessageType messageType, string message);
    }
}

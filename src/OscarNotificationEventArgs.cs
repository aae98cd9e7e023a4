namespace System.Data.OscarClient
{
    /// <summary>
    /// A container for the arguments that are passed to the handler of an
    /// Oscar notification.
    /// </summary>
    /// <remarks>
    /// Initializes an new instance of <see cref="OscarNotificationEventArgs"/>.
    /// </remarks>
    public class OscarNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// The process id associated with this event.
        /// </summary>
        public readonly int PID;

        /// <summary>
        /// The name of the notification fired.
        /// </summary>
        public readonly string Condition;

        /// <summary>
        /// Additional information passed by the Oscar backend.
        /// </summary>
        public readonly string AdditionalInformation;

        /// <summary>
        /// Fields are read straight from the stream in a fixed order: an Int32 process id, then the
        /// condition, then the payload if readAdditional is true. When it is false, nothing more is
        /// read and AdditionalInformation is an empty string, not null.
        /// </summary>
        internal OscarNotificationEventArgs(OscarConnector innerConnector, System.IO.Stream stream, bool readAdditional)
        {
            // process id
            PID = OscarUtil.ReadInt32(stream);

            // condition
            Condition = OscarUtil.ReadString(stream, innerConnector.Encodings);

            // payload
            AdditionalInformation = readAdditional
                ? OscarUtil.ReadString(stream, innerConnector.Encodings)
                : string.Empty;
        }
    }
}

/*
 * A single shared startup state for a connection, whose authentication step sends the password to
 * the server.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System.Data.OscarClient
{
    internal sealed class OscarStartupState : OscarState
    {
        private readonly string CLASSNAME = "OscarStartupState";

        private OscarStartupState() { }

        public static readonly OscarStartupState Instance = new OscarStartupState();

        public override void Authenticate(OscarConnector innerConnector, String password)
        {
            OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Authenticate");

            new OscarPasswordPacket(password).WriteToStream(innerConnector);
            // Flushes the stream so the password packet is actually sent rather than left
            // buffered.
            innerConnector.Stream.Flush();
        }
    }
}

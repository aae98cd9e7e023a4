/*
 * Maps a numeric protocol version onto the ProtocolVersion enum, as an extension method on int.
 */
namespace System.Data.OscarClient
{
    using System.Numerics;

    internal static class OscarConverts
    {
        public static ProtocolVersion ToProtocolVersion(this int version)
        {
            switch (version)
            {
                case 0x00:
                    return ProtocolVersion.NONE;
                case 0x01:
                    return ProtocolVersion.PROTOCOL_V1;
                case 0x02:
                    return ProtocolVersion.PROTOCOL_V2;
                case 0x03:
                    return ProtocolVersion.PROTOCOL_V3;
                // Any value outside 0 to 3 falls through to PROTOCOL_V4, negatives included; for
                // example 7 yields PROTOCOL_V4.
                case 0x04:
                default:
                    return ProtocolVersion.PROTOCOL_V4;
            }
        }
    }
}

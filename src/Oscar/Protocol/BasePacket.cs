/*
 * Abstract base that keeps the stream given to its constructor and exposes it read-only through
 * the Stream property.
 */
using System.IO;

namespace System.Data.OscarClient.Oscar.Protocol
{
    internal abstract class BasePacket
    {
        public BasePacket(Stream stream)
        {
            _Stream = stream;
        }

        private readonly Stream _Stream;
        public Stream Stream
        {
            get { return _Stream; }
        }
    }
}

using System.IO;
using System.Data.OscarClient.Oscar.Protocol;

namespace System.Data.OscarClient
{
    internal sealed class OscarFlush : RequestMessages
    {
        /// <summary>
        /// Writes the contents of this message to the given stream.
        /// </summary>
        /// <param name="outputStream">
        /// The stream to write this message's content to.
        /// </param>
        protected override void WriteToStream(Stream outputStream)
        {
            //First byte is head.
            outputStream.WriteByte((byte) PackageHead.MessageFlush);
            //Next four bytes is the message length.
            OscarUtil.WriteInt32(outputStream, 4);
            //Message has no content; done.
        }
    }
}

using System.IO;
using System.Data.OscarClient.Oscar.Protocol;

namespace System.Data.OscarClient
{
    internal sealed class OscarExecute : RequestMessages
    {
        readonly string _portalName;
        readonly int _maxRows;
        public OscarExecute(string portalName, int maxRows)
        {
            _portalName = portalName;
            _maxRows = maxRows;
        }

        public string PortalName
        {
            get { return _portalName; }
        }

        public override void WriteToStream(OscarConnector connector)
        {
            var stream = connector.Stream;
            //to encapsulate DB port signal
            //the first char is the package head
            stream.WriteByte((byte) PackageHead.MessageExecute);
            //Int32 byte length,  the fix length is 4byte
            //name length + empty bit ( 1 ) + row count (4byte)
            OscarUtil.WriteInt32(stream, 4 + connector.Encodings.Backend.GetByteCount(_portalName) + 1 + 4);

            OscarUtil.WriteString(_portalName, stream, connector.Encodings);

            // The row limit is sent as written, without any range check here.
            OscarUtil.WriteInt32(stream, _maxRows);
        }
    }
}

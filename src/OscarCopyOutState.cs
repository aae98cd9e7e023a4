/*
 * Singleton protocol state for copy-out. The first ImportData call only installs a copy-out stream
 * on the mediator. Later calls pull chunks through GetCopyData, write them to that stream until a
 * null chunk arrives, then close it.
 */
namespace System.Data.OscarClient
{
    /// <summary>
    /// CopyOut 协议
    /// </summary>
    internal sealed class OscarCopyOutState : OscarState
    {
        public static readonly OscarCopyOutState Instance = new OscarCopyOutState();

        private OscarCopyOutState()
        {

        }

        public override void ImportData(OscarConnector innerConnector)
        {
            var targetStream = innerConnector.Mediator.ImportStream;
            if (targetStream == null)
            {
                innerConnector.Mediator.ImportStream = new OscarCopyOutStream(innerConnector);
                return;
            }

            for (byte[] dataBuffer; (dataBuffer = GetCopyData(innerConnector)) != null;)
            {
                targetStream.Write(dataBuffer, 0, dataBuffer.Length);
            }
            targetStream.Close();
        }

        /// <summary>
        /// 返回当前缓冲区数据
        /// </summary>
        public override byte[] GetCopyData(OscarConnector innerConnector)
        {
            // Drains pending backend responses, disposing any that are disposable; the data itself
            // is read from the mediator afterwards.
            foreach (var serverResponseObject in ProcessBackendResponsesEnum(innerConnector))
            {
                if (serverResponseObject is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            var descript = SqlStrings.LogResponseCompleted("GetCopyData", innerConnector?.Id ?? 0);
            OscarLogger.LogDebug(descript);
            innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(descript, nameof(GetCopyData));
            return innerConnector.Mediator.ReceivedCopyData;
        }
    }
}

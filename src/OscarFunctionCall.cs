using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Calls one server function by its OID (the large-object functions of OscarLOBMap): tag 'F',
	/// Int32 length of the rest (itself included), Int32 function OID, Int16 argument count, then
	/// each argument as FastpathArg.Send writes it (Int32 length, value). The server answers with
	/// a FunctionCallResponse ('V', Int32 result length or -1, result bytes) or an ErrorResponse,
	/// then ReadyForQuery.
	/// </summary>
	internal sealed class OscarFunctionCall : RequestMessages
	{
		private const byte FunctionCallTag = (byte)'F';
		private readonly int _functionOid;
		private readonly FastpathArg[] _args;

		public OscarFunctionCall(int functionOid, FastpathArg[] args)
		{
			_functionOid = functionOid;
			_args = args ?? new FastpathArg[0];
		}

		protected override void WriteToStream(Stream outputStream)
		{
			int length = 4 + 4 + 2;
			foreach (FastpathArg arg in _args)
				length += 4 + arg.SendSize();

			OscarUtil.WriteByte(outputStream, FunctionCallTag);
			OscarUtil.WriteInt32(outputStream, length);
			OscarUtil.WriteInt32(outputStream, _functionOid);
			OscarUtil.WriteInt16(outputStream, (short)_args.Length);
			foreach (FastpathArg arg in _args)
				arg.Send(outputStream);
		}
	}
}

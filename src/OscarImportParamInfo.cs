/*
 * Carries a LOB column's table OID and its one-based column position (zero-based index plus one)
 * to the converter.
 */
namespace System.Data.OscarClient
{
    internal class OscarImportParamInfo : OscarParamInfo
    {
        internal OscarImportParamInfo(int tableOid, int columnIndex)
        {
            this.tableOid = tableOid;
            this.columnIndex = (short)(columnIndex+1);
        }
    }
}

/*
 * Resolves the server-side function OID for a large-object operation from the server major
 * version, the LOB kind (BLOB, CLOB or BFILE) and an operation name. A static constructor fills a
 * three-level Hashtable once: version, then LOB kind, then name, giving the OID.
 * getFunOidByFunName walks the same three levels, and addFuncDefine is the single writer, used by
 * that setup and open to other internal code. Each version registers a different set of names, so
 * a lookup succeeds only for combinations added here.
 */
using System;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Has only static members, so the one map is shared by all callers in the application domain
	/// rather than kept per instance.
	/// </summary>
	class OscarLOBMap
	{
		// 按数据库版本和LOB对象类型存储类型操作方法集合
		private static System.Collections.Hashtable LOB_FUNC_MAP;

		// 对象操作方法常量定义
		// 对象共通方法
		public const String FUN_OPEN				    = "OPEN";
		/// <summary>
		/// The string values serve only as keys in the innermost tables, and Hashtable compares
		/// string keys by value and with case, so callers must pass these constants or identical
		/// strings.
		/// </summary>
		public const String FUN_ISOPEN				= "ISOPEN";
		public const String FUN_CLOSE				  = "CLOSE";
		public const String FUN_CREATETEMP			= "CREATETEMP";
		public const String FUN_FREETEMP			  = "FREETEMP";
		public const String FUN_FREEPERSIST			= "FREEPERSIST";
		public const String FUN_GETLENGTH			  = "GETLENGTH";
		public const String FUN_GETPRECISELENGTH	= "GETPRECISELENGTH";
		public const String FUN_READ				      = "READ";
		public const String FUN_WRITE				      = "WRITE";
		public const String FUN_ERASE				      = "ERASE";
		public const String FUN_TRIM				      = "TRIM";
		public const String FUN_INSERT				    = "INSERT";
		public const String FUN_DELETE				    = "DELETE";
		public const String FUN_INSTR				      = "INSTR";
		public const String FUN_WRITEAPPEND			  = "WRITEAPPEND";
		public const String FUN_INTERNALREAD		    = "INTERNALREAD";
		public const String FUN_GETPAGENO			    = "GETPAGENO";
		public const String FUN_GETPAGEPOS			    = "GETPAGEPOS";
		/// <summary>
		/// The two table-create names are separate keys, and the versions differ in which of them
		/// they register.
		/// </summary>
		public const String FUN_CREATE_WITH_TABLE_NAME	= "CREATE_WITH_TABLE_NAME";
		public const String FUN_CREATE_WITH_TABLE_OID	= "CREATE_WITH_TABLE_OID";
		public const String FUN_GET_CHUNKSIZE		  = "GET_CHUNKSIZE";
		public const String FUN_GET_NAME			    = "GET_NAME";
		public const String FUN_EXISTS				    = "EXISTS";

		/// <summary>
		/// The runtime runs this once, before the first access to any static member, so a lookup
		/// never sees an unfilled map; if setup throws, for example on a duplicate name, every
		/// later use of the class fails with TypeInitializationException.
		/// </summary>
		static OscarLOBMap()
		{
			initFunctionMap();
		}
		private static void initFunctionMap()
		{		
			// Outer keys are ServerMajorVersion values; a version left out here makes both
			// addFuncDefine and lookups fail for it.
			LOB_FUNC_MAP = new System.Collections.Hashtable();
			LOB_FUNC_MAP.Add(ServerMajorVersion.VERSION_69, new System.Collections.Hashtable());
			LOB_FUNC_MAP.Add(ServerMajorVersion.VERSION_56, new System.Collections.Hashtable());
            LOB_FUNC_MAP.Add(ServerMajorVersion.VERSION_57, new System.Collections.Hashtable());
			// Gives each of the three versions its own empty BLOB, CLOB and BFILE tables; this
			// must come before the addFuncDefine calls below, which index into these tables
			// without a null check.
			foreach(System.Collections.Hashtable myHt in LOB_FUNC_MAP.Values) 
			{
				myHt.Add(OscarLobType.BLOB_FUNC, new System.Collections.Hashtable());
				myHt.Add(OscarLobType.CLOB_FUNC, new System.Collections.Hashtable());
                myHt.Add(OscarLobType.BFILE_FUNC, new System.Collections.Hashtable());
			}

			// 6.9的方法映射
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_OPEN, 3015);
			// Under VERSION_69 only CLOB and BLOB entries are added, and ISOPEN, FREETEMP,
			// FREEPERSIST, TRIM, GET_CHUNKSIZE, GET_NAME and EXISTS are absent, so looking them up
			// for this version throws.
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_OPEN, 3011);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CLOSE, 3016);
			// CLOB and BLOB can share an OID, as CLOSE does with 3016, because each LOB kind has
			// its own inner table; only a name repeated within one table is rejected.
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CLOSE, 3016);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATETEMP, 3033);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATETEMP, 3021);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETLENGTH, 3034);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETLENGTH, 3022);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 3023);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 3035);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_READ, 3036);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_READ, 3024);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_WRITE, 3037);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_WRITE, 3025);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_ERASE, 3038);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_ERASE, 3026);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INSERT, 3039);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INSERT, 3027);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_DELETE, 3018);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_DELETE, 3014);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INSTR, 3042);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INSTR, 3030);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_WRITEAPPEND, 3046);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_WRITEAPPEND, 3043);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INTERNALREAD, 4308);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INTERNALREAD, 4306);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPAGENO, 4310);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPAGENO, 4310);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPAGEPOS, 4311);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPAGEPOS, 4311);
			// For VERSION_69 both table-create names reuse the CREATETEMP OIDs, 3033 for CLOB and
			// 3021 for BLOB.
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_NAME, 3033);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_NAME, 3021);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, 3033);
			addFuncDefine(ServerMajorVersion.VERSION_69, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, 3021);

			// VERSION_56 repeats the VERSION_69 OIDs except for CREATETEMP (5708, 5709), the added
			// FREETEMP (5710, 5711) and the two table-create names, so changing a shared OID means
			// editing both blocks.
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_OPEN, 3015);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_OPEN, 3011);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CLOSE, 3016);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CLOSE, 3016);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATETEMP, 5708);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATETEMP, 5709);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_FREETEMP, 5710);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_FREETEMP, 5711);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETLENGTH, 3034);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETLENGTH, 3022);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 3023);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 3035);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_READ, 3036);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_READ, 3024);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_WRITE, 3037);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_WRITE, 3025);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_ERASE, 3038);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_ERASE, 3026);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INSERT, 3039);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INSERT, 3027);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_DELETE, 3018);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_DELETE, 3014);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INSTR, 3042);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INSTR, 3030);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_WRITEAPPEND, 3046);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_WRITEAPPEND, 3043);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INTERNALREAD, 4308);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INTERNALREAD, 4306);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPAGENO, 4310);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPAGENO, 4310);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPAGEPOS, 4311);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPAGEPOS, 4311);
			// Unlike VERSION_69, the table-create names here get OIDs of their own (5715/5714 by
			// name, 5717/5716 by OID) rather than reusing CREATETEMP's.
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_NAME, 5715);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_NAME, 5714);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, 5717);
			addFuncDefine(ServerMajorVersion.VERSION_56, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, 5716);
            
			// VERSION_57 uses its own OIDs and a different set of names: it adds ISOPEN,
			// FREEPERSIST, TRIM and GET_CHUNKSIZE but has no INSERT, INTERNALREAD, GETPAGENO,
			// GETPAGEPOS or CREATE_WITH_TABLE_NAME, so those lookups throw for this version.
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_OPEN,2989);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_OPEN,2988);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_ISOPEN, 2991);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_ISOPEN, 2990);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CLOSE, 2993);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CLOSE, 2992);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATETEMP, 2983);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATETEMP, 2982);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_FREETEMP, 2987);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_FREETEMP, 2986);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_FREEPERSIST, 3006);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_FREEPERSIST, 3005);
			// Here GETLENGTH and GETPRECISELENGTH resolve to the same OIDs, 2971 for CLOB and 2970
			// for BLOB.
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETLENGTH, 2971);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETLENGTH, 2970);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 2971);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 2970);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_READ, 2977);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_READ, 2976);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_WRITE, 2962);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_WRITE, 2961);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_ERASE, 2954);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_ERASE, 2953);
			// TRIM and DELETE likewise resolve to one pair of OIDs, 2960 for CLOB and 2959 for
			// BLOB.
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_TRIM, 2960);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_TRIM, 2959);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_DELETE, 2960);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_DELETE, 2959);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_INSTR, 2974);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_INSTR, 2973);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_WRITEAPPEND, 2964);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_WRITEAPPEND, 2963);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_GET_CHUNKSIZE, 2969);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_GET_CHUNKSIZE, 2968);
			// CREATE_WITH_TABLE_OID is the only table-create name this version registers.
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.CLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, 3004);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BLOB_FUNC, OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, 3003);
			// BFILE entries exist only under VERSION_57 and cover seven names; the BFILE tables of
			// the other two versions stay empty, so any BFILE lookup there throws.
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_GET_NAME,3002);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_OPEN,2994);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_EXISTS, 3001);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_GETPRECISELENGTH, 2972);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_READ, 2978);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_ISOPEN, 2995);
			addFuncDefine(ServerMajorVersion.VERSION_57, OscarLobType.BFILE_FUNC, OscarLOBMap.FUN_CLOSE, 2996);
		}

		/// <summary>
		/// Indexes the outer table by version and the middle one by LOB kind, then adds the name
		/// with its OID. An unknown version or kind yields a null table, so the Add call throws
		/// NullReferenceException. A name already present for that pair throws ArgumentException
		/// instead of overwriting it.
		/// </summary>
		internal static void addFuncDefine(ServerMajorVersion version, OscarLobType dataType, String funName, int funOid)
		{
			((System.Collections.Hashtable)((System.Collections.Hashtable)LOB_FUNC_MAP[version])[dataType]).Add(funName, funOid);
		}

		/// <summary>
		/// Walks the same three levels and unboxes the stored int, so (VERSION_57, BLOB_FUNC,
		/// FUN_READ) gives 2976 and (VERSION_69, BLOB_FUNC, FUN_READ) gives 3024. A name not
		/// registered for that version and kind comes back from the Hashtable as null, and unboxing
		/// it throws NullReferenceException, as does an unknown version or kind.
		/// </summary>
		internal static int getFunOidByFunName(ServerMajorVersion version, OscarLobType dataType, String funName)
		{
			return (int)((System.Collections.Hashtable)((System.Collections.Hashtable)LOB_FUNC_MAP[version])[dataType])[funName];
		}
	}
}

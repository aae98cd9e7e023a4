/*
 * Holds one command parameter's name, value and Oscar type, and keeps the type in step with the
 * value until a type is set explicitly. Setting OscarDbType or DbType marks the type as set; until
 * then every Value assignment infers it again from the value's CLR type, and ResetDbType and
 * ReleaseCacheData go back to inference. DbType is not stored but mapped to and from OscarDbType,
 * so a round trip can change it: DbType.Int16 is stored as Integer and reads back as Int32.
 */
using System.Data.Common;

namespace System.Data.OscarClient
{
	/// <summary>
	/// A parameter of an <see cref="OscarCommand"/>. Its OscarDbType decides how the value is
	/// encoded; when none is given it is taken from the value's CLR type.
	/// </summary>
	public sealed class OscarParameter : DbParameter
	{
		#region Fields

		private string _parameterName = string.Empty;
		private object _value;
		/// <summary>
		/// VarChar is also what InferType gives for null, so a new parameter without a value reads
		/// as a string.
		/// </summary>
		private OscarDbType _oscarDbType = OscarDbType.VarChar;
		/// <summary>
		/// True once a type is given explicitly; from then on a new Value no longer changes the
		/// type.
		/// </summary>
		private bool _typeSet;
		private string _sourceColumn = string.Empty;

		#endregion

		#region Constructors

		public OscarParameter()
		{
		}

		public OscarParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public OscarParameter(string parameterName, OscarDbType parameterType)
			: this(parameterName, parameterType, 0, string.Empty)
		{
		}

		public OscarParameter(string parameterName, OscarDbType parameterType, int size)
			: this(parameterName, parameterType, size, string.Empty)
		{
		}

		public OscarParameter(string parameterName, OscarDbType parameterType, int size, string sourceColumn)
		{
			ParameterName = parameterName;
			OscarDbType = parameterType;
			Size = size;
			SourceColumn = sourceColumn;
		}

		public OscarParameter(string parameterName, DbType dbType, int size, string sourceColumn)
		{
			ParameterName = parameterName;
			// Goes through the DbType setter, so the type is mapped and marked as set;
			// DbType.Currency, for example, is stored as Decimal.
			DbType = dbType;
			Size = size;
			SourceColumn = sourceColumn;
		}

		#endregion

		#region Properties

		public override string ParameterName
		{
			get { return _parameterName; }
			// Null is stored as an empty string, so CleanName can index the name without a null
			// check.
			set { _parameterName = value ?? string.Empty; }
		}

		/// <summary>
		/// The name without its leading ':' or '@' marker.
		/// </summary>
		internal string CleanName
		{
			get
			{
				// Only one leading marker is removed: "@@x" gives "@x".
				if (_parameterName.Length > 0 && (_parameterName[0] == ':' || _parameterName[0] == '@'))
					return _parameterName.Substring(1);
				return _parameterName;
			}
		}

		public OscarDbType OscarDbType
		{
			get { return _oscarDbType; }
			set
			{
				_oscarDbType = value;
				_typeSet = true;
			}
		}

		public override DbType DbType
		{
			get { return ToDbType(_oscarDbType); }
			set { OscarDbType = ToOscarDbType(value); }
		}

		/// <summary>
		/// Until a type is set, each value sets the type that fits its CLR type.
		/// </summary>
		public override object Value
		{
			get { return _value; }
			set
			{
				_value = value;
				// An explicitly set type wins; otherwise a long makes BigInt and a DateTime makes
				// TimeStamp.
				if (!_typeSet)
					_oscarDbType = InferType(value);
			}
		}

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public override bool IsNullable { get; set; }

		public override int Size { get; set; }

		public override string SourceColumn
		{
			get { return _sourceColumn; }
			set { _sourceColumn = value ?? string.Empty; }
		}

		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		#endregion

		#region Methods

		public override void ResetDbType()
		{
			_typeSet = false;
			// Infers from the current value instead of simply going back to VarChar.
			_oscarDbType = InferType(_value);
		}

		/// <summary>
		/// Forgets a type that was only inferred, so the next value infers it again.
		/// </summary>
		internal void ReleaseCacheData()
		{
			if (!_typeSet)
				_oscarDbType = InferType(null);
		}

		private static OscarDbType InferType(object value)
		{
			switch (value)
			{
				// A non-empty array other than byte[] takes the type of its first element, so new
				// long[] {1, 2} gives BigInt; an empty array falls through to VarChar.
				case Array array when !(value is byte[]) && array.Length > 0: return InferType(array.GetValue(0));
				case int _:
				case short _:
				case byte _:
				// byte and sbyte widen to Integer rather than TinyInt or SmallInt.
				case sbyte _: return OscarDbType.Integer;
				case long _: return OscarDbType.BigInt;
				case float _:
				// float is sent as Double, not Real.
				case double _: return OscarDbType.Double;
				case decimal _: return OscarDbType.Decimal;
				case bool _: return OscarDbType.Boolean;
				case DateTime _:
				// A DateTime always maps to TimeStamp, even when it holds only a date.
				case OscarTimeStamp _: return OscarDbType.TimeStamp;
				case OscarTime _: return OscarDbType.Time;
				case DateTimeOffset _: return OscarDbType.TimestampTZ;
				case byte[] _: return OscarDbType.Bytea;
				default: return OscarDbType.VarChar;
			}
		}

		private static OscarDbType ToOscarDbType(DbType dbType)
		{
			switch (dbType)
			{
				case DbType.Byte:
				case DbType.SByte:
				case DbType.Int16:
				case DbType.Int32: return OscarDbType.Integer;
				case DbType.Int64: return OscarDbType.BigInt;
				case DbType.Single:
				case DbType.Double: return OscarDbType.Double;
				case DbType.Decimal:
				case DbType.Currency:
				case DbType.VarNumeric: return OscarDbType.Decimal;
				case DbType.Boolean: return OscarDbType.Boolean;
				case DbType.Date: return OscarDbType.Date;
				case DbType.Time: return OscarDbType.Time;
				case DbType.DateTime:
				case DbType.DateTime2: return OscarDbType.TimeStamp;
				case DbType.DateTimeOffset: return OscarDbType.TimestampTZ;
				case DbType.Binary: return OscarDbType.Bytea;
				case DbType.String:
				case DbType.AnsiString: return OscarDbType.VarChar;
				// Any DbType not listed, such as Guid or StringFixedLength, becomes Text rather
				// than VarChar.
				default: return OscarDbType.Text;
			}
		}

		private static DbType ToDbType(OscarDbType oscarDbType)
		{
			switch (oscarDbType)
			{
				// TinyInt reads back as Byte, but setting DbType.Byte stores Integer, so the two
				// mappings are not inverses.
				case OscarDbType.TinyInt: return DbType.Byte;
				case OscarDbType.SmallInt: return DbType.Int16;
				case OscarDbType.Integer: return DbType.Int32;
				case OscarDbType.BigInt: return DbType.Int64;
				case OscarDbType.Real:
				// LPFloat reports as Single and HPFloat as Double.
				case OscarDbType.LPFloat: return DbType.Single;
				case OscarDbType.Double:
				case OscarDbType.HPFloat: return DbType.Double;
				case OscarDbType.Decimal:
				case OscarDbType.Numeric: return DbType.Decimal;
				case OscarDbType.Boolean: return DbType.Boolean;
				case OscarDbType.Date: return DbType.Date;
				case OscarDbType.Time: return DbType.Time;
				case OscarDbType.TimeStamp: return DbType.DateTime;
				case OscarDbType.TimestampTZ:
				case OscarDbType.TimeTZ: return DbType.DateTimeOffset;
				case OscarDbType.Bytea:
				case OscarDbType.Binary:
				case OscarDbType.VarBinary:
				case OscarDbType.Blob: return DbType.Binary;
				case OscarDbType.Char: return DbType.StringFixedLength;
				// Text, VarChar, Clob, Bit and the interval types all report as String.
				default: return DbType.String;
			}
		}

		#endregion
	}
}

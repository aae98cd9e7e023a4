/*
 * Keeps the parameters a user adds to an OscarCommand in an ordered list. When the command already
 * holds server parameter descriptions, it ties each added parameter to one of them to set its
 * OscarDbType. Add(OscarParameter) is the path the other Add overloads and AddRange take, and name
 * lookups, indexers and the DbParameterCollection overrides go through IndexOf and the inner list.
 * SaveParamInfo separately turns a parameter value into a type code and a byte payload, appended
 * to two parallel lists exposed as M_bindTypes and M_binds. Clear resets the list, both bind lists
 * and the record of used descriptions together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OscarClient.Oscar;
using System.Data.Common;

namespace System.Data.OscarClient
{
	public sealed class OscarParameterCollection : DbParameterCollection, IList<OscarParameter>
	{
		#region Fields

	        private static readonly String CLASSNAME = "OscarParameterCollection";

		/// <summary>
		/// Holds the parameters in insertion order. Positions here are the ones Add compares with
		/// the server description count.
		/// </summary>
		private readonly List<OscarParameter> InternalList = new List<OscarParameter>();
		/// <summary>
		/// Holds encoded values, one per SaveParamInfo call that hit a branch, at the same index as
		/// the matching type code in m_bindTypes.
		/// </summary>
		private List<object> m_binds = new List<object>();
		private List<int> m_bindTypes = new List<int>();
		/// <summary>
		/// Holds indexes into the command's ParamInfoList already given to a parameter, so unnamed
		/// parameters take a free description. It is emptied only by Clear.
		/// </summary>
		private List<int> usedParaminfoIndex = new List<int>();

		#endregion

		#region Internal API

	        /// <summary>
	        /// Stores the command whose ParamInfoList and connector Add and SaveParamInfo consult.
	        /// </summary>
	        internal OscarParameterCollection(OscarCommand oscarCommand) 
		{
			InnerCommand = oscarCommand;
                        OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, CLASSNAME);
                }

                /// <summary>
                /// Without a command, Add skips type matching and SaveParamInfo cannot encode
                /// strings.
                /// </summary>
                internal OscarParameterCollection()
		{
                }

        	#endregion

		#region DbParameterCollection support

		public OscarParameter this[string parameterName]
		{
			// An unknown name makes IndexOf return -1, which the list indexer rejects with
			// ArgumentOutOfRangeException.
			get { return InternalList[this.IndexOf(parameterName)]; }
			set { InternalList[this.IndexOf(parameterName)] = value; }
		}

		public new OscarParameter this[int index]
		{
	        	get 
			{
	                	OscarEventLog.LogIndexerGet(LogLevel.Debug,CLASSNAME,index); 
				return InternalList[index]; 
			}
	        	set 
			{
	                	OscarEventLog.LogIndexerSet(LogLevel.Debug,CLASSNAME,index,value); 
				InternalList[index] = value; 
			}
		}


		public OscarParameter Add(OscarParameter value) 
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Add", value); 
			InternalList.Add(value);
			// A blank name or a bare ':' is stored as an empty name, which later counts as unnamed
			// when matching descriptions.
			if((value.ParameterName.Trim() == string.Empty) || (value.ParameterName.Length == 1 && value.ParameterName[0] == ':'))
			{
				value.ParameterName = "";
			}
			/*
			 * 如果存在ParamInfo信息则为OscarParameter设置OscarDbType类型
			 * 所有ParamInfo信息都按照添加顺序排序，
			 * 如果用户设置参数名与ParamInfo[i]参数一致，则设置一致。
			 * 如果用户设置参数名在ParamInfo都没有找到与之相同的,则取出
			 * ParamInfo信息中未被使用且Name为空的
			 */
			#region

			if(InnerCommand != null && InnerCommand.ParamInfoList != null)
			{
				// This resolves to the IndexOf(OscarParameter) overload, so it is the parameter's
				// position in the list just appended to, not a name lookup.
				int index = IndexOf(value);
				// A parameter beyond the number of server descriptions is taken back out of the
				// list, so Add(object) then reports -1 for it.
				if(-1 != index && index < InnerCommand.ParamInfoList.ParamNum)
				{
					// A named parameter that matches a description by name takes that
					// description's type, looked up by its type oid in the connector's mapping.
					if(!string.IsNullOrWhiteSpace(value.ParameterName) && -1 != InnerCommand.ParamInfoList.IndexOf(value.ParameterName))
					{
						index = InnerCommand.ParamInfoList.IndexOf(value.ParameterName);
						OscarBackendTypeInfo temp = InnerCommand.InnerConnector.IdToNameMappings[InnerCommand.ParamInfoList[index].TypeOid];
						// When the mapping gives null, the description is not marked used and
						// OscarDbType stays as the caller set it.
						if(temp != null)
						{
							usedParaminfoIndex.Add(index);
							value.OscarDbType = temp.OscarDbType;
						}
					}else
					{
						// Otherwise the search starts at the first description index not yet used,
						// then moves past named descriptions, stopping at the first unnamed one or
						// at the last index. Example: with three descriptions named a, empty and
						// b, and index 0 used, i goes from 0 to 1, and description 1 sets the type
						// and is marked used.
						int i = 0;
						while(usedParaminfoIndex.Contains(i))
						{
							i++;
						}
 						while(!string.IsNullOrWhiteSpace(InnerCommand.ParamInfoList[i].Name) && (i+1) < InnerCommand.ParamInfoList.ParamNum)
						{
							i++;
						}
						OscarBackendTypeInfo temp = InnerCommand.InnerConnector.IdToNameMappings[InnerCommand.ParamInfoList[i].TypeOid];
						if(temp != null)
						{
							usedParaminfoIndex.Add(i);
							value.OscarDbType = temp.OscarDbType;
						}
					}
				}else
				{
					InternalList.Remove(value);
				}
			}
			#endregion

			return value;
                }

		/// <summary>
		/// Appends one type code to m_bindTypes and one payload to m_binds for the parameter,
		/// keeping the two lists aligned by index. The branch is chosen by OscarDbType.
		/// </summary>
		internal void SaveParamInfo(OscarParameter value)
		{
			// A NULL value of any type goes as a null entry.
			if(value.Value == null || value.Value == DBNull.Value)
			{
				this.m_bindTypes.Add((int)OscarType.VARCHAR);
				this.m_binds.Add(null);
				return;
			}
			if(value.OscarDbType == OscarDbType.Integer || value.OscarDbType == OscarDbType.Integer || value.OscarDbType == OscarDbType.BigInt)
			{
				this.m_bindTypes.Add((int)OscarType.Integer);
				// Convert.ToInt64 accepts numeric and numeric-string values, and throws on values
				// it cannot convert or that exceed the long range.
				this.m_binds.Add(TypeConverterV2.ConvertLongtoBytes(Convert.ToInt64(value.Value)));
			}else if(value.OscarDbType == OscarDbType.Decimal || value.OscarDbType == OscarDbType.Double || value.OscarDbType == OscarDbType.HPFloat || value.OscarDbType == OscarDbType.LPFloat)
			{
				this.m_bindTypes.Add((int)OscarType.Integer);
				this.m_binds.Add(TypeConverterV2.ConvertDoubletoBytes(Convert.ToDouble(value.Value)));
			}else if(value.OscarDbType == OscarDbType.Text || value.OscarDbType == OscarDbType.VarChar)
			{
				// String encoding needs the connector's encodings, so this branch requires the
				// command and its connector. The value must be a string or the cast throws.
				if(this.InnerCommand != null && this.InnerCommand.InnerConnector != null)
				{
					TypeConverterV2 converter = new TypeConverterV2(this.InnerCommand.InnerConnector.Encodings);
					this.m_bindTypes.Add((int)OscarType.VARCHAR);
					this.m_binds.Add(converter.ConvertStringtoBytes((string)value.Value));
				}else
				{
					throw new InvalidOperationException("convert string need an DbCommand and DbConnection opened.");
				}
			}else if(value.OscarDbType == OscarDbType.Date)
			{
				this.m_bindTypes.Add((int)OscarType.Date);
				this.m_binds.Add(TypeConverterV2.convertDateToBytes((DateTime)value.Value));
			}else if(value.OscarDbType == OscarDbType.Time)
			{
				this.m_bindTypes.Add((int)OscarType.Time);
				this.m_binds.Add(TypeConverterV2.ConvertTimeToBytes((OscarTime)value.Value));
			}else if(value.OscarDbType == OscarDbType.TimeTZ)
			{
				this.m_bindTypes.Add((int)OscarType.TimeTZ);
				this.m_binds.Add(null);
			}else if(value.OscarDbType == OscarDbType.TimeStamp)
			{
				this.m_bindTypes.Add((int)OscarType.TimeStamp);
				// A DateTime value is used directly. Any other value is cast to OscarTimeStamp,
				// which throws if it is neither type.
				this.m_binds.Add(TypeConverterV2.convertTimestampToBytes(value.Value is DateTime dateTime ? dateTime : (OscarTimeStamp)value.Value));
			}
			else if(value.OscarDbType == OscarDbType.TimestampTZ)
			{
				this.m_bindTypes.Add((int)OscarType.TimestampTZ);
				this.m_binds.Add(null);
			}
			else if(value.OscarDbType == OscarDbType.Intervalytm)
			{
				this.m_bindTypes.Add((int)OscarType.Intervalytm);
				this.m_binds.Add(null);
			}
			else if(value.OscarDbType == OscarDbType.Intervaldts)
			{
				this.m_bindTypes.Add((int)OscarType.Intervaldts);
				this.m_binds.Add(null);
			}
			else if(value.OscarDbType == OscarDbType.Boolean)
			{
				// The value must be a bool here. A parameter type matching none of these branches
				// adds nothing to either list.
				this.m_bindTypes.Add((int)OscarType.Boolean);
				this.m_binds.Add(TypeConverterV2.ConvertBoolToBytes((bool)value.Value));
			}
		}

		public OscarParameter Add(string parameterName, object value)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Add", parameterName, value); 
			return this.Add(new OscarParameter(parameterName, value));
		}

		public OscarParameter Add(string parameterName, OscarDbType parameterType)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Add", parameterName, parameterType); 
			return this.Add(new OscarParameter(parameterName, parameterType));
		}

		public OscarParameter Add(string parameterName, DbType dbType, int size, string sourceColumn)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Add", parameterName, dbType, size, sourceColumn); 
			return this.Add(new OscarParameter(parameterName, dbType, size, sourceColumn));
		}

		public OscarParameter Add(string parameterName, OscarDbType oscardbType, int size, string sourceColumn)
		{
			return this.Add(new OscarParameter(parameterName, oscardbType, size, sourceColumn));
		}

		public OscarParameter Add(string parameterName, OscarDbType parameterType, int size)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Add", parameterName, parameterType); 
			return this.Add(new OscarParameter(parameterName, parameterType, size));
		}

		public override void RemoveAt(string parameterName)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "RemoveAt", parameterName); 
			InternalList.RemoveAt(IndexOf(parameterName));
		}

		public override bool Contains(string parameterName)
		{
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Contains", parameterName); 
			return this.IndexOf(parameterName) != -1;
		}

		public override int IndexOf(string parameterName)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "IndexOf", parameterName); 
			int index = 0, result = -1;
			if (!string.IsNullOrWhiteSpace(parameterName))
			{
				if (parameterName[0] == ':' || parameterName[0] == '@')
				{
					parameterName = parameterName.Remove(0, 1);
				}
			}
			foreach (OscarParameter value in this)
			{
				string clean = value.CleanName;

				if (clean == parameterName)
					return index;

				if (0 == string.Compare(parameterName, clean, StringComparison.InvariantCultureIgnoreCase))
				{
					result = index;
					break;
				}

				index++;
			}
			return result;
		}
		#endregion

		#region IList support

		public override bool IsReadOnly { 
			get 
			{ 
       				OscarEventLog.LogPropertyGet(LogLevel.Debug,CLASSNAME,"IsReadOnly"); 
				return false; 
			} 
		}

		public override void RemoveAt(int index)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "RemoveAt", index); 
			InternalList.RemoveAt(index);
		}

		/// <summary>
		/// Inserting, unlike Add, skips name normalization and matching against server
		/// descriptions.
		/// </summary>
		public override void Insert(int index, object value)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Insert", index, value); 
			CheckType(value);
			InternalList.Insert(index, (OscarParameter)value);
		}

		public override void Remove(object value)
		{
			CheckType(value);
			this.Remove((OscarParameter)value);
		}

		public override bool Contains(object value)
		{
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Contains", value); 
       			if(!(value is OscarParameter))
			{
				return false;
			}
			return InternalList.Contains((OscarParameter)value);
		}

		public bool TryGetValue(string parameterName, out OscarParameter parameter)
		{
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "TryGetValue", parameterName); 
			int index = IndexOf(parameterName);
			if (index != -1)
			{
				parameter = this[index];
				return true;
			}
			parameter = null;
			return false;
		}

		/// <summary>
		/// Marks the command's parameters as cleaned and releases each parameter's cached data
		/// before the list is emptied. It also resets the used-description record, so later Adds
		/// match descriptions from index 0 again.
		/// </summary>
		public override void Clear()
		{
			InnerCommand.IsParametersCleaned = true;
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Clear"); 
			// Finalise any memory allocation, cached lengths etc...
        		this.ReleaseParamCache();
			this.usedParaminfoIndex.Clear();	//清空已用的ParamInfo索引

			InternalList.Clear();

			this.m_binds.Clear();
			this.m_bindTypes.Clear();
			InnerCommand.ArrayBindCount = 0;
		}

		public override int IndexOf(object value)
		{
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "IndexOf", value); 
			CheckType(value);
			return InternalList.IndexOf((OscarParameter)value);
		}

		public override int Add(object value)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Add", value); 
			CheckType(value);
			Add((OscarParameter)value);
			// Returns the position after Add, which is -1 if Add removed the parameter.
			return this.IndexOf(value);
		}

		public override bool IsFixedSize
		{
			get
			{
       				OscarEventLog.LogPropertyGet(LogLevel.Debug,CLASSNAME,"IsFixedSize"); 
				return false;
			}
		}

		#endregion
		#region ICollection support

		public override bool IsSynchronized
		{
			get
			{
				OscarEventLog.LogPropertyGet(LogLevel.Debug,CLASSNAME,"IsSynchronized"); 
				return ((System.Collections.ICollection)InternalList).IsSynchronized;
			}
		}

		public override int Count
		{
			get
			{
        			OscarEventLog.LogPropertyGet(LogLevel.Debug,CLASSNAME,"Count"); 
				return InternalList.Count;
			}
		}

		public override void CopyTo(Array array, int index)
		{
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "CopyTo", array, index); 
			((System.Collections.ICollection)InternalList).CopyTo(array, index);
		}

		public override object SyncRoot 
		{
			get 
			{
				OscarEventLog.LogPropertyGet(LogLevel.Debug,CLASSNAME,"SyncRoot"); 
				return ((ICollection)InternalList).SyncRoot;
			}
		}
		#endregion

		#region IEnumerator Support
		public override System.Collections.IEnumerator GetEnumerator()
		{
       			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "GetEnumerator"); 
			return InternalList.GetEnumerator();
		}
		#endregion

		#region AddRange Support (not in DbParameterCollection)

		public override void AddRange(Array values)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "AddRange", values); 
			// Each element must be an OscarParameter, or the foreach cast throws
			// InvalidCastException.
			foreach (OscarParameter value in values)
			{
				this.Add(value);
			}
		}

		#endregion

		#region DbParameterCollection abstract method implementation

		protected override System.Data.Common.DbParameter GetParameter(string parameterName)
		{
			return this[parameterName];
		}

		protected override System.Data.Common.DbParameter GetParameter(int index)
		{
			return this[index];
		}

		protected override void SetParameter(string parameterName, System.Data.Common.DbParameter value)
		{
			this[parameterName] = (OscarParameter)value;
		}

		protected override void SetParameter(int index, System.Data.Common.DbParameter value)
		{
			this[index] = (OscarParameter)value;
		}

		#endregion

		#region Private API
		private void CheckType(object Object)
		{
			// Check the type as we can't do it at compile time
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "CheckType", Object); 
			// Throws InvalidCastException with a message built from the runtime type name.
			if (!(Object is OscarParameter))
			{
				throw new InvalidCastException(
						SqlStrings.TypeCastError(
							Object.GetType().Name)
				                              );
			}
		}

		#endregion

		#region IList<OscarParameter> Members

		public int IndexOf(OscarParameter item)
		{
			return InternalList.IndexOf(item);
		}

		public void Insert(int index, OscarParameter item)
		{
			InternalList.Insert(index, item);
		}

		public bool Contains(OscarParameter item)
		{
			return InternalList.Contains(item);
		}

		public bool Remove(OscarParameter item)
		{
        		OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Remove", item); 
			CheckType(item);
			return InternalList.Remove(item);
		}

		OscarParameter IList<OscarParameter>.this[int index]
		{
			get
			{
				return InternalList[index];
			}
			set
			{
				InternalList[index] = value;
			}
		}

		#endregion

		#region IEnumerable<OscarParameter> Members

		IEnumerator<OscarParameter> IEnumerable<OscarParameter>.GetEnumerator()
		{
			// List<T>.GetEnumerator returns a struct implementing IEnumerator<OscarParameter>, so
			// the 'as' conversion boxes it and does not yield null.
			return this.InternalList.GetEnumerator() as IEnumerator<OscarParameter>;
		}

		#endregion

		#region ICollection<OscarParameter> Members

		public void CopyTo(OscarParameter[] array, int arrayIndex)
		{
			InternalList.CopyTo(array, arrayIndex);
		}

		void ICollection<OscarParameter>.Add(OscarParameter item)
		{
			this.Add(item);
		}

		#endregion
		/// <summary>
		/// The setters replace the bind lists, and SaveParamInfo and Clear then work on the new
		/// lists.
		/// </summary>
		public List<object> M_binds
		{
			get { return m_binds; }
			set { m_binds = value; }
		}
		public List<int> M_bindTypes
		{
			get { return m_bindTypes; }
			set { m_bindTypes = value; }
		}
		private OscarCommand InnerCommand
		{
			get;
		}

		/// <summary>
		/// Asks every parameter to drop its cached data. Clear calls it before the list is emptied.
		/// </summary>
		internal void ReleaseParamCache()
		{
			foreach (OscarParameter p in this)
				p.ReleaseCacheData();
		}
	}
}

/*
 * Decodes a server list of parameter descriptions, which is a 16-bit count followed by that many
 * OscarParamInfo records read in order. Callers can then find an entry by position or by name.
 */
using System;
using System.Collections.Generic;
using System.Data.OscarClient.Oscar;
using System.IO;

namespace System.Data.OscarClient
{
	internal class OscarParamInfoList : IServerResponseObject
	{
		private short paramNum;
		private List<OscarParamInfo> parameterInfoList;
		public short ParamNum{
			get{return this.paramNum;}
		}

		internal List<OscarParamInfo> ParameterInfoList{
			get { return this.parameterInfoList; }
		}

		public OscarParamInfo this[int index]{
			get {return parameterInfoList[index];}
		}
		/// <summary>
		/// 由参数名获取真正的参数信息
		/// </summary>
		public OscarParamInfo getParamInfo(string name, out int index)
		{
			OscarParamInfo result = null;
			int i = 0;
			// Uses a case-sensitive, culture-aware comparison. The first matching entry wins, and
			// i is left at its position.
			for (; i < this.paramNum; i++)
			{
				OscarParamInfo paramInfo = this.parameterInfoList[i];
				if (String.Compare(paramInfo.Name, name, false) == 0)
				{
					result = paramInfo;
					break;
				}
			}
			if (result != null)
			{
				//success
				index = i;
			}
			else
			{
				//fail
				index = -1;
			}
			return result;
		}

		public OscarParamInfoList(Stream stream, Encodings encodings)
		{
			this.paramNum = OscarUtil.ReadInt16(stream);
			this.parameterInfoList = new List<OscarParamInfo>();
			for (int i = 0; i < paramNum; i++)
			{
				this.parameterInfoList.Add(new OscarParamInfo(stream,encodings));
			}
		}

		public int IndexOf(string parameterName)
		{
			int index = 0, result = -1;
			// A single leading ':' or '@' is dropped before matching, so ':id' and 'id' find the
			// same entry.
			if (parameterName[0] == ':' || parameterName[0] == '@'){
				parameterName = parameterName.Remove(0, 1);
			}
			for (int i = 0; i < this.ParamNum; i++){
				string clean = this[i].Name;

				// An exact match returns at once, while case-insensitive matches only update
				// result, so the last one seen is kept. For example, names ID and Id searched as
				// 'id' give 1.
				if (clean == parameterName)
					return index;

				if (0 == String.Compare(parameterName, clean, StringComparison.InvariantCultureIgnoreCase))
				{
					result = index;
				}

				index++;
			}
			return result;
		}

	}
}

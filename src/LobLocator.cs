/*
 * Parses a lob locator string into a hex locator plus typed fields exposed as read-only
 * properties. The whole string must first match LocatorRegex, and then each field is searched for
 * on its own. Only when the T, S, C, t and D/d fields are all present is Supported set and the
 * fields filled in. With a partial set, Locator keeps the hex prefix and Type is OTHERS. With no
 * overall match or null input, Locator is the raw input.
 */
using System;
using System.Text.RegularExpressions;

namespace System.Data.OscarClient
{
	/// <summary>
	/// The lob locator format:
	/// Locator +["," K=value]+
	/// locator must be a valid hex number string
	/// T=lob type
	/// S=data length
	/// C=chunk size
	/// t=temporary flag
	/// D or d=data value
	/// </summary>
	class LobLocator
	{
		#region constructors

		internal LobLocator(string locator)
		{
			if (locator != null)
			{
				Match match = LocatorRegex.Match(locator);
				if (match.Success)
				{
					this.Locator = match.Groups["Locator"].Value;

					Match mtype = TypeRegex.Match(locator);
					Match msize = SizeRegex.Match(locator);
					Match msize2 = ChunkSizeRegex.Match(locator);
					Match misTemp = IsTempRegex.Match(locator);
					Match mdata = DataRegex.Match(locator);

					if (mtype.Success && msize.Success && msize2.Success 
						&& misTemp.Success && mdata.Success)
					{
						this.Supported = true;

						// A lowercase d still fills Data but leaves IsOverall false. Position 0
						// cannot hold ",D=" because a match starts with a hex digit.
						if (locator.IndexOf(",D=") > 0)
							this.IsOverall = true;

						string typeStr = mtype.Groups["Type"].Value;
						// Only exact strings count, so "01" maps to OTHERS.
						this.Type = typeStr == "0"
							? LobTypes.SLOB
							: typeStr == "1"
							? LobTypes.BLOB
							: typeStr == "2"
							? LobTypes.CLOB
							: LobTypes.OTHERS;

                        long size;
                        // A digit run too long for a long fails TryParse and gives 0.
                        this.DataLength = long.TryParse(msize.Groups["Size"].Value, out size) ? size : 0;

                        int chunkSize;
                        this.ChunkSize = int.TryParse(msize2.Groups["ChunkSize"].Value, out chunkSize) ? chunkSize : 0;

                        this.IsTemp = misTemp.Groups["IsTemp"].Value == "1";

						string dataString = mdata.Groups["Data"].Value;
						this.Data = dataString == null ? new byte[0] : OscarUtil.HexString2ByteArray(dataString);
					}
					else //default
						this.Type = LobTypes.OTHERS;
				}
				else
				{
					this.Locator = locator;
					this.Type = LobTypes.OTHERS;
				}
			}
			else
			{
				this.Locator = locator;
				this.Type = LobTypes.OTHERS;
			}
		}

		#endregion
		/// <summary>
		/// Only uppercase hex is accepted, so "1a,T=1" takes the outer else branch. Each key is one
		/// character, and its value holds hex digits or '-', as in "1A,T=1,S=10".
		/// </summary>
		private static readonly Regex LocatorRegex = new Regex(@"^(?<Locator>[0-9A-F]+)(,[^,=]=[\-0-9A-F]*)+$");
		private static readonly Regex TypeRegex		= new Regex(@",T=(?<Type>[\d]+)");
		private static readonly Regex SizeRegex		= new Regex(@",S=(?<Size>[\d]+)");
		private static readonly Regex ChunkSizeRegex = new Regex(@",C=(?<ChunkSize>[\d]+)");
		private static readonly Regex IsTempRegex	= new Regex(@",t=(?<IsTemp>[\d]+)");
		private static readonly Regex DataRegex		= new Regex(@",[Dd]=(?<Data>[0-9A-F]*)");

		public bool Supported { get; }

		public bool IsOverall { get; }

		public string Locator { get; }

		public LobTypes Type { get; }

		public long DataLength { get; }

		public int ChunkSize { get; }

		public bool IsTemp { get; }

		public byte[] Data { get; }
	}
}

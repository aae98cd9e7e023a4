/*
 * Loads key=value settings once, from oscarconfig.ini in the current directory or, if that file is
 * absent, under the machine-level SZ_OSCAR_HOME folder, into a case-insensitive map keyed by
 * OscarConnectionStringBuilder names; both TryGetValue overloads then read that map.
 */
using System.IO;
using System.Collections.Generic;

namespace System.Data.OscarClient
{
	public static class OscarConfiguration
	{
		public static int MAX_LINE = 500;
		static readonly IDictionary<string, object> CONF_MAPS = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		static OscarConfiguration()
		{
			var confFile = Path.Combine(Environment.CurrentDirectory, "oscarconfig.ini");
			if (!File.Exists(confFile))
			{
				var oscarHome = Environment.GetEnvironmentVariable("SZ_OSCAR_HOME", EnvironmentVariableTarget.Machine);
				if (!oscarHome.IsNullOrWhiteSpace())
				{
					confFile = Path.Combine(oscarHome, "drivers", "dotnet", "oscarconfig.ini");
				}
			}
			if (File.Exists(confFile))
			{
				using (var reader = new StreamReader(confFile, true))
				{
					string line;
					// Only the first MAX_LINE lines are read; later lines are ignored.
					for (int i = 0; i < MAX_LINE; i++)
					{
						line = reader.ReadLine();
						if (line == null) return;
						// pos is one past the first '=', so pos >= 2 skips lines without '=' (pos
						// 0) or starting with it (pos 1); "port = 2003" yields key "port", value
						// "2003".
						var pos = line.IndexOf('=') + 1;
						if(pos >= 2)
						{
							var size = line.Length - pos;
							var key = line.Substring(0, pos - 1).Trim(' ').ToString();
							var str = line.Substring(pos, size).Trim(' ').ToString();
							if(!key.IsNullOrWhiteSpace() && !str.IsNullOrWhiteSpace())
							{
								var keyword = OscarConnectionStringBuilder.GetKey(key);
								var name = OscarConnectionStringBuilder.GetKeyName(keyword);
								var val = OscarConnectionStringBuilder.ConvertValue(keyword, str);
								// A repeated key overwrites the earlier value.
								if (CONF_MAPS.ContainsKey(name))
								{
									CONF_MAPS[name] = val;
								}
								else
								{
									CONF_MAPS.Add(name, val);
								}
							}
						}
					}
				}
			}
		}

		public static bool TryGetValue(string name, out object value)
		{
			if (CONF_MAPS.ContainsKey(name))
			{
				value = CONF_MAPS[name];
				return true;
			}
			value = null;
			return false;
		}

		public static bool TryGetValue(Keywords keyword, out object value)
		{
			// Turns the keyword into its name so lookups hit the same map as the string overload.
			var name = OscarConnectionStringBuilder.GetKeyName(keyword);
			if (CONF_MAPS.ContainsKey(name))
			{
				value = CONF_MAPS[name];
				return true;
			}
			value = null;
			return false;
		}
	}
}

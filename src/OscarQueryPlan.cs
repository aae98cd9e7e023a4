/*
 * Keeps a two-way registry between SQL text and a plan name, plus the row description stored for
 * each name, in three case-insensitive dictionaries that every member reads or changes under one
 * lock. Add, TryRemove, TryPop and Clear update all three tables together, while the lookups
 * answer from whichever table is keyed by what the caller has.
 */
using System;
using System.Collections.Generic;

namespace System.Data.OscarClient
{
	internal class OscarQueryPlan
	{
		internal IList<String> NameCollection
		{
			get
			{
				lock (m_Lock)
				{
					// Returns a copy of the names taken under the lock, so callers can enumerate
					// it while other threads add or remove entries.
					return new List<String>(m_NameSqlPairs.Keys);
				}
			}
		}

		private readonly Object m_Lock = new Object();
		private readonly Dictionary<String, String> m_SqlNamePairs = new Dictionary<string, string>(QueryPlanCapacity, StringComparer.InvariantCultureIgnoreCase);
		private readonly Dictionary<String, String> m_NameSqlPairs = new Dictionary<string, string>(QueryPlanCapacity, StringComparer.InvariantCultureIgnoreCase);
		private readonly Dictionary<String, OscarRowDescription> m_NameRowDescPairs = new Dictionary<string, OscarRowDescription>(QueryPlanCapacity, StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Only the initial capacity of each dictionary; nothing here stops the tables from growing
		/// past it.
		/// </summary>
		internal const int QueryPlanCapacity = 1000;

		internal void Add(String sql, String name, OscarRowDescription rowdesc)
		{
			lock (m_Lock)
			{
				// An SQL text already registered is left as is, so the first name and row
				// description for it win; the name must not already be mapped to other SQL, as the
				// name-keyed Add calls throw on a duplicate.
				if (!m_SqlNamePairs.ContainsKey(sql))
				{
					m_SqlNamePairs.Add(sql, name);
					m_NameSqlPairs.Add(name, sql);
					m_NameRowDescPairs.Add(name, rowdesc);
				}
			}
		}

		internal void Clear()
		{
			lock (m_Lock)
			{
				m_SqlNamePairs.Clear();
				m_NameSqlPairs.Clear();
				m_NameRowDescPairs.Clear();
			}
		}

		internal bool TryRemove(String name)
		{
			var isRemoved = false;
			lock (m_Lock)
			{
				String sql;
				// The name lookup yields the SQL text needed to remove the reverse entry.
				isRemoved = m_NameSqlPairs.TryGetValue(name, out sql);
				if (isRemoved)
				{
					m_SqlNamePairs.Remove(sql);
					m_NameSqlPairs.Remove(name);
					m_NameRowDescPairs.Remove(name);
				}
			}
			return isRemoved;
		}

		internal bool TryPop(out String name)
		{
			lock (m_Lock)
			{
				if (m_NameSqlPairs.Count > 0)
				{
					// Takes whichever name the dictionary enumerates first and returns at once, so
					// removing entries inside the loop never reaches the enumerator's next step.
					foreach (var p in m_NameSqlPairs.Keys)
					{
						name = p;
						String sql;
						if (m_NameSqlPairs.TryGetValue(name, out sql))
							m_SqlNamePairs.Remove(sql);
						m_NameSqlPairs.Remove(name);
						m_NameRowDescPairs.Remove(name);
						return true;
					}
				}
				name = null;
				return false;
			}
		}

		internal bool Contains(String name)
		{
			lock (m_Lock)
			{
				return m_NameSqlPairs.ContainsKey(name);
			}
		}

		internal int Count
		{
			get
			{
				lock (m_Lock)
				{
					return m_NameSqlPairs.Count;
				}
			}
		}

		internal bool TryGetName(String sql, out String name)
		{
			lock (m_Lock)
			{
				return m_SqlNamePairs.TryGetValue(sql, out name);
			}
		}

		internal bool TryGetSql(String name, out String sql)
		{
			lock (m_Lock)
			{
				return m_NameSqlPairs.TryGetValue(name, out sql);
			}
		}

		internal bool TryGet(String sql, out String name, out OscarRowDescription rowdesc)
		{
			// Set before the lookup because the second TryGetValue is skipped when the SQL text is
			// unknown.
			rowdesc = null;
			lock (m_Lock)
			{
				return m_SqlNamePairs.TryGetValue(sql, out name) &&
				       m_NameRowDescPairs.TryGetValue(name, out rowdesc);
			}
		}
	}
}

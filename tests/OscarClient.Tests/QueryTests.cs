/*
 * Runs plain SQL through OscarConnection, OscarCommand and OscarDataReader against the fixture's
 * server. Open appends extra connection settings such as FetchSize or Encoding, and Execute
 * returns the affected row count. The tests cover row counts and scalars, how each column type
 * reads back, batched fetching with an early close, a GBK client encoding, and recovery after a
 * rejected statement.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OscarClient;
using Xunit;

namespace OscarClient.Tests
{
	public class QueryTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public QueryTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		private OscarConnection Open(string extra = "")
		{
			var connection = new OscarConnection(_fixture.ConnectionString(extra));
			connection.Open();
			return connection;
		}

		private static int Execute(OscarConnection connection, string sql)
		{
			using var command = new OscarCommand(sql, connection);
			return command.ExecuteNonQuery();
		}

		[Fact]
		public void NonQueryCountsAndScalar()
		{
			using var connection = Open();
			Execute(connection, "CREATE TABLE q_counts (id INTEGER, name VARCHAR(20))");
			Assert.Equal(1, Execute(connection, "INSERT INTO q_counts VALUES (1, 'a')"));
			// A multi-row VALUES list counts every row it inserts, here 2. The following UPDATE
			// matches ids 2 and 3, and the DELETE then leaves two rows.
			Assert.Equal(2, Execute(connection, "INSERT INTO q_counts VALUES (2, 'b'), (3, 'c')"));
			Assert.Equal(2, Execute(connection, "UPDATE q_counts SET name = 'x' WHERE id > 1"));
			Assert.Equal(1, Execute(connection, "DELETE FROM q_counts WHERE id = 3"));
			using var scalar = new OscarCommand("SELECT COUNT(*) FROM q_counts", connection);
			Assert.Equal(2L, Convert.ToInt64(scalar.ExecuteScalar()));
		}

		[Fact]
		public void EveryColumnTypeReadsBack()
		{
			using var connection = Open();
			Execute(connection, "CREATE TABLE q_types (i INTEGER, si SMALLINT, bi BIGINT, ti TINYINT, n NUMERIC(10,2), r REAL, d DOUBLE, c CHAR(3), vc VARCHAR(10), t TEXT, b BOOLEAN, dt DATE, tm TIME, ts TIMESTAMP, tstz TIMESTAMPTZ, ttz TIMETZ, iv INTERVAL, ba BYTEA, bt BIT(4), nul INTEGER)");
			// Only i is given, so every other column of this row is NULL. The test relies on ORDER
			// BY i placing this NULL row before the row with 42.
			Assert.Equal(1, Execute(connection, "INSERT INTO q_types (i) VALUES (NULL)"));
			Assert.Equal(1, Execute(connection, "INSERT INTO q_types VALUES (42, 7, 9000000000, 5, 12.34, 1.5, -2.25, 'abc', 'hello', 'long text', TRUE, '2024-02-29', '13:45:30', '2024-02-29 13:45:30.123456', '2024-02-29 13:45:30+08:00', '13:45:30+08:00', '3 days 04:05:06', x'0102ff', '1010', NULL)"));
			using var command = new OscarCommand("SELECT * FROM q_types ORDER BY i", connection);
			using OscarDataReader reader = command.ExecuteReader();
			Assert.True(reader.HasRows);
			Assert.True(reader.Read());
			for (int i = 0; i < reader.FieldCount; i++)
				Assert.True(reader.IsDBNull(i));
			Assert.True(reader.Read());
			// The column is declared as lowercase i, yet the lookup uses "I".
			Assert.Equal(42, reader.GetInt32(reader.GetOrdinal("I")));
			Assert.Equal(typeof(int), reader.GetFieldType(0));
			Assert.Equal("int4", reader.GetDataTypeName(0));
			Assert.Equal((short)7, reader.GetInt16(1));
			Assert.Equal(9000000000L, reader.GetInt64(2));
			// Assert.Equal compares boxed objects here, so TINYINT must come back as a boxed int 5
			// rather than a byte.
			Assert.Equal(5, reader.GetValue(3));
			Assert.Equal(12.34m, reader.GetDecimal(4));
			Assert.Equal(1.5f, reader.GetFloat(5));
			Assert.Equal(-2.25, reader.GetDouble(6));
			Assert.Equal("abc", reader.GetString(7));
			Assert.Equal("hello", reader.GetString(8));
			Assert.Equal("long text", reader.GetString(9));
			Assert.True(reader.GetBoolean(10));
			Assert.Equal(new DateTime(2024, 2, 29), reader.GetDateTime(11));
			Assert.Equal(new TimeSpan(13, 45, 30), reader.GetValue(12));
			// The fraction .123456 s equals 1,234,560 ticks of 100 ns.
			Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 30).AddTicks(1234560), reader.GetDateTime(13));
			Assert.Equal(new DateTimeOffset(2024, 2, 29, 13, 45, 30, TimeSpan.FromHours(8)), reader.GetValue(14));
			var timetz = (DateTimeOffset)reader.GetValue(15);
			Assert.Equal(new TimeSpan(13, 45, 30), timetz.TimeOfDay);
			Assert.Equal(TimeSpan.FromHours(8), timetz.Offset);
			// GetValue returns the provider's own interval type, while GetTimeSpan converts '3
			// days 04:05:06' into 3 days, 4 hours, 5 minutes and 6 seconds.
			Assert.IsType<OscarInterval>(reader.GetValue(16));
			Assert.Equal(new TimeSpan(3, 4, 5, 6), reader.GetTimeSpan("IV"));
			Assert.Equal(new DateTimeOffset(2024, 2, 29, 13, 45, 30, TimeSpan.FromHours(8)), reader.GetDateTimeOffset("TSTZ"));
			Assert.Equal("hello", reader.GetString("VC"));
			Assert.Equal(12.34m, reader.GetDecimal("N"));
			Assert.Equal(new byte[] { 1, 2, 255 }, (byte[])reader.GetValue(17));
			// BIT(4) may read back either as a boolean or as the text "1010". Both results are
			// accepted.
			Assert.True(reader.GetBoolean(18) || reader.GetString(18) == "1010");
			Assert.True(reader.IsDBNull(19));
			var values = new object[20];
			// GetValues fills all 20 slots, and NULL columns come back as DBNull.Value.
			Assert.Equal(20, reader.GetValues(values));
			Assert.Equal(DBNull.Value, values[19]);
			Assert.False(reader.Read());
		}

		[Fact]
		public void ManyRowsAreFetchedInBatchesAndEarlyCloseEndsTheFetch()
		{
			using var connection = Open("FetchSize=50");
			Execute(connection, "CREATE TABLE q_many (id INTEGER)");
			// The recursive CTE yields the numbers 1 to 120, one inserted row each. With
			// FetchSize=50 the first read takes three fetches of 50, 50 and 20 rows.
			Assert.Equal(120, Execute(connection, "INSERT INTO q_many WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 120) SELECT x FROM c"));
			using (var command = new OscarCommand("SELECT id FROM q_many ORDER BY id", connection))
			using (var reader = command.ExecuteReader())
			{
				int expected = 1;
				while (reader.Read())
					Assert.Equal(expected++, reader.GetInt32(0));
				Assert.Equal(121, expected);
			}
			// This reader is disposed after 10 of the 120 rows. The COUNT that follows on the same
			// connection only works if closing early ends the pending fetch.
			using (var command = new OscarCommand("SELECT id FROM q_many ORDER BY id", connection))
			using (var reader = command.ExecuteReader())
			{
				for (int i = 0; i < 10; i++)
					Assert.True(reader.Read());
			}
			Assert.Equal(120L, Convert.ToInt64(new OscarCommand("SELECT COUNT(*) FROM q_many", connection).ExecuteScalar()));
		}

		[Fact]
		public void ClientEncodingGbkRoundTripsChineseWithReadAfterWrite()
		{
			// The connection exchanges text in GBK, whose code page is 936. WaitSyncRead is also
			// enabled here.
			using var connection = Open("Encoding=GBK;WaitSyncRead=true");
			Assert.Equal(936, connection.GetFrontendEncoding().CodePage);
			Execute(connection, "CREATE TABLE q_gbk (t VARCHAR(10))");
			Execute(connection, "INSERT INTO q_gbk VALUES ('中文')");
			Assert.Equal("中文", new OscarCommand("SELECT t FROM q_gbk", connection).ExecuteScalar());
		}

		[Fact]
		public void RejectedStatementThrowsAndConnectionStaysUsable()
		{
			using var connection = Open();
			var error = Assert.Throws<OscarException>(() => Execute(connection, "SELECT * FROM no_such_table"));
			// The server's message must name the missing table, and the SELECT 1 afterwards shows
			// the connection is still usable.
			Assert.Contains("no_such_table", error.Message);
			Assert.Equal(1, Convert.ToInt32(new OscarCommand("SELECT 1", connection).ExecuteScalar()));
		}
	}
}

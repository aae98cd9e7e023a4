/*
 * Reads results through server cursors. With protocol 1 and FetchSize=5, a 12-row select needs
 * several fetches. A query with a bound parameter reads only part of its rows. A command whose
 * text is the name of a declared cursor reads that cursor's rows.
 */
using System.Data.OscarClient;
using Xunit;

namespace OscarClient.Tests
{
	public class CursorTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public CursorTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void ProtocolOneReadsThroughServerCursors()
		{
			// FetchSize=5 over 12 rows gives fetches of 5, 5 and 2 rows, so the reader must carry
			// on across fetch boundaries.
			using var connection = new OscarConnection(_fixture.ConnectionString("ProtocolType=1;FetchSize=5"));
			connection.Open();
			new OscarCommand("CREATE TABLE c_v1 (id INTEGER, name VARCHAR(10))", connection).ExecuteNonQuery();
			for (int i = 1; i <= 12; i++)
				new OscarCommand("INSERT INTO c_v1 VALUES (" + i + ", 'n" + i + "')", connection).ExecuteNonQuery();
			using (var reader = new OscarCommand("SELECT id, name FROM c_v1 ORDER BY id", connection).ExecuteReader())
			{
				int expected = 1;
				while (reader.Read())
					Assert.Equal("n" + expected++, reader.GetString(1));
				// expected starts at 1 and goes up once per row, so 13 means exactly 12 rows were
				// read, in order.
				Assert.Equal(13, expected);
			}
			using (var command = new OscarCommand("SELECT id FROM c_v1 WHERE id > :low ORDER BY id", connection))
			{
				command.Parameters.Add(new OscarParameter("low", 4));
				using var reader = command.ExecuteReader();
				// With low = 4 the rows start at id 5. Only three rows are read, so the reader is
				// disposed while the cursor still holds rows.
				for (int i = 5; i <= 7; i++)
				{
					Assert.True(reader.Read());
					Assert.Equal(i, reader.GetInt32(0));
				}
			}
			// This count shows the connection still works after a reader was closed partway
			// through its cursor.
			Assert.Equal(12, System.Convert.ToInt32(new OscarCommand("SELECT COUNT(*) FROM c_v1", connection).ExecuteScalar()));
		}

		[Fact]
		public void CommandNamingTheReturnedCursorReadsIt()
		{
			// FetchSize=2 over 3 rows needs two fetches.
			using var connection = new OscarConnection(_fixture.ConnectionString("FetchSize=2"));
			connection.Open();
			new OscarCommand("CREATE TABLE c_named (id INTEGER)", connection).ExecuteNonQuery();
			new OscarCommand("INSERT INTO c_named VALUES (1), (2), (3)", connection).ExecuteNonQuery();
			new OscarCommand("DECLARE my_cursor CURSOR FOR SELECT id FROM c_named ORDER BY id", connection).ExecuteNonQuery();
			// The command text is only the name of the cursor declared above.
			using var reader = new OscarCommand("my_cursor", connection).ExecuteReader();
			int expected = 1;
			while (reader.Read())
				Assert.Equal(expected++, reader.GetInt32(0));
			Assert.Equal(4, expected);
		}
	}
}

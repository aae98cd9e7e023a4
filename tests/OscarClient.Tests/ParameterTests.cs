/*
 * Checks how an OscarCommand binds parameters against the fixture's server. Each test opens its
 * own connection with FetchSize=3, creates a table and runs statements through OscarParameter
 * values. The tests cover named placeholders with ':' and '@', a positional '?', DBNull values,
 * reuse of one prepared statement, array binding, and a placeholder left without a value.
 */
using System;
using System.Data.OscarClient;
using Xunit;

namespace OscarClient.Tests
{
	public class ParameterTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public ParameterTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// FetchSize=3 keeps result batches small, so any select that returns more than three rows
		/// spans several fetches.
		/// </summary>
		private OscarConnection Open()
		{
			var connection = new OscarConnection(_fixture.ConnectionString("FetchSize=3"));
			connection.Open();
			return connection;
		}

		[Fact]
		public void NamedAndPositionalParametersBindValues()
		{
			using var connection = Open();
			new OscarCommand("CREATE TABLE p_values (id INTEGER, name VARCHAR(20), price DOUBLE, made TIMESTAMP, ok BOOLEAN)", connection).ExecuteNonQuery();
			using (var insert = new OscarCommand("INSERT INTO p_values VALUES (:id, @name, :price, :made, :ok)", connection))
			{
				insert.Parameters.Add(new OscarParameter("id", 1));
				// The parameter name keeps its '@' and the others have no prefix, yet all of them
				// must match the ':' or '@' placeholders. The apostrophe in "it's" checks that a
				// quote inside a bound value reaches the row unchanged.
				insert.Parameters.Add(new OscarParameter("@name", "it's"));
				insert.Parameters.Add(new OscarParameter("price", 0.29));
				insert.Parameters.Add(new OscarParameter("made", new DateTime(2024, 5, 6, 7, 8, 9)));
				insert.Parameters.Add(new OscarParameter("ok", true));
				Assert.Equal(1, insert.ExecuteNonQuery());
				// The same command runs again with only one value changed. Each run must insert
				// exactly one row, with ids 1, 2 and then 3.
				insert.Parameters[0].Value = 2;
				Assert.Equal(1, insert.ExecuteNonQuery());
				insert.Parameters[0].Value = 3;
				// DBNull.Value must be stored as SQL NULL. The COUNT below only finds row 3 if
				// both the name and the price are NULL.
				insert.Parameters[1].Value = DBNull.Value;
				insert.Parameters[2].Value = DBNull.Value;
				Assert.Equal(1, insert.ExecuteNonQuery());
			}
			Assert.Equal(1L, Convert.ToInt64(new OscarCommand("SELECT COUNT(*) FROM p_values WHERE name IS NULL AND price IS NULL AND id = 3", connection).ExecuteScalar()));
			using var select = new OscarCommand("SELECT name, price, made, ok FROM p_values WHERE id = ?", connection);
			// An empty parameter name binds by position to the single '?' placeholder.
			select.Parameters.Add(new OscarParameter("", 2));
			using var reader = select.ExecuteReader();
			Assert.True(reader.Read());
			Assert.Equal("it's", reader.GetString(0));
			Assert.Equal(0.29, reader.GetDouble(1));
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), reader.GetDateTime(2));
			Assert.True(reader.GetBoolean(3));
			Assert.False(reader.Read());
		}

		[Fact]
		public void PreparedSelectIsReusedAcrossBatches()
		{
			using var connection = Open();
			new OscarCommand("CREATE TABLE p_many (id INTEGER)", connection).ExecuteNonQuery();
			for (int i = 1; i <= 10; i++)
				new OscarCommand("INSERT INTO p_many VALUES (" + i + ")", connection).ExecuteNonQuery();
			using var select = new OscarCommand("SELECT id FROM p_many WHERE id > :low ORDER BY id", connection);
			select.Parameters.Add(new OscarParameter("low", 2));
			// The prepare count is read after the parameter is added and before the first run. Two
			// executions of the same command must raise it by exactly one.
			int prepared = _fixture.Server.PrepareCount;
			for (int run = 0; run < 2; run++)
			{
				using var reader = select.ExecuteReader();
				// With low = 2 the rows run from 3 to 10, which is eight rows and more than one
				// FetchSize=3 batch. After the last row, expected has counted up to 11.
				int expected = 3;
				while (reader.Read())
					Assert.Equal(expected++, reader.GetInt32(0));
				Assert.Equal(11, expected);
			}
			Assert.Equal(prepared + 1, _fixture.Server.PrepareCount);
		}

		[Fact]
		public void ArrayBindingRunsOncePerRow()
		{
			using var connection = Open();
			new OscarCommand("CREATE TABLE p_array (id INTEGER, name VARCHAR(10))", connection).ExecuteNonQuery();
			// With ArrayBindCount = 3, every parameter holds an array of three values and the
			// statement runs once per index. ExecuteNonQuery therefore reports 3.
			using var insert = new OscarCommand("INSERT INTO p_array VALUES (:id, :name)", connection) { ArrayBindCount = 3 };
			insert.Parameters.Add(new OscarParameter("id", new[] { 1, 2, 3 }));
			insert.Parameters.Add(new OscarParameter("name", new[] { "a", "b", "c" }));
			Assert.Equal(3, insert.ExecuteNonQuery());
			Assert.Equal("a,b,c", new OscarCommand("SELECT GROUP_CONCAT(name) FROM (SELECT name FROM p_array ORDER BY id)", connection).ExecuteScalar());
		}

		[Fact]
		public void MissingParameterValueThrows()
		{
			using var connection = Open();
			using var select = new OscarCommand("SELECT :a, :b", connection);
			select.Parameters.Add(new OscarParameter("a", 1));
			// :b has no parameter, so the command must fail. The later SELECT 1 shows the failure
			// leaves the connection usable.
			Assert.Throws<OscarException>(() => select.ExecuteScalar());
			Assert.Equal(1, Convert.ToInt32(new OscarCommand("SELECT 1", connection).ExecuteScalar()));
		}
	}
}

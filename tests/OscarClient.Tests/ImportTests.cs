/*
 * Tests OscarImportHandler bulk loading and export. Rows come from setters or from AddRow, and the
 * table is named either by its name or by its OID, with the column order changed. Delimited files
 * are loaded with quoting and empty fields, tables are exported in three formats, and errors are
 * checked. Each test opens its own connection and creates a table under its own name. TempDir
 * makes a fresh folder and returns its path ending in a separator, so callers can append a file
 * name or a file prefix directly.
 */
using System;
using System.Data.OscarClient;
using System.IO;
using Xunit;

namespace OscarClient.Tests
{
	public class ImportTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public ImportTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		private OscarConnection Open()
		{
			var connection = new OscarConnection(_fixture.ConnectionString());
			connection.Open();
			return connection;
		}

		private static void Execute(OscarConnection connection, string sql)
		{
			using var command = new OscarCommand(sql, connection);
			command.ExecuteNonQuery();
		}

		private static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "oscar-import-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir + Path.DirectorySeparatorChar;
		}

		[Fact]
		public void SetterRowsAreImported()
		{
			using var connection = Open();
			Execute(connection, "CREATE TABLE imp_set (id INTEGER, name VARCHAR(20), amount NUMERIC(10,2), d DATE, ts TIMESTAMP, x DOUBLE PRECISION)");
			// AddTicks(1234560) adds 0.123456 seconds, so the timestamp has six fractional digits
			// that must survive the import.
			var ts = new DateTime(2024, 3, 4, 5, 6, 7).AddTicks(1234560);
			using (var handler = new OscarImportHandler(connection, "imp_set"))
			{
				for (int i = 1; i <= 2; i++)
				{
					// Columns are set by zero-based index, and EndRow closes each of the two rows.
					handler.SetInt(0, i);
					handler.SetString(1, "name" + i);
					handler.SetDecimal(2, 10.25m * i);
					handler.SetDateTime(3, new DateTime(2024, 1, i));
					handler.SetDateTime(4, ts);
					handler.SetDouble(5, 1.5 * i);
					handler.EndRow();
				}
				// AddRow gives every column at once, but EndRow is still called. "a,b" holds the
				// delimiter, and null gives a NULL amount.
				handler.AddRow(new object[] { 3, "a,b", null, new DateTime(2024, 1, 3), ts, 4.5 });
				handler.EndRow();
				// The count is 2 rows from the setters plus 1 from AddRow.
				Assert.Equal(3, handler.ExecuteImport());
			}

			long oid;
			// The catalog stores the table name in upper case, so the lookup uses IMP_SET.
			using (var command = new OscarCommand("SELECT OID FROM INFO_SCHEM.SYS_CLASS WHERE RELNAME = 'IMP_SET'", connection))
				oid = Convert.ToInt64(command.ExecuteScalar());
			using (var handler = new OscarImportHandler(connection, oid))
			{
				// SetImportOrder names the columns in the order the values that follow arrive in,
				// so the AddRow values below are in reverse table order.
				handler.SetImportOrder(new[] { "x", "ts", "d", "amount", "name", "id" });
				handler.AddRow(new object[] { 8.5, ts, new DateTime(2024, 1, 4), 7.75m, "by oid", 4 });
				handler.EndRow();
				Assert.Equal(1, handler.ExecuteImport());
			}

			using var select = new OscarCommand("SELECT * FROM imp_set ORDER BY id", connection);
			using var reader = select.ExecuteReader();
			// Row 2 expects 10.25 × 2 = 20.5 for amount and 1.5 × 2 = 3 for x.
			var expected = new (string name, decimal? amount, double x)[] { ("name1", 10.25m, 1.5), ("name2", 20.5m, 3), ("a,b", null, 4.5), ("by oid", 7.75m, 8.5) };
			for (int i = 1; i <= 4; i++)
			{
				Assert.True(reader.Read());
				Assert.Equal(i, reader.GetInt32(0));
				Assert.Equal(expected[i - 1].name, reader.GetString(1));
				Assert.Equal(expected[i - 1].amount, reader.IsDBNull(2) ? null : reader.GetDecimal(2));
				Assert.Equal(new DateTime(2024, 1, i), reader.GetDateTime(3));
				Assert.Equal(ts, reader.GetDateTime(4));
				Assert.Equal(expected[i - 1].x, reader.GetDouble(5));
			}
			Assert.False(reader.Read());
		}

		[Fact]
		public void DelimitedFileIsImported()
		{
			using var connection = Open();
			Execute(connection, "CREATE TABLE imp_file (id INTEGER, name VARCHAR(20), amount NUMERIC(10,2))");
			string path = TempDir() + "rows.txt";
			// The file's rows cover a quoted field holding the delimiter, an empty last field, an
			// empty middle field, and doubled quotes inside quotes that read back as one quote.
			File.WriteAllText(path, "1,one,1.50\n2,\"t,wo\",2.50\n3,three,\n4,,4.50\n5,\"say \"\"hi\"\"\",5.00\n");
			// With IsNull = true an empty field loads as NULL, as the expected values for rows 3
			// and 4 show.
			using (var handler = new OscarImportHandler(connection, "imp_file") { IsNull = true })
				Assert.Equal(5, handler.ExecuteImport(path, ",", "\n", '"'));

			using var select = new OscarCommand("SELECT id, name, amount FROM imp_file ORDER BY id", connection);
			using var reader = select.ExecuteReader();
			var expected = new (string name, decimal? amount)[] { ("one", 1.5m), ("t,wo", 2.5m), ("three", null), (null, 4.5m), ("say \"hi\"", 5m) };
			for (int i = 0; i < expected.Length; i++)
			{
				Assert.True(reader.Read());
				Assert.Equal(i + 1, reader.GetInt32(0));
				Assert.Equal(expected[i].name, reader.IsDBNull(1) ? null : reader.GetString(1));
				Assert.Equal(expected[i].amount, reader.IsDBNull(2) ? null : reader.GetDecimal(2));
			}
			Assert.False(reader.Read());
		}

		[Fact]
		public void TableIsExported()
		{
			using var connection = Open();
			Execute(connection, "CREATE TABLE imp_exp (id INTEGER, name VARCHAR(20), amount NUMERIC(10,2))");
			Execute(connection, "INSERT INTO imp_exp VALUES (1, 'plain', 1.50), (2, 'a,\"b\"', 2.25)");
			string dir = TempDir();
			using (var handler = new OscarImportHandler(connection, "imp_exp"))
			{
				// Each output file is named with the prefix, then the table name, then ".txt".
				handler.ExportCSVData(dir + "csv-", ",", "\n", '"');
				handler.ExportData(dir + "raw-", "|", "\n");
				handler.ExportData(dir + "def-");
			}
			// CSV export quotes the field that holds the delimiter and doubles its inner quotes.
			// Raw export writes values unchanged with the given delimiters. The default export
			// uses a comma and CRLF without quoting.
			Assert.Equal("1,plain,1.50\n2,\"a,\"\"b\"\"\",2.25\n", File.ReadAllText(dir + "csv-imp_exp.txt"));
			Assert.Equal("1|plain|1.50\n2|a,\"b\"|2.25\n", File.ReadAllText(dir + "raw-imp_exp.txt"));
			Assert.Equal("1,plain,1.50\r\n2,a,\"b\",2.25\r\n", File.ReadAllText(dir + "def-imp_exp.txt"));
		}

		[Fact]
		public void MistakesEndInOscarException()
		{
			using var connection = Open();
			// The constructor already fails for a table that does not exist.
			Assert.Throws<OscarException>(() => new OscarImportHandler(connection, "imp_missing"));

			Execute(connection, "CREATE TABLE imp_bad (id INTEGER, name VARCHAR(20))");
			using (var handler = new OscarImportHandler(connection, "imp_bad"))
			{
				// A missing file throws OscarException, and the same handler can still take rows
				// afterwards.
				Assert.Throws<OscarException>(() => handler.ExecuteImport(TempDir() + "none.txt", ",", "\n"));
				handler.SetInt(0, 1);
				handler.SetString(1, "kept?");
				handler.EndRow();
				// The second row has text in the INTEGER column. The failure comes at
				// ExecuteImport, not at EndRow.
				handler.SetString(0, "not a number");
				handler.EndRow();
				Assert.Throws<OscarException>(() => handler.ExecuteImport());
			}
			// A refused import keeps none of its rows and leaves the connection usable.
			using var count = new OscarCommand("SELECT COUNT(*) FROM imp_bad", connection);
			Assert.Equal(0L, Convert.ToInt64(count.ExecuteScalar()));
		}
	}
}

/*
 * Reads CLOB, BLOB and BFILE values through OscarDataReader as whole values, in chunks and as
 * streams, and checks when temporary LOBs are freed. The CLOB test starts its own server for each
 * version text. The other tests use the shared fixture server, and the BFILE test points that
 * server's BFileDirectory at a temporary folder.
 */
using System;
using System.Data.Common;
using System.Data.OscarClient;
using System.IO;
using System.Linq;
using System.Text;
using OscarServer;
using Xunit;

namespace OscarClient.Tests
{
	public class LobTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public LobTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		private static OscarConnection Open(string connectionString)
		{
			var connection = new OscarConnection(connectionString);
			connection.Open();
			return connection;
		}

		private static void Execute(OscarConnection connection, string sql)
		{
			using var command = new OscarCommand(sql, connection);
			command.ExecuteNonQuery();
		}

		private static string Clob()
		{
			var text = new StringBuilder();
			// Mixing CJK characters with ASCII gives text that has multibyte characters in the
			// backend encoding. ToString cuts it to exactly 10000 UTF-16 characters.
			for (int i = 0; text.Length < 10000; i++)
				text.Append(i % 3 == 0 ? "大对象" : "clob-" + i + " ");
			return text.ToString(0, 10000);
		}

		/// <summary>
		/// 5.7 and 5.6 servers answer different function OIDs; with LobPrefetchSize the whole value
		/// comes inline in the locator and no function is called.
		/// </summary>
		[Theory]
		[InlineData("Oscar 5.7.0 (stand-in)", "")]
		[InlineData("Oscar 5.6.2 (stand-in)", "")]
		[InlineData("Oscar 5.7.0 (stand-in)", "LobPrefetchSize=20000")]
		public void ClobReadsWholeAndInChunks(string version, string extra)
		{
			// Each case gets its own server, because the version text decides which function OIDs
			// the server answers.
			using var server = new OscarStandInServer(new OscarStandInServerOptions { User = StandInServerFixture.User, Password = StandInServerFixture.Password, VersionText = version });
			server.Start();
			using var connection = Open($"Host=127.0.0.1;Port={server.Port};Database=OSRDB;User Id={StandInServerFixture.User};Password={StandInServerFixture.Password};{extra}");
			string text = Clob();
			Execute(connection, "CREATE TABLE lob_clob (id INTEGER, c CLOB)");
			// The text goes straight into the SQL, which works because Clob() produces no quote
			// character.
			Execute(connection, $"INSERT INTO lob_clob VALUES (1, '{text}'), (2, NULL)");

			using var command = new OscarCommand("SELECT c FROM lob_clob ORDER BY id", connection);
			using OscarDataReader reader = command.ExecuteReader();
			Assert.True(reader.Read());
			Assert.Equal(text, reader.GetString(0));
			Assert.Equal(text, reader.GetValue(0));
			// DataLength equals the 10000 characters of the text.
			Assert.Equal(10000, reader.GetOscarLob("C").DataLength);
			var chunks = new StringBuilder();
			var buffer = new char[1000];
			// Reads 1000 characters at a time at growing offsets until GetChars returns 0. For
			// 10000 characters that is ten full chunks and then a 0.
			for (long offset = 0; ; offset += buffer.Length)
			{
				long read = reader.GetChars(0, offset, buffer, 0, buffer.Length);
				if (read == 0) break;
				chunks.Append(buffer, 0, (int)read);
			}
			Assert.Equal(text, chunks.ToString());
			Assert.Equal(text, reader.GetTextReader("C").ReadToEnd());
			Assert.True(reader.Read());
			Assert.Equal(DBNull.Value, reader.GetValue(0));
		}

		[Fact]
		public void BlobReadsWholeAndInChunks()
		{
			using var connection = Open(_fixture.ConnectionString());
			// i * 7 cast to byte wraps modulo 256. The 5000 bytes are then read back as five
			// 1000-byte chunks.
			byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
			Execute(connection, "CREATE TABLE lob_blob (id INTEGER, b BLOB)");
			Execute(connection, $"INSERT INTO lob_blob VALUES (1, x'{Convert.ToHexString(data)}'), (2, NULL)");

			using var command = new OscarCommand("SELECT b FROM lob_blob ORDER BY id", connection);
			using OscarDataReader reader = command.ExecuteReader();
			Assert.True(reader.Read());
			Assert.Equal(data, (byte[])reader.GetValue(0));
			var chunks = new MemoryStream();
			var buffer = new byte[1000];
			for (long offset = 0; ; offset += buffer.Length)
			{
				long read = reader.GetBytes(0, offset, buffer, 0, buffer.Length);
				if (read == 0) break;
				chunks.Write(buffer, 0, (int)read);
			}
			Assert.Equal(data, chunks.ToArray());
			var stream = new MemoryStream();
			reader.GetStream("B").CopyTo(stream);
			Assert.Equal(data, stream.ToArray());
			Assert.True(reader.Read());
			Assert.True(reader.IsDBNull(0));
		}

		[Fact]
		public void TemporaryLobsAreFreedOnDisposeOrAfterTheNextStatement()
		{
			using var connection = Open(_fixture.ConnectionString());
			// Creating a temporary CLOB registers one temporary LOB on the server, and disposing
			// it frees that LOB.
			using (OscarLob clob = connection.CreateTempClob())
			{
				Assert.Equal(0, clob.DataLength);
				Assert.Equal(1, _fixture.Server.TemporaryLobCount);
			}
			Assert.Equal(0, _fixture.Server.TemporaryLobCount);

			OscarLob blob = connection.CreateTempBlob();
			Assert.Equal(0, blob.DataLength);
			Assert.Equal(1, _fixture.Server.TemporaryLobCount);
			// A temporary BLOB that is never disposed is freed once the next statement runs. After
			// that, its DataLength throws ObjectDisposedException.
			Execute(connection, "SELECT 1");
			Assert.Equal(0, _fixture.Server.TemporaryLobCount);
			Assert.Throws<ObjectDisposedException>(() => blob.DataLength);
		}

		[Fact]
		public void BFileReadsTheFileItNames()
		{
			string folder = Directory.CreateTempSubdirectory("oscar-bfile-").FullName;
			// This changes the options of the shared fixture server, so later BFILE reads look in
			// this folder.
			_fixture.Server.Options.BFileDirectory = folder;
			// At 70000 bytes, i % 251 gives a pattern that does not repeat at a 256-byte boundary.
			byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)(i % 251)).ToArray();
			File.WriteAllBytes(Path.Combine(folder, "photo.bin"), data);
			using var connection = Open(_fixture.ConnectionString());
			Execute(connection, "CREATE TABLE lob_bfile (id INTEGER, f BFILE)");
			Execute(connection, "INSERT INTO lob_bfile VALUES (1, BFILENAME('PHOTOS', 'photo.bin'))");

			using var command = new OscarCommand("SELECT f FROM lob_bfile", connection);
			using OscarDataReader reader = command.ExecuteReader();
			Assert.True(reader.Read());
			OscarBFile file = reader.GetBFile("F");
			Assert.Equal(data.Length, file.DataLength);
			Assert.Equal(data, file.Read());
			// The folder is removed only after every check above has passed.
			Directory.Delete(folder, true);
		}
	}
}

/*
 * Checks how OscarConnectionStringBuilder parses connection strings, writes them back in canonical
 * form and rejects bad input, and that a settings file in the working folder supplies the
 * builder's defaults. The second test loads the client assembly again in a new AssemblyLoadContext
 * so that the static read of the settings file runs a second time, now under the changed working
 * folder.
 */
using System;
using System.Data.OscarClient;
using System.IO;
using System.Runtime.Loader;
using Xunit;

namespace OscarClient.Tests
{
	public class ConnectionStringTests
	{
		[Fact]
		public void BuilderParsesCanonicalisesAndRejectsMistakes()
		{
			// The input uses the aliases Server and User Id. The ConnectionString the builder
			// writes back uses the keys HOST and USERNAME instead, so the checks ignore case.
			var builder = new OscarConnectionStringBuilder("Server=127.0.0.1;Port=2004;User Id=tester;Password=pw;Database=db1;FetchSize=20");
			Assert.Equal("127.0.0.1", builder.Host);
			Assert.Equal(2004, builder.Port);
			Assert.Equal("tester", builder.UserName);
			Assert.Equal(20, builder.FetchSize);
			Assert.Contains("HOST=127.0.0.1", builder.ConnectionString, StringComparison.OrdinalIgnoreCase);
			Assert.Contains("USERNAME=tester", builder.ConnectionString, StringComparison.OrdinalIgnoreCase);

			// A builder made without a string shows the defaults: port 2003, pooling on and
			// protocol 4.
			var fresh = new OscarConnectionStringBuilder();
			Assert.Equal(2003, fresh.Port);
			Assert.True(fresh.Pooling);
			Assert.Equal(4, fresh.ProtocolType);

			// A Timeout out of range throws ArgumentOutOfRangeException, and its message names the
			// key. A bad boolean and an unknown key each throw some ArgumentException with a
			// message that is not blank.
			var timeout = Assert.Throws<ArgumentOutOfRangeException>(() => new OscarConnectionStringBuilder("Timeout=2000"));
			Assert.Contains("TIMEOUT", timeout.Message);
			Assert.ThrowsAny<ArgumentException>(() => new OscarConnectionStringBuilder("SSL=maybe"));
			var unknown = Assert.ThrowsAny<ArgumentException>(() => new OscarConnectionStringBuilder("NoSuchKey=1"));
			Assert.False(string.IsNullOrWhiteSpace(unknown.Message));
		}

		/// <summary>
		/// The settings file is read once per process by a static constructor, so the library is
		/// loaded afresh in its own load context while the working folder holds the file.
		/// </summary>
		[Fact]
		public void SettingsFileInTheWorkingFolderGivesTheDefaults()
		{
			string folder = Path.Combine(Path.GetTempPath(), "oscar-config-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "oscarconfig.ini"), "FetchSize=10\n");
			string previous = Environment.CurrentDirectory;
			object fetchSize;
			try
			{
				// The working folder must change before the assembly loads, and the finally block
				// restores it so other tests in the process see the old folder.
				Environment.CurrentDirectory = folder;
				var context = new AssemblyLoadContext("config-" + Guid.NewGuid());
				// The type from the new context is not the compile-time
				// OscarConnectionStringBuilder, so it is created and read through reflection
				// instead of a cast.
				Type type = context.LoadFromAssemblyPath(typeof(OscarConnectionStringBuilder).Assembly.Location).GetType(typeof(OscarConnectionStringBuilder).FullName);
				object builder = Activator.CreateInstance(type);
				fetchSize = type.GetProperty("FetchSize").GetValue(builder);
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}
			Assert.Equal(10, fetchSize);
		}
	}
}

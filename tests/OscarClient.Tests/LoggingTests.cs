/*
 * Checks client logging: numbered log files that roll over by size, statement text at LogLevel 6,
 * and diagnosis marks. The log is set up by the first connection of a process, so each run loads
 * the client assembly in a new AssemblyLoadContext and uses its types through DbConnection and
 * DbCommand. The test then polls the log folder until the expected line appears.
 */
using System;
using System.Data.Common;
using System.Data.OscarClient;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

namespace OscarClient.Tests
{
	public class LoggingTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public LoggingTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// The first connection of a process configures the log, so the library is loaded afresh
		/// in its own load context, where its statics start over. Runs one statement with the
		/// given settings and returns the empty folder the log was pointed at.
		/// </summary>
		private string LogOneStatement(string settings, string sql)
		{
			string directory = Path.Combine(Path.GetTempPath(), "oscar-log-" + Guid.NewGuid());
			var context = new AssemblyLoadContext("log-" + Guid.NewGuid(), isCollectible: false);
			var assembly = context.LoadFromAssemblyPath(typeof(OscarConnection).Assembly.Location);
			// Each run points the log at its own new folder under the temp path.
			string connectionString = _fixture.ConnectionString($"Pooling=false;LogLevel=6;LogDirectoryPath={directory};{settings}");
			// The connection is created by type name from the loaded assembly and used as a
			// DbConnection, because it is not the compile-time OscarConnection type.
			using var connection = (DbConnection)Activator.CreateInstance(assembly.GetType("System.Data.OscarClient.OscarConnection"), connectionString);
			connection.Open();
			using DbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.ExecuteScalar();
			return directory;
		}

		private static string[] WaitForLines(string directory, Func<string[], bool> done)
		{
			string[] lines = Array.Empty<string>();
			// Polls up to 100 times at 100 ms, about 10 seconds, rereading every file in name
			// order. It returns the last lines read even if done never holds, so the assertions
			// can report what was there.
			for (int i = 0; i < 100 && !done(lines); i++)
			{
				Thread.Sleep(100);
				lines = Directory.GetFiles(directory).OrderBy(f => f).SelectMany(f => ReadShared(f)).ToArray();
			}
			return lines;
		}

		private static string[] ReadShared(string path)
		{
			// FileShare.ReadWrite lets the test read files the logger may still hold open for
			// writing.
			using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			return new StreamReader(stream).ReadToEnd().Split('\n');
		}

		[Fact]
		public void DebugLevelWritesNumberedFilesWithTheStatements()
		{
			// LogFileMaxSize=50 is small enough that the log rolls over into at least two files.
			string directory = LogOneStatement("LogFileMaxSize=50", "SELECT 'logged statement'");
			string[] lines = WaitForLines(directory, l => l.Any(x => x.Contains("logged statement")));
			string[] files = Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(f => f).ToArray();
			Assert.True(files.Length >= 2, string.Join(",", files));
			// The names have eight digits and then a two-digit sequence number starting at 01.
			Assert.Matches(@"^oscar_log_\d{8}_01\.txt$", files[0]);
			Assert.Matches(@"^oscar_log_\d{8}_02\.txt$", files[1]);
			Assert.Contains(lines, l => l.Contains("logged statement"));
			// At this level no line contains the tab-prefixed "Trace " marker.
			Assert.DoesNotContain(lines, l => l.Contains("\tTrace "));
		}

		[Fact]
		public void DiagnosisMarksReachTheLog()
		{
			string directory = LogOneStatement("DiagnosisEnabled=true", "SELECT 1");
			string[] lines = WaitForLines(directory, l => l.Any(x => x.Contains("[Diagnosis]")));
			Assert.Contains(lines, l => l.Contains("[Diagnosis]") && l.Contains("ProcessBackendResponses"));
		}
	}
}

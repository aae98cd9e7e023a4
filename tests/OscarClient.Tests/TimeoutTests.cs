/*
 * Checks the CommandTimeout setting. A default of one second from the connection string must
 * cancel a long recursive count well within five seconds, leaving the connection usable. Setting
 * CommandTimeout = 0 on the command removes the limit, so the same query runs to its full count of
 * 20,000,000.
 */
using System;
using System.Data.OscarClient;
using System.Diagnostics;
using Xunit;

namespace OscarClient.Tests
{
	public class TimeoutTests : IClassFixture<StandInServerFixture>
	{
		private const string SlowQuery = "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 20000000) SELECT COUNT(*) FROM c";

		private readonly StandInServerFixture _fixture;

		public TimeoutTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void StatementPastTheTimeoutIsCancelledAndTheConnectionStaysUsable()
		{
			// CommandTimeout=1 in the connection string becomes the default timeout for every
			// command on this connection.
			using var connection = new OscarConnection(_fixture.ConnectionString("CommandTimeout=1"));
			connection.Open();
			var watch = Stopwatch.StartNew();
			Assert.Throws<OscarException>(() => new OscarCommand(SlowQuery, connection).ExecuteScalar());
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), watch.Elapsed.ToString());
			Assert.Equal(1, Convert.ToInt32(new OscarCommand("SELECT 1", connection).ExecuteScalar()));

			using var command = new OscarCommand(SlowQuery, connection) { CommandTimeout = 0 };
			Assert.Equal(20000000L, Convert.ToInt64(command.ExecuteScalar()));
		}
	}
}

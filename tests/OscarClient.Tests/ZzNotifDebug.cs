using System;
using System.Data.OscarClient;
using System.Threading;
using Xunit;
using Xunit.Abstractions;

namespace OscarClient.Tests
{
	public sealed class ZzNotifDebug : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;
		private readonly ITestOutputHelper _out;
		public ZzNotifDebug(StandInServerFixture fixture, ITestOutputHelper o) { _fixture = fixture; _out = o; }

		[Fact]
		public void Dbg()
		{
			using (var a = new OscarConnection(_fixture.ConnectionString("SyncNotification=true")))
			using (var b = new OscarConnection(_fixture.ConnectionString()))
			{
				var received = new SemaphoreSlim(0); var sw = System.Diagnostics.Stopwatch.StartNew();
				a.Notification += (s, e) => { _out.WriteLine($"got {e.Condition} {e.PID} {sw.ElapsedMilliseconds}"); received.Release(); };
				b.Open();
				for (int round = 0; round < 2; round++)
				{
					a.Open();
					
					using (var c = new OscarCommand("LISTEN X1", a)) c.ExecuteNonQuery();
					using (var c = new OscarCommand("NOTIFY X1", b)) c.ExecuteNonQuery(); _out.WriteLine("notified " + sw.ElapsedMilliseconds);
					_out.WriteLine("waited " + received.Wait(TimeSpan.FromSeconds(3)));
					a.Close();
				}
			}
		}
	}
}

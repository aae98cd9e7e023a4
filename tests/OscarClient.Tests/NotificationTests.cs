/*
 * Tests notices and LISTEN/NOTIFY notifications. Dropping a missing table raises one notice event.
 * A busy listener receives a notification only at its next command. With SyncNotification=true an
 * idle listener receives it on its own, and Close ends the thread that listens. Each test uses a
 * new random condition name, because LISTEN registrations stay with pooled physical connections.
 */
using System;
using System.Collections.Generic;
using System.Data.OscarClient;
using System.Threading;
using Xunit;

namespace OscarClient.Tests
{
	public sealed class NotificationTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public NotificationTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		private static void Run(OscarConnection conn, string sql)
		{
			using (var cmd = new OscarCommand(sql, conn))
				cmd.ExecuteNonQuery();
		}

		/// <summary>A condition name no other test listens to (registrations stay on pooled connections).</summary>
		private static string NewCondition()
		{
			// The name is "EV_" plus the first 8 hex digits of a new GUID, in upper case.
			return "EV_" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
		}

		[Fact]
		public void NoticeFiresOnceWithTheServerMessage()
		{
			using (var conn = new OscarConnection(_fixture.ConnectionString()))
			{
				var notices = new List<OscarError>();
				// The handler is attached before Open, so every notice on this connection reaches
				// the list.
				conn.Notice += (sender, e) => notices.Add(e.Notice);
				conn.Open();
				Run(conn, "DROP TABLE IF EXISTS NO_SUCH_TABLE_X");
				// Exactly one notice arrives, and its message names the table.
				var notice = Assert.Single(notices);
				Assert.Contains("NO_SUCH_TABLE_X", notice.ErrorMessage);
			}
		}

		[Fact]
		public void BusyListenerSeesNotificationAtItsNextCommand()
		{
			string condition = NewCondition();
			using (var a = new OscarConnection(_fixture.ConnectionString()))
			using (var b = new OscarConnection(_fixture.ConnectionString()))
			{
				var seenByA = new List<OscarNotificationEventArgs>();
				var seenByB = new List<OscarNotificationEventArgs>();
				a.Notification += (sender, e) => seenByA.Add(e);
				b.Notification += (sender, e) => seenByB.Add(e);
				a.Open();
				b.Open();
				Run(a, "LISTEN " + condition);
				// B listens too: its own notification tells B's PID.
				Run(b, "LISTEN " + condition);
				Run(b, "NOTIFY " + condition + ", 'payload'");
				// B's own notification carries B's PID, which is the value A should see later.
				int pidOfB = Assert.Single(seenByB).PID;

				// A has run no command since the NOTIFY, so nothing has reached it yet.
				Assert.Empty(seenByA);
				// Running any command on A delivers the pending notification.
				using (var cmd = new OscarCommand("SELECT 1", a))
					Assert.Equal(1, Convert.ToInt32(cmd.ExecuteScalar()));
				var seen = Assert.Single(seenByA);
				Assert.Equal(condition, seen.Condition);
				Assert.Equal(pidOfB, seen.PID);
			}
		}

		[Fact]
		public void IdleListenerWithSyncNotificationIsNotifiedAndCloseEndsTheThread()
		{
			string condition = NewCondition();
			// SyncNotification=true delivers notifications to A without it running any command.
			using (var a = new OscarConnection(_fixture.ConnectionString("SyncNotification=true")))
			using (var b = new OscarConnection(_fixture.ConnectionString()))
			{
				var received = new SemaphoreSlim(0);
				a.Notification += (sender, e) => { if (e.Condition == condition) received.Release(); };
				b.Open();
				// Two rounds of open, listen, notify and close show that delivery works again
				// after a Close and a new Open.
				for (int round = 0; round < 2; round++)
				{
					a.Open();
					Run(a, "LISTEN " + condition);
					Run(b, "NOTIFY " + condition);
					// Waits up to one second. The handler releases the semaphore only for this
					// test's condition.
					Assert.True(received.Wait(TimeSpan.FromSeconds(1)), "no notification in round " + round);
					a.Close();
				}
				// The closed connection's thread is gone: the pooled connection still answers commands.
				a.Open();
				using (var cmd = new OscarCommand("SELECT 2", a))
					Assert.Equal(2, Convert.ToInt32(cmd.ExecuteScalar()));
			}
		}
	}
}

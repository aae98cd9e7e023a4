/*
 * Tests transactions on OscarConnection. Each test uses a fresh table, and Scalar and Count run on
 * their own new connection, so they only see committed rows. The tests cover local commit and
 * rollback, isolation levels, the rule of one transaction per connection, the StmtRollback
 * setting, and enlisting in a TransactionScope.
 */
using System;
using System.Data;
using System.Data.OscarClient;
using System.Transactions;
using Xunit;

namespace OscarClient.Tests
{
	public sealed class TransactionTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public TransactionTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		private object Scalar(string sql, string extra = "")
		{
			using (var conn = new OscarConnection(_fixture.ConnectionString(extra)))
			{
				conn.Open();
				using (var cmd = new OscarCommand(sql, conn))
					return cmd.ExecuteScalar();
			}
		}

		private string NewTable()
		{
			// The name is TX_ plus eight hex digits of a new Guid, so tests that share the
			// fixture's server get separate tables.
			string table = "TX_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Scalar("CREATE TABLE " + table + " (ID INT)");
			return table;
		}

		private long Count(string table)
		{
			return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + table));
		}

		[Fact]
		public void LocalRollbackDropsTheRowAndCommitKeepsIt()
		{
			string table = NewTable();
			using (var conn = new OscarConnection(_fixture.ConnectionString()))
			{
				conn.Open();
				// The command's Transaction property is never set. It still runs inside whatever
				// transaction is open on the connection.
				var insert = new OscarCommand("INSERT INTO " + table + " VALUES (1)", conn);

				using (var tx = conn.BeginTransaction())
				{
					insert.ExecuteNonQuery();
					tx.Rollback();
				}
				Assert.Equal(0, Count(table));

				using (var tx = conn.BeginTransaction(System.Data.IsolationLevel.Serializable))
				{
					insert.ExecuteNonQuery();
					// Count uses another connection, which cannot see the uncommitted row.
					Assert.Equal(0, Count(table));
					Assert.Equal("serializable", new OscarCommand("SHOW TRANSACTION ISOLATION LEVEL", conn).ExecuteScalar());
					tx.Commit();
					// A committed transaction no longer refers to its connection.
					Assert.Null(tx.Connection);
				}
				Assert.Equal(1, Count(table));

				// Closed with a transaction pending, the connection commits it.
				conn.BeginTransaction();
				insert.ExecuteNonQuery();
			}
			Assert.Equal(2, Count(table));
		}

		[Fact]
		public void UnsupportedIsolationLevelThrowsAndStartsNothing()
		{
			using (var conn = new OscarConnection(_fixture.ConnectionString()))
			{
				conn.Open();
				// Snapshot is refused. The next BeginTransaction succeeds, which shows the refusal
				// left no transaction open.
				Assert.Throws<ArgumentException>(() => conn.BeginTransaction(System.Data.IsolationLevel.Snapshot));
				using (var tx = conn.BeginTransaction())
				{
					Assert.Throws<InvalidOperationException>(() => conn.BeginTransaction());
					tx.Commit();
				}
			}
		}

		[Theory]
		[InlineData(0, 0)]
		[InlineData(1, 2)]
		public void StmtRollbackDecidesWhatAFailedStatementLeaves(int stmtRollback, long kept)
		{
			string table = NewTable();
			using (var conn = new OscarConnection(_fixture.ConnectionString("StmtRollback=" + stmtRollback + ";")))
			{
				conn.Open();
				var insert = new OscarCommand("INSERT INTO " + table + " VALUES (1)", conn);
				var tx = conn.BeginTransaction();
				insert.ExecuteNonQuery();
				Assert.Throws<OscarException>(() => new OscarCommand("INSERT INTO NO_SUCH_TABLE VALUES (1)", conn).ExecuteNonQuery());
				// Without statement rollback the transaction is aborted until it ends.
				if (stmtRollback == 1)
					insert.ExecuteNonQuery();
				else
					Assert.Throws<OscarException>(() => insert.ExecuteNonQuery());
				tx.Commit();
			}
			Assert.Equal(kept, Count(table));
		}

		[Fact]
		public void TransactionScopeCommitsOnCompleteAndRollsBackOtherwise()
		{
			string table = NewTable();
			// The table is shared across both passes. The rolled-back pass adds nothing, and the
			// completed pass leaves exactly 1 row.
			foreach (bool complete in new[] { false, true })
			{
				using (var conn = new OscarConnection(_fixture.ConnectionString("Enlist=true;")))
				{
					using (var scope = new TransactionScope())
					{
						// Enlist=true makes Open join the ambient transaction of the scope.
						conn.Open();
						new OscarCommand("INSERT INTO " + table + " VALUES (1)", conn).ExecuteNonQuery();
						if (complete)
							scope.Complete();
						else
							conn.Close(); // the outcome must still reach the server
					}
					// The count is taken after the scope has been disposed but before the
					// connection object is disposed.
					Assert.Equal(complete ? 1 : 0, Count(table));
				} // closed after the scope ended
			}
		}
	}
}

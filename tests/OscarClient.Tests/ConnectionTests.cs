/*
 * Opens connections to the fixture's server to check three cases: a pooled physical connection is
 * reused, a wrong password is refused, and Open fails when nothing listens. Reuse shows through a
 * temporary table, which lives only on the physical connection that created it.
 */
using System;
using System.Data;
using System.Data.OscarClient;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace OscarClient.Tests
{
	public class ConnectionTests : IClassFixture<StandInServerFixture>
	{
		private readonly StandInServerFixture _fixture;

		public ConnectionTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void OpenRunClose_PooledConnectionIsReused()
		{
			// A temporary table lives as long as the physical connection that made it.
			string connectionString = _fixture.ConnectionString("Pooling=true;MaxPoolSize=1");
			using (var connection = new OscarConnection(connectionString))
			{
				connection.Open();
				Assert.Equal(ConnectionState.Open, connection.State);
				Assert.Contains("5.7.0", connection.ServerVersion);
				Assert.Equal("OSRDB", connection.Database);
				new OscarCommand("CREATE TEMP TABLE pooled_marker (id INTEGER)", connection).ExecuteNonQuery();
				connection.Close();
				Assert.Equal(ConnectionState.Closed, connection.State);
			}
			using (var again = new OscarConnection(connectionString))
			{
				again.Open();
				// The count is 0 rather than an error, so the temporary table still exists and the
				// connection was reused.
				Assert.Equal(0, Convert.ToInt32(new OscarCommand("SELECT COUNT(*) FROM pooled_marker", again).ExecuteScalar()));
			}
			using (var unpooled = new OscarConnection(_fixture.ConnectionString("Pooling=false")))
			{
				unpooled.Open();
				// Pooling=false opens a new physical connection, which has no such table, so the
				// query throws OscarException.
				Assert.Throws<OscarException>(() => new OscarCommand("SELECT COUNT(*) FROM pooled_marker", unpooled).ExecuteScalar());
			}
		}

		[Fact]
		public void WrongPassword_IsRefused()
		{
			// Swaps the fixture's password text inside the whole connection string, so that text
			// must appear only as the password value.
			string connectionString = _fixture.ConnectionString("Pooling=false").Replace(StandInServerFixture.Password, "wrong");
			using var connection = new OscarConnection(connectionString);
			var error = Assert.Throws<OscarException>(() => connection.Open());
			Assert.Contains("password", error.Message);
		}

		[Fact]
		public void NothingListening_Throws()
		{
			// Binding to port 0 lets the OS choose a free port, and stopping the listener at once
			// leaves nothing listening on it. Timeout=2 keeps the failing Open short.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			using var connection = new OscarConnection($"Host=127.0.0.1;Port={port};User Id=a;Password=b;Pooling=false;Timeout=2");
			Assert.ThrowsAny<Exception>(() => connection.Open());
		}
	}
}

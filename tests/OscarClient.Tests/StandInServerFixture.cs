using System;
using OscarServer;
using Xunit;

namespace OscarClient.Tests
{
	/// <summary>
	/// One stand-in server per test class, on a free loopback port.
	/// </summary>
	public sealed class StandInServerFixture : IDisposable
	{
		public const string User = "sysdba";
		public const string Password = "szoscar55";

		public StandInServerFixture()
		{
			Server = new OscarStandInServer(new OscarStandInServerOptions { User = User, Password = Password });
			Server.Start();
		}

		public OscarStandInServer Server { get; }

		/// <summary>
		/// A connection string for this server; extra settings are appended as given.
		/// </summary>
		public string ConnectionString(string extra = "")
		{
			return $"Host=127.0.0.1;Port={Server.Port};Database=OSRDB;User Id={User};Password={Password};{extra}";
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}
}

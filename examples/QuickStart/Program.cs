/*
 * Connects using a connection string built from up to four positional arguments. It then recreates
 * a two-column table, inserts two rows by running one parameterized command twice, and prints the
 * rows ordered by id.
 */
using System;
using System.Data.OscarClient;

// A short tour of the provider: connect, create a table, insert with parameters, read back.
// Usage: dotnet run --project examples/QuickStart -- [host] [port] [user] [password]
string host = args.Length > 0 ? args[0] : "127.0.0.1";
// Each argument that is not given falls back to its default, so passing only a host keeps the
// default port, user and password.
string port = args.Length > 1 ? args[1] : "2003";
string user = args.Length > 2 ? args[2] : "sysdba";
string password = args.Length > 3 ? args[3] : "szoscar55";
string connectionString = $"Host={host};Port={port};Database=OSRDB;User Id={user};Password={password}";

using var connection = new OscarConnection(connectionString);
connection.Open();
Console.WriteLine($"Connected to {connection.ServerVersion}");

// Both statements go in one command text separated by a semicolon, and dropping the table first
// lets the example run again without the create failing on an existing table.
using (var create = new OscarCommand("DROP TABLE IF EXISTS quickstart;CREATE TABLE quickstart (id INTEGER PRIMARY KEY, name VARCHAR(20))", connection))
	create.ExecuteNonQuery();

using (var insert = new OscarCommand("INSERT INTO quickstart (id, name) VALUES (:id, :name)", connection))
{
	insert.Parameters.Add(new OscarParameter("id", 1));
	insert.Parameters.Add(new OscarParameter("name", "hello"));
	insert.ExecuteNonQuery();
	// Parameters are reached by position, in the order they were added, so index 0 is id and index
	// 1 is name for the second row.
	insert.Parameters[0].Value = 2;
	insert.Parameters[1].Value = "world";
	insert.ExecuteNonQuery();
}

using (var select = new OscarCommand("SELECT id, name FROM quickstart ORDER BY id", connection))
using (OscarDataReader reader = select.ExecuteReader())
{
	while (reader.Read())
		Console.WriteLine($"{reader.GetInt32(0)}\t{reader.GetString(1)}");
}

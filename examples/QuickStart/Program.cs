using System;
using System.Data.OscarClient;

// A short tour of the provider: connect, create a table, insert with parameters, read back.
// Usage: dotnet run --project examples/QuickStart -- "Host=127.0.0.1;Port=2003;User Id=sysdba;Password=szoscar55"
string connectionString = args.Length > 0 ? args[0] : "Host=127.0.0.1;Port=2003;Database=OSRDB;User Id=sysdba;Password=szoscar55";

using var connection = new OscarConnection(connectionString);
connection.Open();
Console.WriteLine($"Connected to {connection.ServerVersion}");

using (var create = new OscarCommand("CREATE TABLE IF NOT EXISTS quickstart (id INTEGER PRIMARY KEY, name VARCHAR(20))", connection))
	create.ExecuteNonQuery();

using (var insert = new OscarCommand("INSERT INTO quickstart (id, name) VALUES (:id, :name)", connection))
{
	insert.Parameters.Add(new OscarParameter("id", DateTime.Now.Ticks % 100000));
	insert.Parameters.Add(new OscarParameter("name", "hello"));
	Console.WriteLine($"Inserted {insert.ExecuteNonQuery()} row(s)");
}

using (var select = new OscarCommand("SELECT id, name FROM quickstart ORDER BY id", connection))
using (OscarDataReader reader = select.ExecuteReader())
{
	while (reader.Read())
		Console.WriteLine($"{reader.GetInt64(0)}\t{reader.GetString(1)}");
}

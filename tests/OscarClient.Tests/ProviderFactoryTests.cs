/*
 * Drives the provider only through the generic DbProviderFactory types, which are
 * OscarFactory.Instance's connection string builder, connection, command, parameter, data adapter
 * and command builder. The helpers create a three-row table, fill a DataTable through an adapter
 * whose command builder derives the write commands, and find rows by ID. The tests check that
 * changes written back with Update land in the table, that the reader's schema table describes the
 * columns, and that a row deleted by another connection surfaces as a concurrency error.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OscarClient;
using System.Linq;
using Xunit;

namespace OscarClient.Tests
{
	public class ProviderFactoryTests : IClassFixture<StandInServerFixture>
	{
		private static readonly DbProviderFactory Factory = OscarFactory.Instance;
		private readonly StandInServerFixture _fixture;

		public ProviderFactoryTests(StandInServerFixture fixture)
		{
			_fixture = fixture;
		}

		private DbConnection Open()
		{
			// The fixture's connection string goes through the factory's builder before it reaches
			// the connection. Any key the builder fails to parse or reproduce would break every
			// test here.
			DbConnectionStringBuilder builder = Factory.CreateConnectionStringBuilder();
			builder.ConnectionString = _fixture.ConnectionString();
			DbConnection connection = Factory.CreateConnection();
			connection.ConnectionString = builder.ConnectionString;
			connection.Open();
			return connection;
		}

		private static DbCommand Command(DbConnection connection, string sql)
		{
			DbCommand command = Factory.CreateCommand();
			command.Connection = connection;
			command.CommandText = sql;
			return command;
		}

		private static void CreateTable(DbConnection connection, string name)
		{
			using (DbCommand command = Command(connection, "CREATE TABLE " + name + " (ID INTEGER PRIMARY KEY, NAME VARCHAR(20) NOT NULL, QTY INTEGER)"))
				command.ExecuteNonQuery();
			using (DbCommand command = Command(connection, "INSERT INTO " + name + " VALUES (1, 'one', NULL), (2, 'two', 2), (3, 'three', 3)"))
				command.ExecuteNonQuery();
		}

		private static DbDataAdapter Adapter(DbConnection connection, string table, out DataTable filled)
		{
			DbDataAdapter adapter = Factory.CreateDataAdapter();
			adapter.SelectCommand = Command(connection, "SELECT ID, NAME, QTY FROM " + table);
			// Attaching the command builder lets Update derive the INSERT, UPDATE and DELETE
			// commands from SelectCommand. Doing so relies on the ID primary key that CreateTable
			// declares.
			DbCommandBuilder builder = Factory.CreateCommandBuilder();
			builder.DataAdapter = adapter;
			filled = new DataTable();
			adapter.Fill(filled);
			return adapter;
		}

		private static DataRow Row(DataTable table, int id)
		{
			// Single throws when no row or more than one row has this ID.
			return table.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ID"]) == id);
		}

		[Fact]
		public void FillChangeAddDeleteAndUpdateThroughTheCommandBuilder()
		{
			using DbConnection connection = Open();
			CreateTable(connection, "PF_ITEMS");
			DbDataAdapter adapter = Adapter(connection, "PF_ITEMS", out DataTable table);
			Assert.Equal(3, table.Rows.Count);

			Row(table, 1)["NAME"] = "uno";
			table.Rows.Add(4, "four", DBNull.Value);
			Row(table, 2).Delete();
			// The changes are one modified row, one added row and one deleted row. Update must
			// report 3 affected rows in total.
			Assert.Equal(3, adapter.Update(table));

			using DbCommand select = Command(connection, "SELECT ID, NAME, QTY FROM PF_ITEMS ORDER BY ID");
			using DbDataReader reader = select.ExecuteReader();
			var rows = new System.Collections.Generic.List<string>();
			while (reader.Read())
				rows.Add(reader.GetInt32(0) + ":" + reader.GetString(1) + ":" + (reader.IsDBNull(2) ? "null" : reader.GetInt32(2).ToString()));
			// Row 2 is gone, row 1 keeps its NULL QTY and row 4 was inserted with a NULL QTY.
			Assert.Equal(new[] { "1:uno:null", "3:three:3", "4:four:null" }, rows);
		}

		[Fact]
		public void SchemaTableTellsKeyNullabilityAndSize()
		{
			using DbConnection connection = Open();
			CreateTable(connection, "PF_SCHEMA");
			using DbCommand select = Command(connection, "SELECT ID, NAME, QTY FROM PF_SCHEMA");
			using DbDataReader reader = select.ExecuteReader();
			DataTable schema = reader.GetSchemaTable();

			Assert.Equal(new[] { "ID", "NAME", "QTY" }, schema.Rows.Cast<DataRow>().Select(r => (string)r["BaseColumnName"]));
			// Only ID is the key. NAME is NOT NULL and ID is a primary key, so QTY is the only
			// column that allows NULL.
			Assert.Equal(new[] { true, false, false }, schema.Rows.Cast<DataRow>().Select(r => (bool)r["IsKey"]));
			Assert.Equal(new[] { false, false, true }, schema.Rows.Cast<DataRow>().Select(r => (bool)r["AllowDBNull"]));
			// Schema row 1 describes NAME, whose size of 20 comes from VARCHAR(20).
			Assert.Equal(20, schema.Rows[1]["ColumnSize"]);
			Assert.Equal("PF_SCHEMA", schema.Rows[1]["BaseTableName"]);
		}

		[Fact]
		public void UpdateOfARowAnotherConnectionDeletedIsAConcurrencyError()
		{
			using DbConnection connection = Open();
			CreateTable(connection, "PF_RACE");
			DbDataAdapter adapter = Adapter(connection, "PF_RACE", out DataTable table);
			// The delete runs on a second, separate connection, so the filled DataTable still
			// holds row 2 as unchanged.
			using (DbConnection other = Open())
			using (DbCommand delete = Command(other, "DELETE FROM PF_RACE WHERE ID = :id"))
			{
				DbParameter id = Factory.CreateParameter();
				id.ParameterName = "id";
				id.Value = 2;
				delete.Parameters.Add(id);
				Assert.Equal(1, delete.ExecuteNonQuery());
			}

			Row(table, 2)["NAME"] = "gone";
			// The derived UPDATE for row 2 affects no row because the row no longer exists.
			// DbDataAdapter reports that as a DBConcurrencyException.
			Assert.Throws<DBConcurrencyException>(() => adapter.Update(table));
		}
	}
}

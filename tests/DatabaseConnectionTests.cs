/*
 * xUnit tests that drive DatabaseConnection against a live server and check its static serverip
 * and connections fields. They also check that a new instance closes the previous one's
 * connection, which login a semicolon-separated argument selects, and that each typed parameter
 * helper round-trips a value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DatabaseSQL;
using Xunit;

// The tests share the library's static connection: each first sets its server.
public class DatabaseConnectionTests
{
    [Fact]
    public void DefaultServerOpensAndCountsTheHelper()
    {
        // Forcing a collection and waiting for finalizers lets any finalizer that changes
        // connections run before the baseline is read.
        new DatabaseConnection("");
        GC.Collect();
        GC.WaitForPendingFinalizers();
        int before = DatabaseConnection.connections;
        // The parameterless constructor is expected to add one to connections and pick the default
        // server.
        var db = new DatabaseConnection();
        Assert.Equal(before + 1, DatabaseConnection.connections);
        Assert.Equal(@".\sqlexpress", DatabaseConnection.serverip);
        db.PrimaryCommand.CommandText = "SELECT 1";
        // Comparing against 1L means the provider must return the scalar as a long.
        Assert.Equal(1L, db.PrimaryCommand.ExecuteScalar());
    }

    [Fact]
    public void ChosenServerAndLoginReplaceTheSharedConnection()
    {
        var old = new DatabaseConnection("");
        var db = new DatabaseConnection("localhost");
        // Building a second instance is expected to close the connection that the first one's
        // command holds.
        Assert.Equal(ConnectionState.Closed, old.PrimaryCommand.Connection.State);
        Assert.Equal("localhost", DatabaseConnection.serverip);
        // With only a server given, the user ID defaults to AppSqlUser, and a second field
        // replaces it.
        Assert.Contains("User ID=AppSqlUser", db.PrimaryCommand.Connection.ConnectionString);
        db = new DatabaseConnection("localhost;appuser;secret");
        Assert.Contains("User ID=appuser", db.PrimaryCommand.Connection.ConnectionString);
    }

    [Fact]
    public void IntegratedLoginFailureReachesTheCaller()
    {
        // A second field of true is expected to throw SqlException out of the constructor, yet
        // serverip still records the server.
        Assert.Throws<SqlException>(() => new DatabaseConnection("localhost;true"));
        Assert.Equal("localhost", DatabaseConnection.serverip);
    }

    [Fact]
    public void CommandsCarryEachTypedParameter()
    {
        var db = new DatabaseConnection("localhost");
        var row = new object[] { "abc", new byte[] { 1, 2 }, true, 42, new DateTime(2026, 3, 4, 5, 6, 7), 2.5 };
        Action[] helpers = { db.pa_Varchar, db.pa_VarBinary, db.pa_bool, db.SetIntParameter, db.pa_date, db.pa_float };
        for (int i = 0; i < 6; i++)
        {
            helpers[i]();
            db.Parameter.ParameterName = "@p" + i;
            db.Parameter.Value = row[i];
            db.PrimaryCommand.Parameters.Add(db.Parameter);
        }
        db.PrimaryCommand.CommandText = "CREATE TABLE t (s varchar(9), b varbinary(9), f bit, i int, d datetime, x float)";
        db.PrimaryCommand.ExecuteNonQuery();
        db.PrimaryCommand.CommandText = "INSERT INTO t VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
        // ExecuteNonQuery returns the rows affected, here the one inserted row.
        Assert.Equal(1, db.PrimaryCommand.ExecuteNonQuery());
        db.SecondaryCommand.CommandText = "SELECT * FROM t";
        db.Reader = db.SecondaryCommand.ExecuteReader();
        Assert.True(db.Reader.Read());
        // GetValues overwrites row in place, so the expected values show the provider's types: bit
        // and int come back as long, and datetime comes back as text in yyyy-MM-dd HH:mm:ss form.
        db.Reader.GetValues(row);
        Assert.Equal(new object[] { "abc", new byte[] { 1, 2 }, 1L, 42L, "2026-03-04 05:06:07", 2.5 }, row);
        db.Reader.Close();
        db.Adapter.SelectCommand = db.SecondaryCommand;
        // Fill returns the number of rows added, which is the single inserted row.
        Assert.Equal(1, db.Adapter.Fill(new DataSet()));
        db.PrimaryCommand.CommandText = "DROP TABLE t";
        db.PrimaryCommand.ExecuteNonQuery();
    }

    [Fact]
    public void CloseconClosesTheSharedConnection()
    {
        var db = new DatabaseConnection("");
        db.closecon();
        Assert.Equal(ConnectionState.Closed, db.PrimaryCommand.Connection.State);
        // A fresh instance is expected to reopen the shared connection that db's command still
        // references.
        new DatabaseConnection();
        Assert.Equal(ConnectionState.Open, db.PrimaryCommand.Connection.State);
    }
}

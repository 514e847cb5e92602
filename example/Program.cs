/*
 * Runs one round trip through DatabaseConnection. It creates a table, inserts one typed row
 * through the parameter helpers, reads the row back with a data reader and then with a
 * DataAdapter, drops the table and closes. PrimaryCommand carries the schema and insert
 * statements, while SecondaryCommand holds the SELECT that the reader and the adapter share.
 */
using System;
using System.Data;
using DatabaseSQL;

class Program
{
    static void Main(string[] args)
    {
        var db = new DatabaseConnection(args);
        db.PrimaryCommand.CommandText = "CREATE TABLE example (name varchar(9), data varbinary(9), paid bit, qty int, day datetime, price float)";
        db.PrimaryCommand.ExecuteNonQuery();
        // Insert fills these placeholders by naming each parameter "@p" plus the value's position.
        db.PrimaryCommand.CommandText = "INSERT INTO example VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
        Insert(db, "pen", new byte[] { 1, 2 }, true, 3, new DateTime(2026, 1, 5), 1.5);
        db.SecondaryCommand.CommandText = "SELECT * FROM example";
        db.Reader = db.SecondaryCommand.ExecuteReader();
        // Column 1 is varbinary, so it is cast to byte[] and printed as hex pairs, e.g. {1, 2}
        // prints as 01-02.
        while (db.Reader.Read())
            Console.WriteLine("{0} {1} {2} {3} {4} {5}", db.Reader[0], BitConverter.ToString((byte[])db.Reader[1]),
                db.Reader[2], db.Reader[3], db.Reader[4], db.Reader[5]);
        db.Reader.Close();
        db.Adapter.SelectCommand = db.SecondaryCommand;
        var set = new DataSet();
        db.Adapter.Fill(set);
        Console.WriteLine("Adapter rows: " + set.Tables[0].Rows.Count);
        db.PrimaryCommand.CommandText = "DROP TABLE example";
        db.PrimaryCommand.ExecuteNonQuery();
        db.closecon();
        Console.WriteLine("serverip: " + DatabaseConnection.serverip + ", connections: " + DatabaseConnection.connections);
    }

    static void Insert(DatabaseConnection db, params object[] values)
    {
        // Clearing first keeps parameters from an earlier call off the command.
        db.PrimaryCommand.Parameters.Clear();
        // helpers[i] pairs with values[i] by position, so values must follow the order string,
        // bytes, bool, int, DateTime, double; a seventh value would throw
        // IndexOutOfRangeException.
        Action[] helpers = { db.pa_Varchar, db.pa_VarBinary, db.pa_bool, db.SetIntParameter, db.pa_date, db.pa_float };
        for (int i = 0; i < values.Length; i++)
        {
            helpers[i]();
            db.Parameter.ParameterName = "@p" + i;
            db.Parameter.Value = values[i];
            db.PrimaryCommand.Parameters.Add(db.Parameter);
        }
        db.PrimaryCommand.ExecuteNonQuery();
    }
}

/*
 * Builds a SQL Server connection string from an optional "server;..." argument and keeps one
 * static connection that every instance shares and opens on construction. When given arguments,
 * the constructor rebuilds the static string, closes the old shared connection and replaces it,
 * then binds both commands to that shared connection. A static counter rises on each construction
 * and falls in the finalizer. The pa_ helpers and SetIntParameter each swap Parameter for a new
 * one of a fixed SQL type.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Threading;
namespace DatabaseSQL
{
    public class DatabaseConnection
    {
        /// <summary>
        /// Overwritten by every GetConnectionString call with the server name it resolved.
        /// </summary>
        public static String serverip = ".\\sqlexpress"; //can be a name or IPAddres saved.
        /// <summary>
        /// Changed only through Interlocked; it is lowered only when the garbage collector
        /// finalizes an instance.
        /// </summary>
        public static int connections = 0;

         /// <summary>
         /// Built from an empty argument, so it uses the default server and the built-in SQL login.
         /// </summary>
         static String constr = GetConnectionString(new string[]{""});
        public SqlDataReader Reader;
         static SqlConnection cnS = new SqlConnection(constr);
        
        /// <summary>
        /// Field initializers run before the constructor body, so this gets the string in effect
        /// before this constructor's arguments are applied; the commands below use cnS, not this
        /// connection.
        /// </summary>
        public SqlConnection Connection = new SqlConnection(constr);
        public SqlCommand PrimaryCommand = new SqlCommand();
        public SqlCommand SecondaryCommand = new SqlCommand();
        public SqlParameter Parameter = new SqlParameter();
        public SqlDataAdapter Adapter = new SqlDataAdapter();
        public DatabaseConnection(params String[] serverip)
        {
            // With no arguments the existing shared string and connection are reused as they are.
            if (serverip.Length != 0)
            {
                constr = GetConnectionString(serverip);
                closecon();
                cnS = new SqlConnection(constr);
            }
            Interlocked.Increment(ref connections);
            // An open failure propagates out of the constructor after the counter has already been
            // raised.
            opencon();
            PrimaryCommand.Connection = cnS;
            SecondaryCommand.Connection = cnS;
        }

        ~DatabaseConnection()
        {
            Interlocked.Decrement(ref connections);
        }

        static String  GetConnectionString(string[] serverip)
        {
            String servername;
            String dbname = "master";
            String username = "AppSqlUser";
            String password = "<password>";
            String integratedSecurity = "";
            servername = @".\sqlexpress";

            // Only the first argument is read, split as server;true or server;user;password.
            string[] span = serverip[0].Split(';');

            // An empty server part, such as ";true", keeps the default server.
            if (span[0]!="")
            servername = span[0];

            if (span.Length > 1)
            {
                // Example: "db01;true" gives "Data Source= db01 ;Initial Catalog=master;Integrated
                // Security=true;".
                if (span[1] == "true")
                {
                    integratedSecurity = "Integrated Security=true;";
                }
                else
                    if (span.Length > 2)
                    {
                        // Example: "db01;sa;pw" logs in as sa with password pw; a two-part value
                        // other than "true", such as "db01;sa", leaves the authentication part
                        // empty.
                        username = span[1];
                        password = span[2];
                        integratedSecurity = "Integrated Security=false;User ID=" + username + ";Password=" + password;
                    }
                
            
            }
            else
            {
                // A server name with no further parts falls back to the built-in SQL login.
                integratedSecurity = "Integrated Security=false;User ID=" + username + ";Password=" + password;
            }

            DatabaseConnection.serverip = servername;
            
            return "Data Source= " + servername+" ;Initial Catalog=" + dbname +";"+ integratedSecurity;
            
        }

     
        
        /*if close connection*/
        public void closecon()
        {
             // Only an open connection is closed, and any error from Close is swallowed.
             if (cnS.State == System.Data.ConnectionState.Open)
             {
                    try{
                    cnS.Close();
                    }
                    catch{}
                }
          }
                /*if open connection*/

                public void opencon()
                {
                    // Open is attempted for any state other than Open; the catch only rethrows, so
                    // the caller sees the exception.
                    if (cnS.State != ConnectionState.Open)
                    {
                        try
                        {
                            cnS.Open();
                        }
                        catch
                        {
                        throw;
                        }
                    }
                }


                /*varchar parameter creation*/
                public void pa_Varchar()
                {
                    // Each of these helpers replaces Parameter with a fresh object, so the name,
                    // value and direction set on the previous one don't carry over.
                    Parameter = new SqlParameter();
                    Parameter.SqlDbType = SqlDbType.VarChar;
                }


        /*VarBinary parameter creation*/
        public void pa_VarBinary()
        {
                    Parameter = new SqlParameter();
                    Parameter.SqlDbType = SqlDbType.VarBinary;
        }

                /*Boolean parameter creation*/
                public void pa_bool(){
                   Parameter=new SqlParameter();
                   Parameter.SqlDbType = SqlDbType.Bit;
                }
 
                /*integer parameter creation*/
                public void SetIntParameter(){
                    Parameter=new SqlParameter();
                    Parameter.SqlDbType=SqlDbType.Int;}

                /*date parameter creation*/
                public void pa_date(){
                   Parameter=new SqlParameter();
                   Parameter.SqlDbType=SqlDbType.DateTime;
                  }

                /*float parameter creation*/
                public void pa_float(){
                        Parameter=new SqlParameter();
                        Parameter.SqlDbType=SqlDbType.Float;
        }

    }
}

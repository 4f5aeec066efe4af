using System;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs the pages' inline SQL, as they give it, on the database that the connection string names.
/// </summary>
public class DBEngine
{
    string connectionString;

    public DBEngine(string connectionString)
    {
        this.connectionString = connectionString;
    }

    public DataTable GetDataTable(string table, string columns, string where)
    {
        DataTable dt = new DataTable();
        using (SqlDataAdapter da = new SqlDataAdapter("select " + columns + " from " + table + " where " + where, connectionString))
        {
            da.Fill(dt);
        }
        return dt;
    }

    /// <summary>
    /// The database server's current date and time.
    /// </summary>
    public DateTime GetDate()
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand("select getdate()", con))
        {
            con.Open();
            return Convert.ToDateTime(cmd.ExecuteScalar());
        }
    }
}

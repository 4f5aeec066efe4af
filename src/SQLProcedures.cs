using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public static class SQLProcedures
{
    /// <summary>
    /// Runs the stored procedure on DBConnectionDefault with a parameter for each filled name,
    /// typed by its code ("I" int, else varchar), and returns its first result.
    /// </summary>
    public static DataTable SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand(procedure, con))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < names.Length; i++)
            {
                if (!string.IsNullOrEmpty(names[i]))
                {
                    if (types[i] == "I")
                    {
                        cmd.Parameters.Add("@" + names[i], SqlDbType.Int).Value = Convert.ToInt32(values[i]);
                    }
                    else
                    {
                        cmd.Parameters.Add("@" + names[i], SqlDbType.VarChar).Value = values[i];
                    }
                }
            }
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(dt);
            }
        }
        return dt;
    }
}

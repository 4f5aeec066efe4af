using System;
using System.Data;
using System.Globalization;

public class Converter
{
    static readonly NumberFormatInfo Indian = new NumberFormatInfo { NumberGroupSizes = new[] { 3, 2 } };

    /// <summary>
    /// The edit format of a date box; "Date" is the only kind the pages ask for.
    /// </summary>
    public string GetDateFormat(string type)
    {
        return "dd-MM-yyyy";
    }

    /// <summary>
    /// Two decimals in Indian digit grouping (12,34,567.89), the sign kept.
    /// </summary>
    public string getFormattedvaluewithoriginalsign(decimal value)
    {
        return value.ToString("N2", Indian);
    }

    /// <summary>
    /// Indian digit grouping with two decimals, or four where the value has digits past the second.
    /// </summary>
    public string getFormattedvaluecheckorginaldecimaltwoorfour(decimal value)
    {
        return value.ToString(decimal.Round(value, 2) == value ? "N2" : "N4", Indian);
    }

    /// <summary>
    /// Two decimals in US digit grouping (1,234,567.89).
    /// </summary>
    public string formatmoneyinUs(decimal value)
    {
        return value.ToString("N2", CultureInfo.GetCultureInfo("en-US"));
    }

    /// <summary>
    /// The table's rows as XML: a Row element a row, with a child a column.
    /// </summary>
    public string ConvertDataTableToXML(DataTable table)
    {
        DataSet ds = new DataSet("Data");
        DataTable rows = table.Copy();
        rows.TableName = "Row";
        ds.Tables.Add(rows);
        return ds.GetXml();
    }
}

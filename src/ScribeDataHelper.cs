/*
 * Conversion and SQLite command helpers for the local databases. Query results are read row by row
 * into column-name-to-value dictionaries, then mapped onto typed objects by going through JSON
 * text. Insert and update commands are built from a column-to-value dictionary whose keys become
 * both the column names and the named parameters. It also Base64-encodes strings, which the user
 * database code applies to stored passwords.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Scribe Data Helper
/// </summary>
public class ScribeDataHelper
{
    /// <summary>
    /// Serializes the dictionary with MiniJSON and parses the text with JsonUtility, so only fields
    /// JsonUtility can map on T are filled; keys with no matching field are ignored.
    /// </summary>
    public static T DictionaryToObject<T>(Dictionary<string, object> obj)
    {
        string json = MiniJSON.Json.Serialize(obj);
        return JsonUtility.FromJson<T>(json);
    }

    /// <summary>
    /// The reverse direction: JsonUtility output parsed by MiniJSON, giving null if the parse does
    /// not yield a dictionary.
    /// </summary>
    public static Dictionary<string, object> ObjectToDictionary(System.Object obj)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        string json = JsonUtility.ToJson(obj);
        return MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
    }

    public static T JSONToObject<T>(string jsonString)
    {
        T respObj = JsonUtility.FromJson<T>(jsonString);
        return respObj;
    }

    /// <summary>
    /// Reads the reader to its end, producing one dictionary per row keyed by column name, then
    /// closes it if it is still open, so the caller cannot read it again. Two columns with the same
    /// name in one row make Add throw.
    /// </summary>
    public static List<Dictionary<string, object>> PopulateListAsDictionary(System.Data.IDataReader datareader)
    {
        var respList = new List<Dictionary<string, object>>();

        while (datareader.Read())
        {
            var fieldVals = new Dictionary<string, object>();

            for (int n = 0; n < datareader.FieldCount; n++)
            {
                fieldVals.Add(datareader.GetName(n), datareader.GetValue(n));
            }

            respList.Add(fieldVals);
        }

        if (datareader.IsClosed == false)
        {
            datareader.Close();
        }

        return respList;
    }

    /// <summary>
    /// Maps each row dictionary to T through DictionaryToObject, keeping the row order.
    /// </summary>
    public static List<T> PopulateList<T>(System.Data.IDataReader datareader)
    {
        var respList = PopulateListAsDictionary(datareader);

        var objResp = new List<T>();

        //Convert to Object
        foreach (var itm in respList)
        {
            var fieldVals = DictionaryToObject<T>(itm);

            objResp.Add(fieldVals);
        }

        return objResp;
    }

    public static IDbCommand CreateReferenceCommand(IDbCommand cmdObj, string RefName, Dictionary<string, object> Param)
    {
        var sql = "INSERT INTO " + RefName + "(" + string.Join(",", Param.Keys.ToArray()) + ") "
            + "VALUES(@" + string.Join(",@", Param.Keys.ToArray()) + ")";

        cmdObj.CommandText = sql;

        foreach (var itm in Param.Keys)
        {
            var colValue = new SqliteParameter((itm.StartsWith("@") ? itm : "@" + itm), Param[itm]);

            cmdObj.Parameters.Add(colValue);
        }

        return cmdObj;
    }

    public static IDbCommand UpdateReferenceCommand(IDbCommand cmdObj, string RefName, Dictionary<string, object> Param, string FieldID, string FieldValue)
    {
        string setVal = "";
        foreach (var itm in Param.Keys)
        {
            setVal += itm.Replace("@", "") + "=" + (itm.StartsWith("@") ? itm : "@" + itm) + ",";
        }
        setVal = setVal.Substring(0, setVal.Length - 1);
        var sql = "UPDATE " + RefName + " SET " + setVal + " WHERE " + FieldID + "=@" + FieldID;

        cmdObj.CommandText = sql;

        foreach (var itm in Param.Keys)
        {
            var colValue = new SqliteParameter((itm.StartsWith("@") ? itm : "@" + itm), Param[itm]);

            cmdObj.Parameters.Add(colValue);
        }

        var p = new SqliteParameter((FieldID.StartsWith("@") ? FieldID : "@" + FieldID), FieldValue);

        cmdObj.Parameters.Add(p);

        return cmdObj;
    }

    /// <summary>
    /// Returns Base64 of the UTF-8 bytes, and SimpleDecrypt reverses it, so the stored text
    /// round-trips exactly.
    /// </summary>
    public static string SimpleEncrypt(string msg)
    {
        return ToBase64String(msg);
    }

    public static string SimpleDecrypt(string encmsg)
    {
        return FromBase64String(encmsg);
    }

    public static string ToBase64String(string msg)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(msg));
    }

    /// <summary>
    /// Convert.FromBase64String throws a FormatException on text that is not valid Base64.
    /// </summary>
    public static string FromBase64String(string msg)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(msg));
    }
}

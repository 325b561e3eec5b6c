/*
 * Runs queries against an Access database file over ODBC and returns the rows as JSON objects
 * keyed by column name. Each stage of ExecuteReaderToJson prints the query, then wraps its failure
 * in an exception naming the stage. IsTablesExists probes tables by reading one row from each.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;

namespace Scout.Common14.BEST
{
    public static class DBHelper
    {
        public static List<JObject> ExecuteReaderToJson(FileInfo dbFile, string query)
        {
            // A missing file throws here instead of reaching the driver.
            if (!dbFile.Exists)
            {
                throw new Exception("DBFile doesn't exists.");
            }

            OdbcDataReader reader = null;
            JArray array = null;

            using (OdbcConnection conn = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};DBQ=" + dbFile.FullName))
            {
                OdbcCommand cmd = new OdbcCommand(query, conn);

                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    Console.WriteLine("query=\"" + query + "\"");
                    throw new Exception("Unable to connect to mdb.", e);
                }

                try
                {
                    reader = cmd.ExecuteReader();
                }
                catch (Exception e)
                {
                    Console.WriteLine("query=\"" + query + "\"");
                    throw new Exception("Unable to execute reader on mdb.", e);
                }
                try
                {
                    array = ToJson(reader);
                }
                catch (Exception e)
                {
                    Console.WriteLine("query=\"" + query + "\"");
                    throw new Exception("Unable to serialize reader as a jarray.", e);
                }
            }

            // Each element is a row object, so the cast holds; an empty result gives an empty
            // list.
            return array.Cast<JObject>().ToList();
        }

        public static bool IsTablesExists(FileInfo dbFile, List<string> tables)
        {
            if (!dbFile.Exists)
            {
                throw new Exception("DBFile doesn't exists.");
            }

            using (OdbcConnection conn = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};DBQ=" + dbFile.FullName))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new Exception("Unable to connect to mdb.", e);
                }

                try
                {
                    foreach (var table in tables)
                    {
                        // Any table that can't be read makes the whole check false, and an empty
                        // list returns true. A missing file or a failed connection still throws.
                        using (OdbcCommand cmd = new OdbcCommand("SELECT TOP 1 * FROM " + table, conn))
                        try
                        {
                            cmd.ExecuteReader().Close();
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Unable to execute reader on mdb.", e);
                        }
                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private static JArray ToJson(OdbcDataReader reader)
        {
            // Rows pass through JSON text and are parsed back so that callers get JObject tokens.
            return JArray.Parse(JsonConvert.SerializeObject(Serialize(reader), Formatting.Indented));
        }

        private static IEnumerable<Dictionary<string, object>> Serialize(OdbcDataReader reader)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

            List<string> cols = new List<string>();

            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Column names are read once before the rows, and each value is then looked up by
                // name.
                cols.Add(reader.GetName(i));
            }

            while (reader.Read())
            {
                rows.Add(Serialize(cols, reader));
            }

            return rows;
        }

        private static Dictionary<string, object> Serialize(IEnumerable<string> cols, OdbcDataReader reader)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();

            foreach (string col in cols)
            {
                // Add throws if two columns share a name, which ExecuteReaderToJson reports as a
                // serialization failure.
                row.Add(col, reader[col]);
            }

            return row;
        }
    }
}

/*
 * Keeps a static registry of named IDatabase connections and routes select, insert, update and
 * delete through it. Each query call first fills its placeholders with arguments cleaned by the
 * named connection. It then runs the query on that connection or, when redirectToNetwork is set,
 * posts it with the connection's JSON details to server:port and decodes the JSON reply. Select
 * results are also written to the debug log as a padded text table. An unknown name is logged and
 * answered with an empty list or 0 rather than an exception.
 */
using EVVOVANDatabase;
using EVVOVANTools;


using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

namespace FennoTro
{
    public class Database
    {
        /// <summary>
        /// Shared by every caller in the process; add replaces an existing entry with the same name
        /// instead of throwing.
        /// </summary>
        private static Dictionary<String, IDatabase> databaseList = new Dictionary<String, IDatabase>();

        /// <summary>
        /// server and port are read only when this is true, and are then used for every query type.
        /// </summary>
        public static bool redirectToNetwork = false;
        public static String server = null;
        public static String port = null;

        /// <summary>
        /// Add a database connection to be used at a later point
        /// </summary>
        /// <param name="name">Name to be used as the lookup key</param>
        /// <param name="database">IDatabase object to lookup with name</param>
        public static void add(String name, IDatabase database)
        {
            if (Database.databaseList.ContainsKey(name))
            {
                EVVOVANTools.Debug.writeLine("Replacing Database Connection '" + name + "'", EVVOVANTools.ErrorLevel.normal, EVVOVANTools.ErrorType.database);
                Database.databaseList[name] = database;
            }
            else
            {
                EVVOVANTools.Debug.writeLine("Adding Database Connection '" + name + "'", EVVOVANTools.ErrorLevel.normal, EVVOVANTools.ErrorType.database);
                Database.databaseList.Add(name, database);
            }
        }
        /// <summary>
        /// Check whether database has been added to the list
        /// </summary>
        /// <param name="name">Name of database to check for inside the list</param>
        public static bool has(String name)
        {
            return Database.databaseList.ContainsKey(name);
        }

        /// <summary>
        /// Get a database object by name
        /// </summary>
        /// <param name="name">Name of the database to get</param>
        /// <returns></returns>
        public static IDatabase get(String name)
        {
            // The indexer throws KeyNotFoundException for an unknown name, so callers check has
            // first.
            return Database.databaseList[name];
        }

        /// <summary>
        /// Make a network database call to the open ip and port
        /// </summary>
        /// <param name="name">Database name</param>
        /// <param name="queryType">Query type (select,insert,update,delete)</param>
        /// <param name="query">SQL Query to perform</param>
        /// <returns>Response to the call</returns>
        protected static String makeNetworkDatabaseCall(String name, String queryType, String query)
        {
            IDatabase database = Database.databaseList[name];
            // action and query are added to the connection's details, so one post carries both the
            // connection data and the SQL.
            Dictionary<String, String> post = database.getJSONConnectionDetails();

            post["action"] = queryType;
            post["query"] = query;

            return EVVOVANTools.Network.post("http://" + Database.server + ":" + Database.port + "/", post);
        }

        /// <summary>
        /// Get the maximum width of the values from results to be used in the Dumping function
        /// </summary>
        /// <param name="results">List of Dictionary results</param>
        /// <returns>List of ints containing the maximum widths for the row in the list</returns>
        protected static List<int> getMaxColumnWidth(List<Dictionary<String, String>> results)
        {
            // Widths are matched to columns by position in each row's key order, so every row must
            // list the same keys in the same order; e.g. keys id and name start with widths 2 and
            // 4 before any value is measured.
            List<int> maxWidth = new List<int>();

            for (int j = 0; j < results.Count; j++)
            {
                foreach (Dictionary<String, String> line in results)
                {
                    if (j == 0)
                    {
                        foreach (String key in line.Keys)
                        {
                            maxWidth.Add(key.Length);
                        }
                    }
                    else
                    {
                        List<String> keys = line.Keys.ToList<String>();
                        for (int i = 0; i < keys.Count; i++)
                        {
                            String value = line[keys[i]];
                            if (maxWidth[i] < value.Length)
                            {
                                maxWidth[i] = value.Length;
                            }
                        }
                    }
                }
            }
            return maxWidth;
        }

        /// <summary>
        /// Dump the select results data
        /// </summary>
        /// <param name="results">Results from the select statement</param>
        protected static void dumpSelectResults(List<Dictionary<String, String>> results)
        {

            // Execution continues after this message: the count line still logs 'Found '0' rows.'
            // and the loops below do nothing.
            if (results.Count == 0)
            {
                Debug.writeLine("No Results Found", ErrorLevel.information, EVVOVANTools.ErrorType.database);
            }

            List<int> maxWidth = getMaxColumnWidth(results);

            Debug.writeLine("Found '" + results.Count.ToString() + "' rows.", ErrorLevel.information, EVVOVANTools.ErrorType.database);
            for (int i = 0; i < results.Count; i++)
            {
                Dictionary<String, String> line = results[i];
                List<String> keys = line.Keys.ToList<String>();
                // The header of key names is written once, just before the first data row.
                if (i == 0)
                {
                    String headerRow = "|";
                    for (int j = 0; j < keys.Count; j++)
                    {
                        String keyName = keys[j];
                        // PadRight never truncates, so a value longer than its width only widens
                        // its own row.
                        String workingKeyName = keyName.PadRight(maxWidth[j], ' ');
                        headerRow += workingKeyName + "|";
                    }
                    Debug.writeLine(headerRow, ErrorLevel.information, EVVOVANTools.ErrorType.database);

                }
                
                // Example: widths 2 and 5 with the row id=7, name=Ann produce |7 |Ann  |.
                String newRow = "|";

                for (int j = 0; j < keys.Count; j++)
                {
                    String keyName = keys[j];
                    String value = line[keyName];
                    String workingKeyName = value.PadRight(maxWidth[j], ' ');
                    newRow += workingKeyName + "|";
                }
                        
                Debug.writeLine(newRow, ErrorLevel.information, EVVOVANTools.ErrorType.database);
            }
        }

        /// <summary>
        /// Select query on a database
        /// </summary>
        /// <param name="name">Database to use</param>
        /// <param name="query">SQL string, Formatted to be of the same syntax as currentDecimal.ToString(formatString), 
        /// Placeholders are forced to be declared in the same order as they are placed in query.
        /// Placeholders, {0} = first, {1} = second etc.</param>
        /// <param name="arguments">Arguments to use with placeholders in query</param>
        /// <returns>The list of dictionary row results values</returns>
        public static List<Dictionary<String,String>> select(String name, String query, params object[] arguments)
        {

            // Formatting runs before the name check, so an unknown name reaches formatString
            // first; its catch returns the query unformatted for that case, and the check below
            // then logs it.
            query = Database.formatString(name, query, arguments);

            if (Database.has(name) == true)
            {
                if (Database.redirectToNetwork)
                {
                    String response = Database.makeNetworkDatabaseCall(name, "select", query);
                    // The server must answer with a JSON array of objects whose values are all
                    // strings.
                    List<Dictionary<String, String>> results = EVVOVANTools.JSON.decode<List<Dictionary<String, String>>>(response);

                    Database.dumpSelectResults(results);

                    return results;
                }
                else
                {
                    List<Dictionary<String, String>> results = Database.databaseList[name].select(query);

                    Database.dumpSelectResults(results);
                    return results;
                }
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                // Callers get an empty list, never null, for an unknown database.
                return new List<Dictionary<string, string>>();
            }
        }

        /// <summary>
        /// Insert query on a database
        /// </summary>
        /// <param name="name">Database to use</param>
        /// <param name="query">SQL string, Formatted to be of the same syntax as currentDecimal.ToString(formatString), 
        /// Placeholders are forced to be declared in the same order as they are placed in query.
        /// Placeholders, {0} = first, {1} = second etc.</param>
        /// <param name="arguments">Arguments to use with placeholders in query</param>
        /// <returns>the next identity of the auto-increment option in the database</returns>
        public static int insert(String name, String query, params object[] arguments)
        {
            // The returned number comes from the server reply or from the connection; 0 is also
            // what an unknown database yields.
            query = Database.formatString(name, query, arguments);

            if (Database.has(name) == true)
            {
                if (Database.redirectToNetwork == true)
                {
                    String response = Database.makeNetworkDatabaseCall(name, "insert", query);

                    // The reply must be a bare JSON integer.
                    return EVVOVANTools.JSON.decode<int>(response);
                }
                else
                {
                    return Database.databaseList[name].insert(query);
                }
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                return 0;
            }
        }

        /// <summary>
        /// Update query on a database
        /// </summary>
        /// <param name="name">Database to use</param>
        /// <param name="query">SQL string, Formatted to be of the same syntax as currentDecimal.ToString(formatString), 
        /// Placeholders are forced to be declared in the same order as they are placed in query.
        /// Placeholders, {0} = first, {1} = second etc.</param>
        /// <param name="arguments">Arguments to use with placeholders in query</param>
        /// <returns>number of rows affected by the update</returns>
        public static int update(String name, String query, params object[] arguments)
        {
            // Follows the same path as insert, with update sent as the query type.
            query = Database.formatString(name, query, arguments);

            if (Database.has(name) == true)
            {
                if (Database.redirectToNetwork == true)
                {
                    String response = Database.makeNetworkDatabaseCall(name, "update", query);

                    return EVVOVANTools.JSON.decode<int>(response);
                }
                else
                {
                    return Database.databaseList[name].update(query);
                }
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                return 0;
            }
        }

        /// <summary>
        /// Delete query on a database
        /// </summary>
        /// <param name="name">Database to use</param>
        /// <param name="query">SQL string, Formatted to be of the same syntax as currentDecimal.ToString(formatString), 
        /// Placeholders are forced to be declared in the same order as they are placed in query.
        /// Placeholders, {0} = first, {1} = second etc.</param>
        /// <param name="arguments">Arguments to use with placeholders in query</param>
        /// <returns>number of rows affected by the delete</returns>
        public static int delete(String name, String query, params object[] arguments)
        {
            // Follows the same path as insert, with delete sent as the query type.
            query = Database.formatString(name, query, arguments);

            if (Database.has(name) == true)
            {
                if (Database.redirectToNetwork == true)
                {
                    String response = Database.makeNetworkDatabaseCall(name, "delete", query);

                    return EVVOVANTools.JSON.decode<int>(response);
                }
                else
                {
                    return Database.databaseList[name].delete(query);
                }
            }
            else
            {
                Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                return 0;
            }
        }

        /// <summary>
        /// Format a string replacing the placeholders decimal and cleaning arguments of undesired symbols
        /// </summary>
        /// <param name="name">Database name key to use connection</param>
        /// <param name="query">String containing the sql</param>
        /// <param name="arguments">Arguments that will be formatted into the query using placeholders</param>
        /// <returns>The string processed to contain cleaned arguments</returns>
        protected static String formatString(String name, String query, Object[] arguments)
        {
            try
            {
                // Null arguments become empty strings so neither clean nor String.Format sees a
                // null; an array passed explicitly by the caller is changed in place.
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i] == null)
                    {
                        arguments[i] = "";
                    }
                }

                if (arguments.Length > 0)
                {
                    // The values returned by the connection's clean fill {0}, {1} and so on; e.g.
                    // "SELECT * FROM t WHERE id={0}" with 5 yields id=5 if clean returns 5
                    // unchanged.
                    return String.Format(query, Database.databaseList[name].clean(arguments));
                }
                else
                {
                    // Without arguments String.Format is not called, so literal braces in the
                    // query stay as written.
                    return query;
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Error in query string format", ErrorLevel.emergency, EVVOVANTools.ErrorType.database, e);
                Debug.writeLine("Query: " + query, ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                Debug.writeLine("Arguments Count: " + arguments.Length, ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                for (int i = 0; i < arguments.Length; i++)
                {
                    // Nulls were already replaced above, so each argument can be printed with
                    // ToString.
                    Debug.writeLine("Argument " + i + ": " + arguments[i].ToString(), ErrorLevel.emergency, EVVOVANTools.ErrorType.database);
                }
                // An unknown database is answered empty by the caller; any other failure must not run the raw query.
                if (Database.has(name)) throw;
                return query;
            }
        }
    }
}

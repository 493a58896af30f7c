using System;
using System.Collections.Generic;

namespace EVVOVANDatabase
{
    /// <summary>
    /// Receives one batch of rows from selectIncremental, with the argument that was passed to it.
    /// </summary>
    public delegate void SelectIncrementalBatchCallBack(List<Dictionary<String, String>> rows, Object arguments);

    public class DatabaseColumn
    {
        public String name;
        public String type;

        public DatabaseColumn(String name, String type)
        {
            this.name = name;
            this.type = type;
        }
    }

    /// <summary>
    /// A database connection. select, insert, update and delete also take values bound to ? markers.
    /// </summary>
    public interface IDatabase
    {
        List<String> getTableNames();

        List<DatabaseColumn> getColumns(String tableName);

        void dropTable(String tableName);

        void createTable(String tableName, List<DatabaseColumn> columns);

        /// <returns>Rows as column name to value</returns>
        List<Dictionary<String, String>> select(String query, params Object[] values);

        /// <returns>The new row's id</returns>
        int insert(String query, params Object[] values);

        /// <returns>The rows affected</returns>
        int update(String query, params Object[] values);

        /// <returns>The rows affected</returns>
        int delete(String query, params Object[] values);

        void selectIncremental(String query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments);

        /// <summary>
        /// Cleans argument values of undesired symbols before they are formatted into a query.
        /// </summary>
        Object[] clean(Object[] arguments);

        /// <summary>
        /// What the network database server needs to open the same database.
        /// </summary>
        Dictionary<String, String> getJSONConnectionDetails();
    }
}

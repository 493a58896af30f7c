/*
 * Copies a source IDatabase into a target IDatabase, with an optional prefix on every target table
 * name. convert must run structure before data. convertStructureOnly drops and recreates each
 * target table with the source's columns. convertDataOnly then reads each source table through
 * selectIncremental, which hands rows to processRow with the table name as its argument.
 * processRow turns each batch into one multi-row insert with backtick-quoted names and
 * single-quoted values, and sends it to the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOVANDatabase;
using EVVOVANTools;

namespace FennoTro
{
    public class DatabaseConverter
    {
        protected IDatabase from = null;
        protected IDatabase to = null;
        /// <summary>
        /// Defaults to empty, so target tables keep their source names unless the three-argument
        /// constructor supplies a prefix.
        /// </summary>
        protected string toTableNamePrefix = "";
        /// <summary>
        /// Neither constructor sets this; when true, processRow also appends every insert to
        /// out.sql in the working directory.
        /// </summary>
        protected bool toFile = false;

        public DatabaseConverter(IDatabase from, IDatabase to)
        {
            this.from = from;
            this.to = to;
        }

        public DatabaseConverter(IDatabase from, IDatabase to, string toTableNamePrefix)
        {
            this.from = from;
            this.to = to;
            this.toTableNamePrefix = toTableNamePrefix;
        }

        public void convertStructureOnly()
        {
            EVVOVANTools.Debug.writeLine("Creating structure for converting database", ErrorLevel.low, ErrorType.database);

            List<string> tableNames = from.getTableNames();

            foreach (string tableName in tableNames)
            {
                string newTableName = toTableNamePrefix + tableName;
                

                EVVOVANTools.Debug.writeLine("Creating table '" + newTableName + "'", ErrorLevel.low, ErrorType.database);
                // Dropping first means each run recreates the table empty, so any rows already in
                // the target table are lost.
                to.dropTable(newTableName);

                List<DatabaseColumn> columns = from.getColumns(tableName);
                to.createTable(newTableName, columns);

            }
        }

        /// <summary>
        /// Reads the keys of the first row only; an empty batch yields an empty list.
        /// </summary>
        protected List<string> getColumnNames(List<Dictionary<string,string>> rows)
        {
            if (rows.Count==0) return new List<string>();

            Dictionary<string, string> row = rows[0];

            return row.Keys.ToList();
        }

        /// <summary>
        /// Values come out in this row's own key order, and processRow pairs them with the key list
        /// taken from the first row.
        /// </summary>
        protected List<string> getValues(Dictionary<string, string> row)
        {
            List<string> values = new List<string>();

            foreach (string key in row.Keys)
            {
                string value=row[key];
                // Quotes are doubled; a backslash is an ordinary character in the target's SQL and
                // stays as it is. For example, a\'b becomes a\''b.
                value = value.Replace("'", "''");
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Doubles backticks so a name can sit between backtick quotes, e.g. a`b becomes `a``b`;
        /// null is returned as is.
        /// </summary>
        protected string escapeName(string name)
        {
            if (name == null) return name;
            return name.Replace("`", "``");
        }

        public void processRow(List<Dictionary<string, string>> rows,object arguments)
        {

            // An empty batch produces no statement, since an insert with no values list could not
            // be built.
            if (rows.Count==0) return;

            
            // arguments is the unprefixed source table name that convertDataOnly passed to
            // selectIncremental; the prefix is added when the query is built.
            string tableName = (string)arguments;

            EVVOVANTools.Debug.writeLine("Processing '" + rows.Count.ToString() + "' rows for table '" + tableName + "'", ErrorLevel.low, ErrorType.database);
            
        

            List< string > columnNames = getColumnNames(rows);

            List<string> insertValues = new List<string>();
            foreach (Dictionary<string, string> row in rows)
            {
                List<string> values = getValues(row);

                // Every value is quoted as a string whatever its column type, e.g. {id:"1",
                // name:"O'Neil"} gives ('1','O''Neil').
                string rowStr = "('" + string.Join("','", values.ToArray()) + "')";

                insertValues.Add(rowStr);
            }

            

            string insertEntries = string.Join(",", insertValues.ToArray());
            string insertColums = string.Join("`,`", columnNames.Select(escapeName).ToArray());

            // With prefix "old_", table users and columns id,name this builds: insert into
            // `old_users` (`id`,`name`) values ('1','a'),('2','b');
            string query = "insert into `" + escapeName(toTableNamePrefix + tableName) + "` (`" + insertColums + "`) values " + insertEntries+";";

            if (toFile)
            {
                // Queries are appended with no newline between them.
                System.IO.File.AppendAllText("out.sql", query);
            }


            try
            {
                to.insert(query);
            }
            catch (Exception e)
            {
                // Wrapping rethrows with the original exception's text, which ends the whole
                // conversion at the failing batch.
                throw new Exception("Failed Inserting query " + e.ToString());
            }
            
        }

        public void convertDataOnly()
        {
            EVVOVANTools.Debug.writeLine("Starting to convert data.", ErrorLevel.low, ErrorType.database);

            List<string> tableNames = from.getTableNames();

            // One callback serves every table; the table name travels through the arguments object
            // instead.
            SelectIncrementalBatchCallBack callback = new SelectIncrementalBatchCallBack(processRow);

            foreach (string tableName in tableNames)
            {
                EVVOVANTools.Debug.writeLine("Processing Table '" + tableName + "'", ErrorLevel.low, ErrorType.database);

                string query = "select * from `" + escapeName(tableName) + "`;";

                // Passes 1000 along with the callback and the table name, which comes back to
                // processRow as arguments.
                from.selectIncremental(query,1000, callback, tableName);
          

            }

            EVVOVANTools.Debug.writeLine("Completed converting data.");
        }


        public void convert()
        {
            EVVOVANTools.Debug.writeLine("Starting database conversion.", ErrorLevel.low, ErrorType.database);


            // Structure comes first because the inserts target the prefixed tables that
            // convertStructureOnly creates.
            convertStructureOnly();
            
            convertDataOnly();
        }


       


    }
}

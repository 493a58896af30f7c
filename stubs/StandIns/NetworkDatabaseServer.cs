// Stand-in for the network database server: runs each posted query on the database that the
// posted connection details name (an Access stand-in file) and answers in JSON.
using System.Collections.Specialized;
using EVVOVANDatabase;
using EVVOVANTools;

namespace StandIns
{
    class NetworkDatabaseServer
    {
        public static string answer(NameValueCollection form)
        {
            IDatabase database = new MSAccessDatabase(form["path"]);
            string query = form["query"];
            switch (form["action"])
            {
                case "select":
                    return JSON.encode(database.select(query));
                case "insert":
                    return JSON.encode(database.insert(query));
                case "update":
                    return JSON.encode(database.update(query));
                case "delete":
                    return JSON.encode(database.delete(query));
                default:
                    throw new System.ArgumentException("Unknown action");
            }
        }
    }
}

/*
 * Reads the configuration on construction, so it is loaded before process() looks up any keys.
 * process() turns each configured client hash into a user and drops users that fail isValid. It
 * then runs each remaining user's processing in turn, logging the counts at each stage.
 */
using System.Collections.Generic;

namespace PCGeneric
{
    using EVVOVANTools;

    /*
     * The actual PC Generic Program Core.
     */
    public class PCGenericProcessor
    {
        public const string appVersion = "2.75";

        /// <summary>
        /// Not cleared at the start of process(), so a second call appends to the users kept from
        /// the first and processes them again.
        /// </summary>
        protected List<PCUser> users = new List<PCUser>();

        public PCGenericProcessor()
        {
            Config.read();
        }

        /// <summary>
        /// Process all users.
        /// </summary>
        public void process()
        {
            Debug.writeLine("Starting Brilavel Generic Processor", ErrorLevel.OUTPUT);
            /*
             Gather all users.
             */
            Dictionary<string, string> hashes = Config.getDomainKeysStartingWith("Brilavel", "clientHash");
            Debug.writeLine("Found '"+hashes.Keys.Count.ToString()+"' user hashes for processing", ErrorLevel.OUTPUT);
            foreach (string key in hashes.Keys)
            {
                PCUser user = new PCUser(hashes[key]);
                // Users failing validation are dropped here and never reach processing.
                if (user.isValid() == false) continue;
                users.Add(user);
            }
            Debug.writeLine("Found '"+users.Count.ToString()+"' valid users for processing.", ErrorLevel.OUTPUT);
            foreach (PCUser user in users)
            {
                user.process();
            }
            Debug.writeLine("Ending Brilavel Generic Processor", ErrorLevel.OUTPUT);
        }
    }
}

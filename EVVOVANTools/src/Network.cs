/*
 * Sends form-encoded POSTs through WebClient and returns the response body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace EVVOVANTools
{
    public class Network
    {
        /// <summary>
        /// HTTP form POST of the values; returns the response body.
        /// </summary>
        public static String post(String url, Dictionary<String, String> values)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (KeyValuePair<String, String> pair in values)
            {
                form.Add(pair.Key, pair.Value);
            }
            using (WebClient client = new WebClient())
            {
                // UploadValues throws a WebException on a failed request or an error status. The
                // body is decoded as UTF-8 whatever charset the server names.
                return Encoding.UTF8.GetString(client.UploadValues(url, "POST", form));
            }
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Text;

namespace CoreWlcClient {
    /// <summary>
    /// Sends the manager's XML documents to the server over HTTPS.
    /// </summary>
    static class PostSubmitter {
        /// <summary>
        /// Posts data as UTF-8 text/xml to https://host:port/ and returns the answer's body. A
        /// port of "0" or "" uses the default HTTPS port. Failures are thrown to the caller.
        /// </summary>
        public static String sendHttpSPostRequest(String host, String port, String data) {
            String url = "https://" + host + (String.IsNullOrEmpty(port) || port == "0" ? "" : ":" + port) + "/";
            byte[] body = Encoding.UTF8.GetBytes(data);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream()) {
                requestStream.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                return reader.ReadToEnd();
            }
        }
    }
}

/*
 * Sends one Basic-authenticated request to the command server named in a PLiveConfig and returns
 * the response body as text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Utilities.Http
{
    public static class HttpUtils
    {
        /// <summary>
        /// One request to the command server, with Basic auth and the version headers. Returns the
        /// response body; an HTTP error status throws WebException (Response = HttpWebResponse).
        /// </summary>
        public static string SendToProgression(PLiveConfig plive, string method, string path, string acombaVersion, string agentVersion, string body)
        {
            // Exactly one slash joins the two parts, e.g. Url "base/" and path "/jobs" give
            // "base/jobs".
            string url = plive.Url.TrimEnd('/') + "/" + path.TrimStart('/');
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Basic auth is the Base64 of the UTF-8 bytes of "username:password".
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(plive.Username + ":" + plive.Password));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
            // A null version sends no header at all, not an empty one.
            if (acombaVersion != null)
            {
                request.Headers["AcombaVersion"] = acombaVersion;
            }
            if (agentVersion != null)
            {
                request.Headers["AgentVersion"] = agentVersion;
            }
            // With a null body, nothing is written and no content type is set.
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json";
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            // Disposing the response and reader releases the connection even when reading fails.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

/*
 * Sends a set of name/value pairs to a URL and returns the response body read as UTF-8. The
 * constructor defaults to POST with certificate checks on. Post encodes the pairs once, then
 * either appends them to the URL for GET or writes them as a form body for POST.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace DentalConfig
{
    /// <summary>
    /// Sends name/value pairs to a URL as a form POST (or as the query string of a GET) and returns the response body.
    /// </summary>
    public class PostSubmitter
    {
        public enum PostTypeEnum
        {
            Get,
            Post
        }

        private readonly NameValueCollection _values;

        public string Url { get; set; }
        public bool UrlCheckCertificate { get; set; }
        public PostTypeEnum Type { get; set; }

        public PostSubmitter(string url, NameValueCollection values)
        {
            Url = url;
            _values = values;
            UrlCheckCertificate = true;
            Type = PostTypeEnum.Post;
        }

        private string EncodedValues()
        {
            StringBuilder sb = new StringBuilder();
            // Builds key=value pairs joined by & and URL-encodes each part, so a = "x y" and b =
            // "1" give a=x+y&b=1.
            foreach (string key in _values.AllKeys)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(WebUtility.UrlEncode(key)).Append('=').Append(WebUtility.UrlEncode(_values[key]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends the request; throws on transport and HTTP errors.
        /// </summary>
        public string Post()
        {
            string data = EncodedValues();
            string url = Url;
            if (Type == PostTypeEnum.Get && data.Length > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + data;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (!UrlCheckCertificate)
            {
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            if (Type == PostTypeEnum.Post)
            {
                byte[] body = Encoding.UTF8.GetBytes(data);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, not the string length, and it has to be
                // set before the request stream is opened.
                request.ContentLength = body.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }
            }
            else
            {
                request.Method = "GET";
            }
            // GetResponse throws a WebException on HTTP error statuses; the using blocks dispose
            // the response and the reader in either case.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

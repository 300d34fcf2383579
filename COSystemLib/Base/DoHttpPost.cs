/*
 * Sends a UTF-8 POST synchronously, blocking until the answer arrives, and returns the body
 * whatever the HTTP status is.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace COSystemLib.Base
{
    /// <summary>
    /// HTTP POST
    /// </summary>
    public class DoHttpPost
    {
        /// <summary>
        /// 提交并返回应答内容
        /// </summary>
        public string PostHttp(string Url, string Body, string ContentType, int Timeout)
        {
            using (HttpClient client = new HttpClient())
            {
                // Timeout is in milliseconds: -1 means no limit, and HttpClient rejects 0.
                client.Timeout = TimeSpan.FromMilliseconds(Timeout);
                StringContent content = new StringContent(Body, Encoding.UTF8);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(ContentType);
                // Failures such as a timeout surface as an AggregateException, because .Result
                // wraps them.
                return client.PostAsync(Url, content).Result.Content.ReadAsStringAsync().Result;
            }
        }
    }
}

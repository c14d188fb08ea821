/*
 * Each request class supplies only its endpoint and its data. execute serializes the object once,
 * signs that exact text with HMAC-SHA256, POSTs it, reads back the Response<T> envelope, and
 * throws an ApiException when the envelope holds an error. Transport failures either propagate or,
 * when the retry flag is set, are retried every second with a freshly built request.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using EvveLio.Request.Core;
using Newtonsoft.Json;

namespace EvveLio.Request
{
    /// <summary>
    /// Base of every request: its public properties are POSTed as JSON to its endPoint, signed with
    /// the token secret, and the envelope of the answer is read back.
    /// </summary>
    public abstract class RequestParams<T>
    {
        internal abstract string endPoint { get; }

        // only the sign-in request hands the token secret to the server
        internal virtual bool sendsTokenSecret { get { return false; } }

        /// <summary>
        /// Kept out of the JSON, so the flag neither reaches the server nor changes the signed
        /// body.
        /// </summary>
        [JsonIgnore]
        public bool infiniteRetryOnWebException { get; set; }

        public Response<T> execute(string accessToken, string tokenSecret, long userId)
        {
            // An appTime of 0 leaves the X-App-Time header out.
            return execute(accessToken, tokenSecret, userId, 0);
        }

        public Response<T> execute(string accessToken, string tokenSecret, long userId, long appTime)
        {
            // Serialized once, before the loop, so the string signed below and the bytes sent are
            // the same text on every attempt.
            string body = JsonConvert.SerializeObject(this);
            byte[] data = Encoding.UTF8.GetBytes(body);
            string url = RequestConfig.Protocol + "://" + RequestConfig.Host + "/" + endPoint;
            while (true)
            {
                try
                {
                    // A new WebRequest on each pass, because one that has already been sent cannot
                    // be sent again.
                    var req = RequestFactory.create(url);
                    req.Method = "POST";
                    req.ContentType = "application/json";
                    req.Headers["X-App-Key"] = RequestConfig.AppKey;
                    req.Headers["X-Access-Token"] = accessToken ?? "";
                    req.Headers["X-User-Id"] = userId.ToString();
                    req.Headers["X-Signature"] = sign(body, tokenSecret);
                    if (appTime != 0)
                    {
                        req.Headers["X-App-Time"] = appTime.ToString();
                    }
                    if (sendsTokenSecret)
                    {
                        req.Headers["X-Token-Secret"] = tokenSecret ?? "";
                    }
                    req.ContentLength = data.Length;
                    using (Stream s = req.GetRequestStream())
                    {
                        s.Write(data, 0, data.Length);
                    }
                    string answer;
                    using (var resp = req.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    {
                        answer = reader.ReadToEnd();
                    }
                    Response<T> response = JsonConvert.DeserializeObject<Response<T>>(answer);
                    // A code of 200 in the error object counts as success.
                    if (response.error != null && response.error.code != 200)
                    {
                        throw new ApiException(response.error.code, response.error.message);
                    }
                    return response;
                }
                catch (WebException)
                {
                    // GetResponse also throws WebException for HTTP error statuses, so with the
                    // flag set those are retried without end as well.
                    if (!infiniteRetryOnWebException) throw;
                    Thread.Sleep(1000);
                }
            }
        }

        // HMAC-SHA256 of the body keyed by the token secret, as lower-case hex
        public static string sign(string body, string tokenSecret)
        {
            // A null secret keys the HMAC with no bytes. The 32-byte hash becomes 64 hex
            // characters.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(tokenSecret ?? "")))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}

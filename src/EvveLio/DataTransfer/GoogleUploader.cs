using System;
using System.IO;
using System.Net;
using EvveLio.Request.RequestObjects;

namespace EvveLio.DataTransfer
{
    public static class GoogleUploader
    {
        /// <summary>
        /// PUTs length bytes of input to the signed upload URL with their MD5 (lower-case hex) as
        /// Content-MD5. A refused upload throws a WebException. progress and path are not used
        /// (callers pass null).
        /// </summary>
        public static void upload(Stream input, GoogleSignedUpload signed, long length, string md5, Action<long> progress, string path)
        {
            byte[] digest = new byte[16];
            for (int i = 0; i < digest.Length; i++)
            {
                digest[i] = Convert.ToByte(md5.Substring(i * 2, 2), 16);
            }

            WebRequest request = RequestFactory.create(signed.url);
            request.Method = "PUT";
            request.ContentLength = length;
            request.Headers["Content-MD5"] = Convert.ToBase64String(digest);
            // Streamed, not held in memory.
            if (request is HttpWebRequest http)
            {
                http.AllowWriteStreamBuffering = false;
            }

            using (Stream body = request.GetRequestStream())
            {
                byte[] buffer = new byte[81920];
                long left = length;
                int read;
                while (left > 0 && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                {
                    body.Write(buffer, 0, read);
                    left -= read;
                }
            }

            // Statuses of 400 and up throw here; anything else that is not 2xx is refused too.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299)
                {
                    throw new WebException("Upload refused: " + (int)response.StatusCode, null, WebExceptionStatus.ProtocolError, response);
                }
            }
        }
    }
}

using System;
using EvveLio.Request.RequestObjects;

namespace EvveLio.Request.Core
{
    /// <summary>
    /// The envelope of every answer: the result, and an error whose code is 200 on success.
    /// </summary>
    public class Response<T>
    {
        public T result { get; set; }
        public Error error { get; set; }
    }

    public class ApiException : Exception
    {
        public int code { get; private set; }

        public ApiException(int code, string message) : base(message)
        {
            this.code = code;
        }
    }
}

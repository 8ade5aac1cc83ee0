using System;

namespace LorleTec.Core.Net
{
    /// <summary>
    /// The answer of the service API: Result is "OK" or "ERR"; on "ERR" ResultError tells why.
    /// </summary>
    public class ApiResponse
    {
        public string Result { get; set; }

        public ResponseError ResultError { get; set; }
    }

    /// <summary>
    /// An answer that carries data (on "ERR", the error's message).
    /// </summary>
    public class ApiResponse<T> : ApiResponse
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// Type is the exception type the server raised, when the client knows it.
    /// </summary>
    public class ResponseError
    {
        public string Message { get; set; }

        public string Detail { get; set; }

        public Type Type { get; set; }
    }
}

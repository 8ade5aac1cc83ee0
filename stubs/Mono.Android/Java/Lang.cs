// Stand-in for Mono.Android's Java.Lang: the base of the bound Java objects and Java's exceptions.
namespace Java.Lang
{
    /// <summary>Base of every Android object; disposing releases nothing here.</summary>
    public class Object : System.IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

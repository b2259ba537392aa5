// Stand-in for the Java types of Mono.Android (Java.Lang.Object and exceptions, Java.Util.Locale).
using System.Globalization;
using System.Threading;

namespace Java.Lang
{
    /// <summary>Base of every bound Android type; Handle is non-zero until the object is disposed.</summary>
    public class Object : System.IDisposable
    {
        static long lastHandle;

        public Object()
        {
            Handle = new System.IntPtr(Interlocked.Increment(ref lastHandle));
        }

        public System.IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Handle = System.IntPtr.Zero;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }

        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    /// <summary>The device locale; by default the culture of this machine ("en_US" for the invariant one).</summary>
    public class Locale : Java.Lang.Object
    {
        readonly string language, country;

        public Locale(string language, string country = "")
        {
            this.language = language;
            this.country = country;
        }

        public static Locale Default { get; set; } = FromCulture(CultureInfo.CurrentCulture);

        static Locale FromCulture(CultureInfo culture)
        {
            if (string.IsNullOrEmpty(culture.Name))
                return new Locale("en", "US");
            var parts = culture.Name.Split('-');
            return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
        }

        public override string ToString() => string.IsNullOrEmpty(country) ? language : language + "_" + country;
    }
}

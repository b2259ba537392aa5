// Stand-in for the Java types of Mono.Android (Java.Lang.Object and exceptions, Java.Util.Locale).
using System.Globalization;
using System.Linq;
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
    /// <summary>The device locale; by default the culture of this machine ("en_US" for the invariant one).
    /// A locale may carry a script and a variant, as on Android: "zh_CN_#Hans" is zh-Hans-CN.</summary>
    public class Locale : Java.Lang.Object
    {
        readonly string language, country, variant, script;

        public Locale(string language, string country = "") : this(language, "", country, "")
        {
        }

        Locale(string language, string script, string country, string variant)
        {
            this.language = language;
            this.script = script;
            this.country = country;
            this.variant = variant;
        }

        /// <summary>The locale of a BCP 47 tag: language, then an optional script and region, then variants.</summary>
        public static Locale ForLanguageTag(string languageTag)
        {
            var parts = languageTag.Split('-');
            int next = 1;
            string script = next < parts.Length && parts[next].Length == 4 && char.IsLetter(parts[next][0]) ? parts[next++] : "";
            string country = next < parts.Length && parts[next].Length <= 3 ? parts[next++] : "";
            return new Locale(parts[0].ToLowerInvariant(), script, country.ToUpperInvariant(), string.Join("_", parts.Skip(next)));
        }

        /// <summary>The BCP 47 tag: "pt-BR", "zh-Hans-CN".</summary>
        public string ToLanguageTag() =>
            string.Join("-", new[] { language.Length == 0 ? "und" : language, script, country }.Concat(variant.Split('_')).Where(p => p.Length > 0));

        public static Locale Default { get; set; } = FromCulture(CultureInfo.CurrentCulture);

        static Locale FromCulture(CultureInfo culture)
        {
            if (string.IsNullOrEmpty(culture.Name))
                return new Locale("en", "US");
            var parts = culture.Name.Split('-');
            return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
        }

        /// <summary>As Java writes it: "pt_BR", "de_DE_POSIX", "zh_CN_#Hans".</summary>
        public override string ToString() =>
            language + (country.Length > 0 || variant.Length > 0 || script.Length > 0 ? "_" + country : "")
            + (variant.Length > 0 ? "_" + variant : "") + (script.Length > 0 ? "_#" + script : "");
    }
}

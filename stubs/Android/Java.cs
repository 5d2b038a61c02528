// Stand-in for the Java.* bindings of Mono.Android (Java.Lang, Java.IO, Java.Net, Java.Interop):
// plain .NET classes; URLConnection does a real HTTP GET and holds no connection after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace Java.Lang
{
    // Base of every Java-side object; one converted from a .NET value keeps that value.
    public class Object : IDisposable
    {
        internal object Value;

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString() => Value is bool b ? (b ? "true" : "false") : Value != null ? Convert.ToString(Value, CultureInfo.InvariantCulture) : base.ToString();
        public override bool Equals(object obj) => Value != null && obj is Object o ? Equals(Value, o.Value) : ReferenceEquals(this, obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? base.GetHashCode();
        internal static Object Wrap(object v) => v == null ? null : v as Object ?? new Object { Value = v };
        public static implicit operator Object(string v) => Wrap(v);
        public static implicit operator Object(bool v) => Wrap(v);
        public static implicit operator Object(int v) => Wrap(v);
        public static implicit operator Object(Object[] v) => Wrap(v);
        public static explicit operator int(Object o) => Convert.ToInt32(o.Value, CultureInfo.InvariantCulture);
    }

    public class Throwable(string message = null, System.Exception inner = null) : System.Exception(message, inner)
    {
        public void PrintStackTrace() => Android.Util.Log.Error("System.err", ToString());
    }
}

namespace Java.IO
{
    public class IOException(string message = null, System.Exception inner = null) : Java.Lang.Throwable(message, inner)
    {
    }

    public class File(string path) : Java.Lang.Object
    {
        public string AbsolutePath { get; } = path;
    }
}

namespace Java.Net
{
    public class MalformedURLException(string message) : Java.IO.IOException(message)
    {
    }

    public class URL(string spec) : Java.Lang.Object
    {
        private readonly System.Uri _uri = System.Uri.TryCreate(spec, UriKind.Absolute, out var u) ? u : throw new MalformedURLException("no protocol: " + spec);

        public URLConnection OpenConnection() => new HttpURLConnection(_uri);
    }

    // Connects with a GET when HeaderFields is read, following redirects as Java does.
    public class URLConnection(System.Uri uri) : Java.Lang.Object
    {
        public IDictionary<string, IList<string>> HeaderFields
        {
            get
            {
                // Only loopback hosts are reached; any other host fails here with an IOException,
                // where Java would connect to it.
                if (!uri.IsLoopback)
                    throw new Java.IO.IOException("Host not found: " + uri.Host);
                try
                {
                    using var client = new HttpClient(new HttpClientHandler { UseCookies = false });
                    using var response = client.GetAsync(uri).GetAwaiter().GetResult();
                    // Holds only response headers, without content headers such as Content-Type or
                    // the null-keyed status line that Java's map includes.
                    return response.Headers.ToDictionary(h => h.Key, h => (IList<string>)h.Value.ToList(), StringComparer.OrdinalIgnoreCase);
                }
                catch (HttpRequestException e)
                {
                    throw new Java.IO.IOException(e.Message, e);
                }
            }
        }
    }

    public class HttpURLConnection(System.Uri uri) : URLConnection(uri)
    {
        public void Disconnect()
        {
        }
    }
}

namespace Java.Interop
{
    // Names a method that Java (here: the web page) may call.
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace Java.Util
{
    internal static class Placeholder
    {
    }
}

namespace Java.Text
{
    internal static class Placeholder
    {
    }
}

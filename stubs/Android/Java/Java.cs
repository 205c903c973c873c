// Stands in for Java.Lang / Java.IO / Java.Nio / Java.Util of Mono.Android: Java objects as plain .NET objects.
using System;
using System.IO;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();
    }

    public class Object : IJavaObject, IDisposable
    {
        readonly object _value;

        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        Object(object value) { _value = value; }

        public IntPtr Handle { get; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        /// <summary>
        /// A type the object is not gives null here; Mono.Android's JavaCast throws
        /// InvalidCastException.
        /// </summary>
        public T JavaCast<T>() where T : class => this as T;

        public override string ToString() => _value?.ToString() ?? GetType().FullName;
        public override bool Equals(object obj) => _value != null ? obj is Object o && Equals(_value, o._value) : ReferenceEquals(this, obj);
        public override int GetHashCode() => _value?.GetHashCode() ?? base.GetHashCode();

        public static implicit operator Object(long value) => new Object(value);
        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(double value) => new Object(value);
        public static implicit operator Object(string value) => value == null ? null : new Object(value);
        public static explicit operator long(Object value) => Convert.ToInt64(value?._value ?? throw new InvalidCastException());
        public static explicit operator int(Object value) => Convert.ToInt32(value?._value ?? throw new InvalidCastException());
        public static explicit operator bool(Object value) => Convert.ToBoolean(value?._value ?? throw new InvalidCastException());
        public static explicit operator double(Object value) => Convert.ToDouble(value?._value ?? throw new InvalidCastException());
        public static explicit operator string(Object value) => value?._value?.ToString();
    }

    /// <summary>
    /// Equality stays by reference, since the text sits in its own field; Java's String.equals
    /// compares the characters.
    /// </summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string _s;
        public String(string s) { _s = s ?? ""; }
        public int Length() => _s.Length;
        public override string ToString() => _s;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country = "") { Language = language; Country = country; }
        public string Language { get; }
        public string Country { get; }
        /// <summary>
        /// Only the language of the current culture is taken, with no country; Java's default
        /// locale carries the country too.
        /// </summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
        public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>java.io.File over the stand-in device's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path ?? throw new ArgumentNullException(nameof(path)); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public File AbsoluteFile => new File(AbsolutePath);
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new FileInfo(Path).Length : 0;
        /// <summary>
        /// A directory gives 0 here; Java's lastModified gives the time of a directory as well.
        /// </summary>
        public long LastModified() => IsFile ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;
        public bool Mkdirs() { if (Exists()) return false; Directory.CreateDirectory(Path); return true; }
        public File[] ListFiles() => IsDirectory ? Array.ConvertAll(Directory.GetFileSystemEntries(Path), p => new File(p)) : null;
        public Java.Nio.FileNio.IPath ToPath() => new Java.Nio.FileNio.FilePath(AbsolutePath);

        public bool Delete()
        {
            try
            {
                if (IsFile) { System.IO.File.Delete(Path); return true; }
                if (IsDirectory && Directory.GetFileSystemEntries(Path).Length == 0) { Directory.Delete(Path); return true; }
            }
            catch (System.Exception) { }
            return false;
        }

        public override string ToString() => Path;
        public override bool Equals(object obj) => obj is File f && f.AbsolutePath == AbsolutePath;
        public override int GetHashCode() => AbsolutePath.GetHashCode();
    }

    public class FileInputStream : Java.Lang.Object
    {
        readonly FileStream _stream;

        public FileInputStream(File file)
        {
            if (!file.IsFile) throw new FileNotFoundException(file.Path + " (No such file or directory)");
            _stream = System.IO.File.OpenRead(file.Path);
        }

        public FileInputStream(string path) : this(new File(path)) { }

        public int Read(byte[] buffer) => Read(buffer, 0, buffer.Length);

        public int Read(byte[] buffer, int offset, int count)
        {
            var n = _stream.Read(buffer, offset, count);
            return n == 0 && count > 0 ? -1 : n;
        }

        public void Close() => _stream.Dispose();

        protected override void Dispose(bool disposing) { if (disposing) _stream.Dispose(); }
    }
}

namespace Java.Nio.FileNio
{
    public interface IPath
    {
        string ToString();
    }

    internal sealed class FilePath : Java.Lang.Object, IPath
    {
        readonly string _path;
        public FilePath(string path) { _path = path; }
        public override string ToString() => _path;
    }

    public static class Files
    {
        public static string ProbeContentType(IPath path) => Android.StandIn.MimeTypes.FromPath(path?.ToString());
    }
}

// Stand-in for the Java types the Android binding exposes, as MelneLin calls them: Java.Lang.Object
// (the base of every Android object, so `as`/casts work), Java.Lang.Class.FromType,
// Java.Util.UUID, Java.IO.File (on this machine's file system), and the Java.Lang.Reflect namespace.

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A Java class object; here it names the .NET type it stands for.</summary>
    public sealed class Class : Object
    {
        Class(Type type) => Type = type;
        internal Type Type { get; }
        public static Class FromType(Type type) => new(type);
        public string Name => Type.FullName ?? Type.Name;
    }
}

namespace Java.Lang.Reflect
{
    public static class Modifier
    {
        public const int Public = 1;
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object, IEquatable<UUID>
    {
        readonly Guid _value;
        UUID(Guid value) => _value = value;

        public static UUID RandomUUID() => new(Guid.NewGuid());
        public static UUID? FromString(string? name) => name is null ? null : new(Guid.Parse(name));

        public bool Equals(UUID? other) => other is not null && other._value == _value;
        public override bool Equals(object? obj) => Equals(obj as UUID);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) => Path = pathname;
        public string Path { get; }
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
            return false;
        }
    }
}

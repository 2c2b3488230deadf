// Stand-in for Godot's file, config, hashing, crypto and HTTP classes and its global helpers, over
// the .NET library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Godot
{
    public class FileAccess : RefCounted, IDisposable
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        private Stream _stream;

        public static bool FileExists(string path) => ProjectSettings.Exists(path);

        public static byte[] GetFileAsBytes(string path) => ProjectSettings.Read(path) ?? Array.Empty<byte>();

        /// <summary>Null when the file can't be opened, as in Godot.</summary>
        public static FileAccess Open(string path, ModeFlags flags)
        {
            try
            {
                if (flags == ModeFlags.Read)
                    return ProjectSettings.Read(path) is byte[] data ? new FileAccess { _stream = new MemoryStream(data) } : null;
                // ReadWrite and WriteRead both open or create without truncating, whereas in Godot
                // WriteRead truncates and ReadWrite needs an existing file.
                return new FileAccess { _stream = new FileStream(ProjectSettings.GlobalizePath(path), flags == ModeFlags.Write ? FileMode.Create : FileMode.OpenOrCreate) };
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }

        public string GetAsText()
        {
            _stream.Position = 0;
            return new StreamReader(_stream, Encoding.UTF8).ReadToEnd();
        }

        public ulong GetLength() => (ulong)_stream.Length;
        public void StoreBuffer(byte[] buffer) => _stream.Write(buffer, 0, buffer.Length);
        public void StoreString(string value) => StoreBuffer(Encoding.UTF8.GetBytes(value));
        public void Flush() => _stream.Flush();
        public void Close() => _stream?.Dispose();
        public new void Dispose() => Close();
    }

    public class DirAccess : RefCounted, IDisposable
    {
        private string[] _entries = Array.Empty<string>();
        private string _dir;
        private int _next;

        public static Error MakeDirRecursiveAbsolute(string path)
        {
            // A failure throws here rather than giving an Error value as Godot does.
            Directory.CreateDirectory(ProjectSettings.GlobalizePath(path));
            return Error.Ok;
        }

        public static Error RemoveAbsolute(string path)
        {
            string file = ProjectSettings.GlobalizePath(path);
            if (!File.Exists(file)) return Error.DoesNotExist;
            File.Delete(file);
            return Error.Ok;
        }

        public static Error RenameAbsolute(string from, string to)
        {
            File.Move(ProjectSettings.GlobalizePath(from), ProjectSettings.GlobalizePath(to), true);
            return Error.Ok;
        }

        public static DirAccess Open(string path)
        {
            string dir = ProjectSettings.GlobalizePath(path);
            return Directory.Exists(dir) ? new DirAccess { _dir = dir } : null;
        }

        public Error ListDirBegin()
        {
            // Entries come sorted by ordinal name; Godot lists them in file-system order.
            _entries = Directory.GetFileSystemEntries(_dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            _next = 0;
            return Error.Ok;
        }

        public string GetNext() => _next < _entries.Length ? _entries[_next++] : "";

        public new void Dispose() { }
    }

    public class ConfigFile : RefCounted
    {
        private readonly List<(string Section, string Key, Variant Value)> _values = new();

        /// <summary>
        /// A null value is stored like any other, whereas Godot's SetValue erases the key.
        /// </summary>
        public void SetValue(string section, string key, Variant value)
        {
            _values.RemoveAll(v => v.Section == section && v.Key == key);
            _values.Add((section, key, value));
        }

        public Variant GetValue(string section, string key, Variant @default = default)
        {
            foreach (var v in _values)
                if (v.Section == section && v.Key == key)
                    return v.Value;
            return @default;
        }

        public Error Load(string path)
        {
            byte[] data = ProjectSettings.Read(path);
            if (data == null) return Error.FileNotFound;
            _values.Clear();
            _values.AddRange(Parse(Encoding.UTF8.GetString(data)));
            return Error.Ok;
        }

        public Error Save(string path)
        {
            var text = new StringBuilder();
            foreach (var group in _values.GroupBy(v => v.Section))
            {
                text.Append($"[{group.Key}]\n\n");
                foreach (var v in group)
                    text.Append($"{v.Key}={Write(v.Value)}\n");
                text.Append('\n');
            }
            File.WriteAllText(ProjectSettings.GlobalizePath(path), text.ToString());
            return Error.Ok;
        }

        private static string Write(Variant v) => v.VariantType == Variant.Type.String ? "\"" + v.AsString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : v.ToString();

        /// <summary>The [section] key=value lines of a Godot config file; ';' starts a comment.</summary>
        internal static IEnumerable<(string, string, Variant)> Parse(string text)
        {
            string section = "";
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(';')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1]; continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string value = line.Substring(eq + 1).Trim();
                yield return (section, line.Substring(0, eq).Trim(), Value(value));
            }
        }

        /// <summary>
        /// Only quoted strings, true, false, integers and floats are read; arrays, dictionaries and
        /// constructor forms such as Vector2(...), which Godot parses, stay raw strings.
        /// </summary>
        private static Variant Value(string s) =>
            s.Length > 1 && s.StartsWith('"') && s.EndsWith('"') ? s[1..^1].Replace("\\\"", "\"").Replace("\\\\", "\\") :
            s == "true" ? true : s == "false" ? false :
            long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l :
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : s;
    }

    public class HashingContext : RefCounted, IDisposable
    {
        public enum HashType { Md5, Sha1, Sha256 }

        private IncrementalHash _hash;

        public Error Start(HashType type)
        {
            _hash = IncrementalHash.CreateHash(type switch { HashType.Md5 => HashAlgorithmName.MD5, HashType.Sha1 => HashAlgorithmName.SHA1, _ => HashAlgorithmName.SHA256 });
            return Error.Ok;
        }

        public Error Update(byte[] chunk)
        {
            _hash.AppendData(chunk);
            return Error.Ok;
        }

        public byte[] Finish() => _hash.GetHashAndReset();

        public new void Dispose() => _hash?.Dispose();
    }

    public class Crypto : RefCounted
    {
        public byte[] GenerateRandomBytes(int size) => RandomNumberGenerator.GetBytes(size);
    }

    public class HttpClient : RefCounted
    {
        public enum Method { Get, Head, Post, Put, Delete, Options, Trace, Connect, Patch }
    }

    /// <summary>One request at a time, run in the background; RequestCompleted is raised on a frame.</summary>
    public class HttpRequest : Node
    {
        public delegate void RequestCompletedEventHandler(long result, long responseCode, string[] headers, byte[] body);

        private static readonly System.Net.Http.HttpClient Http = new();
        private Task<(long, long, string[], byte[])> _request;
        private long _downloaded, _bodySize = -1;

        public event RequestCompletedEventHandler RequestCompleted;

        public bool UseThreads { get; set; }
        public string DownloadFile { get; set; } = "";

        public int GetDownloadedBytes() => (int)Interlocked.Read(ref _downloaded);
        public int GetBodySize() => (int)Interlocked.Read(ref _bodySize);

        public Error Request(string url, string[] customHeaders = null, HttpClient.Method method = HttpClient.Method.Get, string requestData = "")
        {
            if (_request != null) return Error.Busy;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return Error.InvalidParameter;
            _downloaded = 0;
            _bodySize = -1;
            string file = string.IsNullOrEmpty(DownloadFile) ? null : ProjectSettings.GlobalizePath(DownloadFile);
            // Custom headers and request data are not sent and UseThreads is ignored, unlike
            // Godot, which sends both.
            _request = Task.Run(() => Fetch(uri, new System.Net.Http.HttpMethod(method.ToString().ToUpperInvariant()), file));
            return Error.Ok;
        }

        private async Task<(long, long, string[], byte[])> Fetch(Uri uri, System.Net.Http.HttpMethod method, string file)
        {
            try
            {
                using var response = await Http.SendAsync(new System.Net.Http.HttpRequestMessage(method, uri), System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                Interlocked.Exchange(ref _bodySize, response.Content.Headers.ContentLength ?? -1);
                using Stream body = await response.Content.ReadAsStreamAsync();
                using Stream target = file != null && response.IsSuccessStatusCode ? File.Create(file) : new MemoryStream();
                var buffer = new byte[16384];
                for (int n; (n = await body.ReadAsync(buffer)) > 0;)
                {
                    target.Write(buffer, 0, n);
                    Interlocked.Add(ref _downloaded, n);
                }
                string[] headers = response.Headers.Concat(response.Content.Headers).Select(h => h.Key + ": " + string.Join(", ", h.Value)).ToArray();
                return (0, (long)response.StatusCode, headers, target is MemoryStream m ? m.ToArray() : Array.Empty<byte>());
            }
            catch (Exception e) when (e is System.Net.Http.HttpRequestException or IOException)
            {
                return (4, 0, Array.Empty<string>(), Array.Empty<byte>());
            }
        }

        public override void _Process(double delta)
        {
            if (_request == null || !_request.IsCompleted) return;
            var (result, code, headers, body) = _request.Result;
            _request = null;
            EmitSignal("request_completed", result, code, headers, body);
        }
    }

    public static class GD
    {
        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));
        public static Resource Load(string path) => ResourceLoader.Load(path);
        public static T Load<T>(string path) where T : class => ResourceLoader.Load(path) as T;
    }

    public static class OS
    {
        /// <summary>The stand-in is no editor build and has no optional features.</summary>
        public static bool HasFeature(string tagName) => false;
    }

    public static class Engine
    {
        public static int MaxFps { get; set; }
    }

    public static class DisplayServer
    {
        public enum VSyncMode { Disabled, Enabled, Adaptive, Mailbox }

        /// <summary>Nothing is drawn, so there is nothing to sync.</summary>
        public static void WindowSetVsyncMode(VSyncMode vsyncMode, int windowId = 0) { }
    }

    public static class AudioServer
    {
        private static readonly Dictionary<int, float> Volumes = new();

        public static void SetBusVolumeLinear(int busIdx, float volumeLinear) => Volumes[busIdx] = volumeLinear;
        /// <summary>
        /// Any index, even one with no bus, reads as full volume until set; Godot fails on an index
        /// with no bus.
        /// </summary>
        public static float GetBusVolumeLinear(int busIdx) => Volumes.TryGetValue(busIdx, out float v) ? v : 1f;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class StringExtensions
    {
        /// <summary>How often what occurs in the string, without overlaps.</summary>
        public static int Count(this string instance, string what, bool caseSensitive = true, int from = 0, int to = 0)
        {
            StringComparison cmp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int count = 0;
            for (int i = instance.IndexOf(what, from, cmp); i >= 0 && (to == 0 || i < to); i = instance.IndexOf(what, i + what.Length, cmp))
                count++;
            return count;
        }

        public static string Substr(this string instance, int from, int len = -1) =>
            len < 0 || from + len > instance.Length ? instance.Substring(from) : instance.Substring(from, len);

        public static string StripEdges(this string instance, bool left = true, bool right = true) =>
            left && right ? instance.Trim() : left ? instance.TrimStart() : right ? instance.TrimEnd() : instance;

        public static string HexEncode(this byte[] instance) => Convert.ToHexString(instance).ToLowerInvariant();
    }
}

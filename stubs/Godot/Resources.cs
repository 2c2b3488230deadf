// Stand-in for Godot's resources and project settings: res:// is the project folder plus mounted
// zip packs, user:// a folder the host chooses. Textures and audio are resources naming their path
// (nothing is decoded); .po files load as translations; scenes come from builders the host
// registers, one per scene path.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Godot
{
    public class Resource : RefCounted
    {
        public string ResourcePath { get; set; } = "";
    }

    public class Texture2D : Resource
    {
    }

    public class AudioStream : Resource
    {
    }

    public class Gradient : Resource
    {
        public Color[] Colors { get; } = { Godot.Colors.Black, Godot.Colors.White };
        public float[] Offsets { get; } = { 0, 1 };

        public void SetColor(int point, Color color) => Colors[point] = color;
        public void SetOffset(int point, float offset) => Offsets[point] = offset;
    }

    public class GradientTexture2D : Texture2D
    {
        public enum FillEnum { Linear, Radial, Square }

        public Gradient Gradient { get; set; }
        public FillEnum Fill { get; set; }
        public Vector2 FillFrom { get; set; }
        public Vector2 FillTo { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class PackedScene : Resource
    {
        /// <summary>Scene builders by res:// path, registered by the host in place of .tscn files.</summary>
        public static readonly Dictionary<string, Func<Node>> Builders = new();

        private readonly Func<Node> _build;

        public PackedScene(Func<Node> build) => _build = build;

        public Node Instantiate() => _build();

        public T Instantiate<T>() where T : class => (T)(object)_build();
    }

    public class Translation : Resource
    {
        private readonly Dictionary<string, string> _messages = new();

        public string Locale { get; set; } = "";

        /// <summary>
        /// Context is ignored here, as in GetMessage: each source text holds one message, the last
        /// one added winning, while Godot's Translation keeps messages with different contexts
        /// apart.
        /// </summary>
        public void AddMessage(StringName srcMessage, StringName xlatedMessage, StringName context = null) => _messages[srcMessage] = xlatedMessage;

        public StringName GetMessage(StringName srcMessage, StringName context = null) =>
            _messages.TryGetValue(srcMessage, out string text) ? text : null;

        /// <summary>Reads the msgid/msgstr pairs of a .po file; the header's Language is the locale.</summary>
        internal static Translation FromPo(string text)
        {
            var tr = new Translation();
            string id = null, current = null;
            var value = new StringBuilder();
            void Flush()
            {
                if (current == "msgstr" && id != null)
                {
                    if (id.Length == 0)
                        tr.Locale = Regex.Match(value.ToString(), @"Language:\s*([^\n]+)").Groups[1].Value.Trim();
                    else if (value.Length > 0)
                        tr._messages[id] = value.ToString();
                }
                if (current == "msgid")
                    id = value.ToString();
                value.Clear();
            }
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                // Only plain msgid and msgstr lines match, so msgctxt, msgid_plural and msgstr[n]
                // lines are skipped. Plural and context entries, which Godot's .po loader reads,
                // give no message here.
                Match m = Regex.Match(line, "^(msgid|msgstr)\\s+\"(.*)\"$");
                if (m.Success)
                {
                    Flush();
                    current = m.Groups[1].Value;
                    value.Append(Regex.Unescape(m.Groups[2].Value));
                }
                else if (line.StartsWith('"') && line.EndsWith('"') && line.Length > 1)
                    value.Append(Regex.Unescape(line[1..^1]));
            }
            Flush();
            return tr;
        }
    }

    public static class TranslationServer
    {
        private static readonly List<Translation> Translations = new();
        private static string _locale = "en";

        public static void AddTranslation(Translation translation) => Translations.Add(translation);
        public static void SetLocale(string locale) => _locale = locale;
        public static string GetLocale() => _locale;

        /// <summary>The message of a translation for the locale (or its language); else the key.</summary>
        public static StringName Translate(StringName message, StringName context = null)
        {
            // Context is ignored here, unlike Godot's TranslationServer, which looks messages up
            // by context as well.
            string language = _locale.Split('_')[0];
            foreach (Translation t in Translations.AsEnumerable().Reverse())
                if ((t.Locale == _locale || t.Locale.Split('_')[0] == language) && t.GetMessage(message) is StringName text)
                    return text;
            return message;
        }
    }

    public static class ProjectSettings
    {
        private static readonly List<(string Key, Variant Value)> Settings = new();
        private static readonly List<Dictionary<string, byte[]>> Packs = new();

        public static string ProjectDir { get; private set; } = ".";
        public static string UserDir { get; private set; } = ".";

        /// <summary>Reads project.godot, then override.cfg beside the executable.</summary>
        public static void Load(string projectDir, string userDir)
        {
            ProjectDir = Path.GetFullPath(projectDir);
            UserDir = Path.GetFullPath(userDir);
            Directory.CreateDirectory(UserDir);
            foreach (string file in new[] { Path.Combine(ProjectDir, "project.godot"), Path.Combine(AppContext.BaseDirectory, "override.cfg") })
                if (File.Exists(file))
                    foreach (var (section, key, value) in ConfigFile.Parse(File.ReadAllText(file)))
                    {
                        string name = section.Length == 0 ? key : section + "/" + key;
                        Settings.RemoveAll(s => s.Key == name);
                        Settings.Add((name, value));
                    }
        }

        internal static IEnumerable<(string, string)> Section(string section) =>
            Settings.Where(s => s.Key.StartsWith(section + "/")).Select(s => (s.Key.Substring(section.Length + 1), s.Value.AsString()));

        public static Variant GetSetting(string name, Variant defaultValue = default)
        {
            foreach (var s in Settings)
                if (s.Key == name)
                    return s.Value;
            return defaultValue;
        }

        public static string GlobalizePath(string path) =>
            path.StartsWith("res://") ? Path.Combine(ProjectDir, path.Substring(6)) :
            path.StartsWith("user://") ? Path.Combine(UserDir, path.Substring(7)) : path;

        /// <summary>Mounts a zip pack: its files are then read as res:// files, over the project's own.</summary>
        public static bool LoadResourcePack(string pack, bool replaceFiles = true, int offset = 0)
        {
            // replaceFiles and offset are ignored: a later pack always wins over earlier packs and
            // the project folder. Godot keeps files already present when replaceFiles is false,
            // and starts reading the pack at offset.
            try
            {
                using ZipArchive zip = ZipFile.OpenRead(GlobalizePath(pack));
                var files = new Dictionary<string, byte[]>();
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => !e.FullName.EndsWith('/')))
                {
                    using var data = new MemoryStream();
                    using (Stream s = entry.Open()) s.CopyTo(data);
                    files[entry.FullName] = data.ToArray();
                }
                Packs.Add(files);
                return true;
            }
            catch (Exception e) when (e is IOException or InvalidDataException or UnauthorizedAccessException)
            {
                GD.PrintErr($"Pack {pack} kann nicht gemountet werden: {e.Message}");
                return false;
            }
        }

        /// <summary>The bytes of a file by path (res:// looks in the packs first), or null.</summary>
        internal static byte[] Read(string path)
        {
            if (path.StartsWith("res://"))
                foreach (var files in Enumerable.Reverse(Packs))
                    if (files.TryGetValue(path.Substring(6), out byte[] data))
                        return data;
            string file = GlobalizePath(path);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        internal static bool Exists(string path) =>
            (path.StartsWith("res://") && Packs.Any(f => f.ContainsKey(path.Substring(6)))) || File.Exists(GlobalizePath(path));
    }

    public static class ResourceLoader
    {
        public enum CacheMode { Ignore, Reuse, Replace }

        private static readonly Dictionary<string, Resource> Cache = new();
        private static readonly string[] Textures = { ".png", ".jpg", ".jpeg", ".webp", ".svg" };
        private static readonly string[] Audio = { ".mp3", ".ogg", ".wav" };

        /// <summary>
        /// typeHint is ignored here, while Godot uses it to pick the loader that checks the path.
        /// </summary>
        public static bool Exists(string path, string typeHint = "") =>
            PackedScene.Builders.ContainsKey(path) || ProjectSettings.Exists(path);

        public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class => Load(path, cacheMode) as T;

        internal static Resource Load(string path, CacheMode cacheMode = CacheMode.Reuse)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (cacheMode == CacheMode.Reuse && Cache.TryGetValue(path, out Resource cached))
                return cached;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            Resource resource =
                PackedScene.Builders.TryGetValue(path, out Func<Node> build) ? new PackedScene(build) :
                !ProjectSettings.Exists(path) ? null :
                ext == ".po" ? Translation.FromPo(Encoding.UTF8.GetString(ProjectSettings.Read(path))) :
                Textures.Contains(ext) ? new Texture2D() :
                Audio.Contains(ext) ? new AudioStream() : null;
            if (resource == null)
            {
                GD.PrintErr($"Resource kann nicht geladen werden: {path}");
                return null;
            }
            resource.ResourcePath = path;
            if (cacheMode != CacheMode.Ignore)
                Cache[path] = resource;
            return resource;
        }
    }
}

// Stand-in for GodotSharp's Variant, StringName, collections and Json: a Variant holds a plain .NET
// value (integers as long, reals as double, like Godot's 64-bit variants).
using System;
using System.Linq;
using System.Text.Json;

namespace Godot
{
    public readonly struct Variant : IEquatable<Variant>
    {
        public enum Type { Nil, Bool, Int, Float, String, StringName = 21, Object = 24, Dictionary = 27, Array = 28, PackedByteArray = 29, PackedStringArray = 34 }

        public readonly object Obj;

        private Variant(object value) => Obj = value is int i ? (long)i : value is float f ? (double)f : value;

        /// <summary>
        /// Godot types this stub does not model, Vector2 and Color among them, report Object here
        /// instead of their own type.
        /// </summary>
        public Type VariantType => Obj switch
        {
            null => Type.Nil,
            bool => Type.Bool,
            long => Type.Int,
            double => Type.Float,
            string => Type.String,
            StringName => Type.StringName,
            Collections.Dictionary => Type.Dictionary,
            Collections.Array => Type.Array,
            byte[] => Type.PackedByteArray,
            string[] => Type.PackedStringArray,
            _ => Type.Object,
        };

        public static Variant From<T>(T value) => new Variant(value);

        public bool AsBool() => Obj is bool b ? b : Obj != null && Convert.ToDouble(Obj) != 0;
        public int AsInt32() => (int)AsInt64();
        public long AsInt64() => Obj == null ? 0 : Obj is string s ? (long.TryParse(s, out long l) ? l : 0) : Convert.ToInt64(Obj);
        public double AsDouble() => Obj == null ? 0 : Obj is string s ? (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0) : Convert.ToDouble(Obj, System.Globalization.CultureInfo.InvariantCulture);
        public float AsSingle() => (float)AsDouble();
        public string AsString() => ToString();
        public Collections.Dictionary AsGodotDictionary() => Obj as Collections.Dictionary ?? new Collections.Dictionary();
        public Collections.Array AsGodotArray() => Obj as Collections.Array ?? new Collections.Array();
        public string[] AsStringArray() => Obj as string[] ?? System.Array.Empty<string>();

        /// <summary>The value as a given .NET type: for calls and fields reached by name.</summary>
        public object As(System.Type type)
        {
            if (Obj == null || type.IsInstanceOfType(Obj)) return Obj;
            if (type == typeof(Variant)) return this;
            if (type == typeof(string)) return ToString();
            if (type == typeof(StringName)) return new StringName(ToString());
            if (type.IsEnum) return Enum.ToObject(type, AsInt64());
            return Convert.ChangeType(Obj, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string ToString() => Obj switch
        {
            null => "<null>",
            bool b => b ? "true" : "false",
            double d => d.ToString(System.Globalization.CultureInfo.InvariantCulture),
            _ => Obj.ToString(),
        };

        public bool Equals(Variant other) => Equals(Obj, other.Obj);
        public override bool Equals(object obj) => obj is Variant v && Equals(v);
        public override int GetHashCode() => Obj?.GetHashCode() ?? 0;

        public static implicit operator Variant(bool v) => new Variant(v);
        public static implicit operator Variant(int v) => new Variant(v);
        public static implicit operator Variant(long v) => new Variant(v);
        public static implicit operator Variant(float v) => new Variant(v);
        public static implicit operator Variant(double v) => new Variant(v);
        public static implicit operator Variant(string v) => new Variant(v);
        public static implicit operator Variant(StringName v) => new Variant(v);
        public static implicit operator Variant(GodotObject v) => new Variant(v);
        public static implicit operator Variant(Collections.Dictionary v) => new Variant(v);
        public static implicit operator Variant(Collections.Array v) => new Variant(v);
        public static implicit operator Variant(string[] v) => new Variant(v);
        public static implicit operator Variant(byte[] v) => new Variant(v);

        public static explicit operator bool(Variant v) => v.AsBool();
        public static explicit operator int(Variant v) => v.AsInt32();
        public static explicit operator long(Variant v) => v.AsInt64();
        public static explicit operator float(Variant v) => v.AsSingle();
        public static explicit operator double(Variant v) => v.AsDouble();
        public static explicit operator string(Variant v) => v.AsString();
        public static explicit operator Collections.Dictionary(Variant v) => (Collections.Dictionary)v.Obj;
        public static explicit operator Collections.Array(Variant v) => (Collections.Array)v.Obj;
        public static explicit operator string[](Variant v) => v.AsStringArray();
    }

    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string _value;

        public StringName(string value) => _value = value ?? "";

        public static implicit operator StringName(string value) => value == null ? null : new StringName(value);
        public static implicit operator string(StringName name) => name?._value;

        public bool IsEmpty => _value.Length == 0;
        public override string ToString() => _value;
        public bool Equals(StringName other) => other is not null && other._value == _value;
        public override bool Equals(object obj) => obj is StringName s && Equals(s);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(StringName a, StringName b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(StringName a, StringName b) => !(a == b);
    }

    public static class Json
    {
        /// <summary>Numbers come back as floats, as in Godot; invalid text gives a Nil variant.</summary>
        public static Variant ParseString(string jsonString)
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(jsonString);
                return Convert(document.RootElement);
            }
            catch (JsonException)
            {
                return default;
            }
        }

        private static Variant Convert(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => Fill(new Collections.Dictionary(), e),
            JsonValueKind.Array => new Collections.Array(e.EnumerateArray().Select(Convert)),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => default,
        };

        private static Collections.Dictionary Fill(Collections.Dictionary d, JsonElement e)
        {
            foreach (JsonProperty p in e.EnumerateObject())
                d[p.Name] = Convert(p.Value);
            return d;
        }
    }
}

namespace Godot.Collections
{
    /// <summary>
    /// This is built on the .NET Dictionary, whose enumeration order is not guaranteed, while
    /// Godot's Dictionary keeps keys in insertion order.
    /// </summary>
    public class Dictionary : System.Collections.Generic.Dictionary<Variant, Variant>
    {
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
    }

    public class Array : System.Collections.Generic.List<Variant>
    {
        public Array() { }

        public Array(System.Collections.Generic.IEnumerable<Variant> items) : base(items) { }
    }
}

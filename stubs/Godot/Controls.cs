// Stand-in for Godot's 2D and UI nodes: state only (visibility, texts, values, positions); nothing
// is drawn. HBoxContainer lays its children out left to right.
using System;
using System.Linq;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }

    public struct Color : IEquatable<Color>
    {
        public float R, G, B, A;

        public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }

        /// <summary>Reads "#RRGGBB" or "#RRGGBBAA"; anything else gives the default.</summary>
        public static Color FromString(string str, Color @default)
        {
            string hex = str.TrimStart('#');
            // Three- or four-digit codes and colour names fall back to the default here, while
            // Godot's Color.FromString reads them.
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint v))
                return @default;
            if (hex.Length == 6)
                v = (v << 8) | 0xFF;
            return new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        }

        public bool Equals(Color o) => R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => $"({R}, {G}, {B}, {A})";
    }

    public static class Colors
    {
        public static Color White => new Color(1, 1, 1);
        public static Color Black => new Color(0, 0, 0);
    }

    public class CanvasItem : Node
    {
        private bool _visible = true;

        public event Action VisibilityChanged;

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                EmitSignal("visibility_changed");
            }
        }

        public Color Modulate { get; set; } = Colors.White;

        public void SetVisible(bool visible) => Visible = visible;

        /// <summary>Hidden when it or a node above it, up to its canvas layer, is hidden.</summary>
        public bool IsVisibleInTree()
        {
            for (Node n = this; n != null; n = n.GetParent())
                if ((n is CanvasItem c && !c.Visible) || (n is CanvasLayer l && !l.Visible))
                    return false;
            return true;
        }

        /// <summary>The position on the canvas: the positions of the nodes above, up to a canvas layer.</summary>
        internal Vector2 CanvasPosition()
        {
            var sum = Vector2.Zero;
            // Only positions are summed; rotation and scale, which Godot's global position takes
            // in, are left out.
            for (Node n = this; n is CanvasItem c; n = n.GetParent())
                sum += c is Control ctl ? ctl.Position : ((Node2D)c).Position;
            return sum;
        }
    }

    public class CanvasLayer : Node
    {
        private bool _visible = true;

        public event Action VisibilityChanged;

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                EmitSignal("visibility_changed");
            }
        }
    }

    public class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public Vector2 GlobalPosition => CanvasPosition();
    }

    public class Control : CanvasItem
    {
        /// <summary>
        /// No input reaches this stub, so only EmitSignal with their name raises these.
        /// </summary>
        public event Action MouseEntered;
        public event Action MouseExited;

        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public Vector2 GlobalPosition => CanvasPosition();
    }

    public class Container : Control
    {
    }

    public class BoxContainer : Container
    {
    }

    public class VBoxContainer : BoxContainer
    {
    }

    public class HBoxContainer : BoxContainer
    {
        /// <summary>
        /// Children sit edge to edge by their own Size with no gap; Godot sizes them itself and
        /// adds the theme's separation.
        /// </summary>
        internal override void ChildrenChanged()
        {
            float x = 0;
            foreach (Control child in GetChildren().OfType<Control>())
            {
                child.Position = new Vector2(x, 0);
                x += child.Size.X;
            }
        }
    }

    public class GridContainer : Container
    {
    }

    public class Panel : Control
    {
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class LineEdit : Control
    {
        public string Text { get; set; } = "";
    }

    public class BaseButton : Control
    {
        public event Action Pressed;

        public bool Disabled { get; set; }
    }

    public class Button : BaseButton
    {
        public string Text { get; set; } = "";
    }

    public class TextureButton : BaseButton
    {
    }

    public class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public class Range : Control
    {
        private double _value;

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;

        /// <summary>Kept within MinValue..MaxValue, as in Godot.</summary>
        public double Value
        {
            get => Math.Clamp(_value, MinValue, Math.Max(MinValue, MaxValue));
            // There is no Step here, so the value is not rounded to a step as Godot's Range does.
            set => _value = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue));
        }
    }

    public class ProgressBar : Range
    {
    }

    public class TextureProgressBar : Range
    {
    }

    public class HSlider : Range
    {
    }

    public class AudioStreamPlayer : Node
    {
        /// <summary>
        /// Never raised by this stub, unlike Godot, where it fires when the stream ends.
        /// </summary>
        public event Action Finished;

        public AudioStream Stream { get; set; }
        public bool Playing { get; private set; }
        public bool StreamPaused { get; set; }
        public float VolumeDb { get; set; }

        /// <summary>No sound is made: the player only keeps its stream and whether it plays.</summary>
        public void Play(float fromPosition = 0) => Playing = Stream != null;

        public void Stop() => Playing = false;
    }
}

// Stand-in for Godot's SceneTree and main loop: autoloads and the main scene from the project
// settings, a frame loop on a virtual clock (1/60 s a frame), deferred calls, freeing at frame
// end, scene changes, timers and tweens, and a SynchronizationContext for awaited tasks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Godot
{
    public class Window : Node
    {
    }

    public class SceneTree : GodotObject
    {
        public const double FrameTime = 1.0 / 60;
        private static readonly Queue<Action> Deferred = new();
        private static readonly List<Node> ToFree = new();
        private readonly FrameContext _context = new();
        private readonly List<SceneTreeTimer> _timers = new();
        private readonly List<Tween> _tweens = new();
        private string _nextScene;

        public new class SignalName : GodotObject.SignalName
        {
            public static readonly StringName ProcessFrame = "process_frame";
        }

        public event Action ProcessFrame;

        public Window Root { get; } = new Window { Name = "root" };
        public Node CurrentScene { get; private set; }
        public double Time { get; private set; }

        /// <summary>Starts the game: the autoloads in their order, then the main scene.</summary>
        public static SceneTree Boot()
        {
            var tree = new SceneTree();
            SynchronizationContext.SetSynchronizationContext(tree._context);
            tree.Root.Enter(tree);
            foreach ((string name, string script) in ProjectSettings.Section("autoload"))
            {
                string path = script.TrimStart('*');
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(System.IO.Path.GetFileNameWithoutExtension(path))).FirstOrDefault(t => t != null);
                Node node = type != null ? (Node)Activator.CreateInstance(type) : ResourceLoader.Load<PackedScene>(path).Instantiate();
                node.Name = name;
                tree.Root.AddChild(node);
            }
            tree.ChangeSceneToFile((string)ProjectSettings.GetSetting("application/run/main_scene"));
            return tree;
        }

        internal static void Defer(Action action) => Deferred.Enqueue(action);

        internal static void QueueFree(Node node)
        {
            if (!ToFree.Contains(node))
                ToFree.Add(node);
        }

        internal static bool QueuedForDeletion(Node node) => ToFree.Contains(node);

        public Error ChangeSceneToFile(string path)
        {
            if (!ResourceLoader.Exists(path))
                return Error.CantOpen;
            _nextScene = path;
            return Error.Ok;
        }

        public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
        {
            // processInPhysics and ignoreTimeScale are ignored: the timer always counts down by
            // FrameTime once a frame, before physics. Godot can count it in physics steps, or in
            // real time unaffected by time scale.
            var timer = new SceneTreeTimer { TimeLeft = timeSec };
            _timers.Add(timer);
            return timer;
        }

        public Tween CreateTween()
        {
            var tween = new Tween();
            _tweens.Add(tween);
            return tween;
        }

        /// <summary>One frame: timers, physics, process, tweens, deferred calls, frees, scene change.</summary>
        public void Iterate()
        {
            Time += FrameTime;
            _context.Run();
            foreach (SceneTreeTimer timer in _timers.ToList())
                if ((timer.TimeLeft -= FrameTime) <= 0)
                {
                    _timers.Remove(timer);
                    timer.EmitSignal(SceneTreeTimer.SignalName.Timeout);
                }
            // Exactly one physics step runs each frame, with the same delta as _Process. Godot
            // runs physics on its own tick rate, which can give no step or several in one frame.
            foreach (Node node in Root.Walk())
                if (!node.Freed) node._PhysicsProcess(FrameTime);
            EmitSignal(SignalName.ProcessFrame);
            foreach (Node node in Root.Walk())
                if (!node.Freed) node._Process(FrameTime);
            foreach (Tween tween in _tweens.ToList())
                if (!tween.Step(FrameTime))
                    _tweens.Remove(tween);
            for (int guard = 0; Deferred.Count > 0 && guard < 100000; guard++)
                Deferred.Dequeue()();
            foreach (Node node in ToFree.ToList())
                node.Free();
            ToFree.Clear();
            if (_nextScene != null)
            {
                string path = _nextScene;
                _nextScene = null;
                CurrentScene?.Free();
                CurrentScene = ResourceLoader.Load<PackedScene>(path, null, ResourceLoader.CacheMode.Reuse).Instantiate();
                Root.AddChild(CurrentScene);
            }
        }

        /// <summary>Runs what awaited tasks post back to the main thread.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new();

            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

            public void Run()
            {
                for (int n = _posted.Count; n > 0 && _posted.TryDequeue(out var item); n--)
                    item.Item1(item.Item2);
            }
        }
    }

    public class SceneTreeTimer : RefCounted
    {
        public new class SignalName : GodotObject.SignalName
        {
            public static readonly StringName Timeout = "timeout";
        }

        public event Action Timeout;

        public double TimeLeft { get; set; }
    }

    public class Tween : RefCounted
    {
        public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring }
        public enum EaseType { In, Out, InOut, OutIn }

        private readonly List<PropertyTweener> _steps = new();
        private bool _killed;

        public event Action Finished;

        public PropertyTweener TweenProperty(GodotObject @object, string property, Variant finalVal, double duration)
        {
            // The final value is read as a double, so only a number, or one axis of a Vector2, can
            // be tweened here. Godot also tweens Vector2, Color and other Variant values as a
            // whole.
            var step = new PropertyTweener(@object, property, finalVal.AsDouble(), duration);
            _steps.Add(step);
            return step;
        }

        public void Kill() => _killed = true;

        public bool IsRunning() => !_killed && _steps.Count > 0;

        /// <summary>Advances the steps one after another; false once the tween is done.</summary>
        internal bool Step(double delta)
        {
            if (_killed)
                return false;
            while (_steps.Count > 0 && delta > 0)
            {
                delta = _steps[0].Advance(delta);
                if (delta >= 0)
                    _steps.RemoveAt(0);
            }
            if (_steps.Count > 0)
                return true;
            EmitSignal("finished");
            return false;
        }
    }

    /// <summary>Tweens one float property, or one axis of a Vector2 property ("position:x").</summary>
    public class PropertyTweener : RefCounted
    {
        private readonly GodotObject _target;
        private readonly System.Reflection.PropertyInfo _property;
        private readonly string _axis;
        private readonly double _to, _duration;
        private double _from, _elapsed = -1;
        private Tween.TransitionType _trans;
        private Tween.EaseType _ease = Tween.EaseType.InOut;

        internal PropertyTweener(GodotObject target, string path, double to, double duration)
        {
            string[] parts = path.Split(':');
            _target = target;
            _property = target.GetType().GetProperty(Pascal(parts[0]));
            _axis = parts.Length > 1 ? parts[1] : null;
            _to = to;
            _duration = duration;
        }

        public PropertyTweener SetTrans(Tween.TransitionType trans) { _trans = trans; return this; }
        public PropertyTweener SetEase(Tween.EaseType ease) { _ease = ease; return this; }

        private double Value
        {
            get
            {
                object v = _property.GetValue(_target);
                return v is Vector2 p ? (_axis == "y" ? p.Y : p.X) : Convert.ToDouble(v);
            }
            set
            {
                object v = _property.GetValue(_target);
                _property.SetValue(_target, v is Vector2 p ? (_axis == "y" ? new Vector2(p.X, (float)value) : new Vector2((float)value, p.Y)) : Convert.ChangeType(value, _property.PropertyType));
            }
        }

        /// <summary>Returns the time left over after this step ends, or -1 while it runs.</summary>
        internal double Advance(double delta)
        {
            if (_elapsed < 0)
            {
                _from = Value;
                _elapsed = 0;
            }
            _elapsed += delta;
            double t = _duration <= 0 ? 1 : Math.Min(1, _elapsed / _duration);
            Value = _from + (_to - _from) * Ease(t);
            return _elapsed >= _duration ? _elapsed - _duration : -1;
        }

        private double Ease(double t)
        {
            // Only Quint and Elastic have their own curve here. Sine, Quad, Back and every other
            // transition fall back to linear, while Godot gives each its own curve.
            Func<double, double> easeIn = _trans switch
            {
                Tween.TransitionType.Quint => x => Math.Pow(x, 5),
                Tween.TransitionType.Elastic => x => x is 0 or 1 ? x : -Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * 2 * Math.PI / 3),
                _ => x => x,
            };
            return _ease switch
            {
                Tween.EaseType.In => easeIn(t),
                Tween.EaseType.Out => 1 - easeIn(1 - t),
                Tween.EaseType.InOut => t < 0.5 ? easeIn(2 * t) / 2 : 1 - easeIn(2 - 2 * t) / 2,
                _ => t < 0.5 ? (1 - easeIn(1 - 2 * t)) / 2 : (1 + easeIn(2 * t - 1)) / 2,
            };
        }
    }
}

// Stand-in for GodotSharp's GodotObject and Node: signals are the C# events of the same name
// (a snake_case name is matched to its PascalCase event), calls and sets reach members by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    public enum Error { Ok, FileNotFound = 7, CantOpen = 19, InvalidParameter = 31, DoesNotExist = 33, Busy = 44 }

    public enum PropertyHint { None }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportCategoryAttribute : Attribute
    {
        public ExportCategoryAttribute(string name) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportGroupAttribute : Attribute
    {
        public ExportGroupAttribute(string name, string prefix = "") { }
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute
    {
    }

    public readonly struct Callable
    {
        public readonly Delegate Delegate;

        private Callable(Delegate d) => Delegate = d;

        public static Callable From(Action action) => new Callable(action);
    }

    public class GodotObject : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly Dictionary<string, List<Action<Variant[]>>> _waiters = new();
        internal bool Freed;

        public class SignalName { }
        public class MethodName { }
        public class PropertyName { }

        public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.Freed;

        /// <summary>
        /// The context is dropped; Godot uses it to choose among translations.
        /// </summary>
        public string Tr(StringName message, StringName context = null) => TranslationServer.Translate(message);

        /// <summary>"add_child" and "AddChild" name the same member.</summary>
        internal static string Pascal(string name) =>
            string.Concat(name.Split('_').Select(p => p.Length == 0 ? "" : char.ToUpperInvariant(p[0]) + p.Substring(1)));

        private FieldInfo EventField(string signal)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
                foreach (string name in new[] { signal, Pascal(signal) })
                    if (t.GetField(name, Members | BindingFlags.DeclaredOnly) is FieldInfo f && typeof(Delegate).IsAssignableFrom(f.FieldType))
                        return f;
            return null;
        }

        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            if (EventField(signal)?.GetValue(this) is Delegate handlers)
                foreach (Delegate d in handlers.GetInvocationList())
                {
                    ParameterInfo[] ps = d.Method.GetParameters();
                    d.DynamicInvoke(ps.Select((p, i) => i < args.Length ? args[i].As(p.ParameterType) : p.DefaultValue).ToArray());
                }
            if (_waiters.Remove(Pascal(signal), out List<Action<Variant[]>> waiting))
                foreach (Action<Variant[]> w in waiting)
                    w(args);
            return Error.Ok;
        }

        public bool IsConnected(StringName signal, Callable callable) =>
            EventField(signal)?.GetValue(this) is Delegate d &&
            d.GetInvocationList().Any(h => h.Method == callable.Delegate.Method && h.Target == callable.Delegate.Target);

        public SignalAwaiter ToSignal(GodotObject source, StringName signal)
        {
            var awaiter = new SignalAwaiter();
            string key = Pascal(signal);
            if (!source._waiters.TryGetValue(key, out List<Action<Variant[]>> list))
                source._waiters[key] = list = new List<Action<Variant[]>>();
            list.Add(awaiter.Complete);
            return awaiter;
        }

        public Variant Call(StringName method, params Variant[] args)
        {
            MethodInfo[] all = GetType().GetMethods(Members);
            MethodInfo m = new[] { (string)method, Pascal(method) }
                .Select(name => all.FirstOrDefault(x => x.Name == name && x.GetParameters().Length >= args.Length)).FirstOrDefault(x => x != null)
                ?? throw new MissingMethodException(GetType().Name, method);
            ParameterInfo[] ps = m.GetParameters();
            object result = m.Invoke(this, ps.Select((p, i) => i < args.Length ? args[i].As(p.ParameterType) : p.DefaultValue).ToArray());
            return Variant.From(result);
        }

        public void CallDeferred(StringName method, params Variant[] args) => SceneTree.Defer(() =>
        {
            if (IsInstanceValid(this))
                Call(method, args);
        });

        /// <summary>Sets a field or property by name, private exports included.</summary>
        public void Set(StringName property, Variant value)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                if (t.GetProperty(property, Members | BindingFlags.DeclaredOnly) is PropertyInfo p)
                {
                    p.SetValue(this, value.As(p.PropertyType));
                    return;
                }
                if (t.GetField(property, Members | BindingFlags.DeclaredOnly) is FieldInfo f)
                {
                    f.SetValue(this, value.As(f.FieldType));
                    return;
                }
            }
            // An unknown name throws here, while Godot's Set leaves the object as it was.
            throw new MissingMemberException(GetType().Name, property);
        }

        public void Dispose() { }
    }

    public sealed class SignalAwaiter : INotifyCompletion
    {
        private Action _continuation;
        private Variant[] _result;

        public bool IsCompleted { get; private set; }

        public SignalAwaiter GetAwaiter() => this;

        public Variant[] GetResult() => _result;

        public void OnCompleted(Action continuation) => _continuation = continuation;

        internal void Complete(Variant[] args)
        {
            _result = args;
            IsCompleted = true;
            _continuation?.Invoke();
        }
    }

    public class RefCounted : GodotObject
    {
    }

    public class Node : GodotObject
    {
        private static int _autoNames;
        private readonly List<Node> _children = new();
        private Node _parent;
        private SceneTree _tree;
        private bool _readied;
        private StringName _name;

        public new class SignalName : GodotObject.SignalName { }
        public new class MethodName : GodotObject.MethodName { }

        public StringName Name
        {
            get => _name;
            set
            {
                string name = value;
                for (int n = 2; _parent != null && _parent._children.Any(c => c != this && c._name == name); n++)
                    name = value + n;
                _name = name;
            }
        }

        public virtual void _EnterTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual void _PhysicsProcess(double delta) { }
        public virtual void _ExitTree() { }

        public SceneTree GetTree() => _tree;
        public Node GetParent() => _parent;
        public List<Node> GetChildren() => _children.ToList();
        public bool IsQueuedForDeletion() => SceneTree.QueuedForDeletion(this);

        public void AddChild(Node node)
        {
            // A node that already has a parent is moved here; Godot refuses to add it and reports
            // an error.
            node._parent?.RemoveChild(node);
            node._parent = this;
            _children.Add(node);
            node.Name = node._name is null || node._name.IsEmpty ? $"@{node.GetType().Name}@{++_autoNames}" : node._name;
            ChildrenChanged();
            if (_tree != null)
            {
                node.Enter(_tree);
                node.MakeReady();
            }
        }

        public void RemoveChild(Node node)
        {
            if (!_children.Remove(node))
                return;
            if (_tree != null)
                node.Exit();
            node._parent = null;
            ChildrenChanged();
        }

        internal virtual void ChildrenChanged() { }

        internal void Enter(SceneTree tree)
        {
            _tree = tree;
            _EnterTree();
            foreach (Node child in _children.ToList())
                child.Enter(tree);
        }

        internal void MakeReady()
        {
            foreach (Node child in _children.ToList())
                child.MakeReady();
            if (_readied || _tree == null)
                return;
            _readied = true;
            _Ready();
        }

        private void Exit()
        {
            foreach (Node child in _children.ToList())
                child.Exit();
            _ExitTree();
            _tree = null;
        }

        internal void Free()
        {
            _parent?.RemoveChild(this);
            foreach (Node child in _children.ToList())
                child.Free();
            Freed = true;
        }

        public void QueueFree() => SceneTree.QueueFree(this);

        /// <summary>Each node in the tree below this one, this one first.</summary>
        internal IEnumerable<Node> Walk() => new[] { this }.Concat(_children.ToList().SelectMany(c => c.Walk()));

        public Node GetNodeOrNull(string path)
        {
            Node node = this;
            if (path.StartsWith('/'))
            {
                node = _tree?.Root;
                path = path.Substring(1);
                if (path == "root" || path.StartsWith("root/"))
                    path = path.Substring(4).TrimStart('/');
            }
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (node == null) return null;
                // Scene-unique names such as %Name get no special lookup here, unlike Godot.
                node = part == ".." ? node._parent : part == "." ? node : node._children.FirstOrDefault(c => c._name == part);
            }
            return node;
        }

        public bool HasNode(string path) => GetNodeOrNull(path) != null;

        public Node GetNode(string path) =>
            GetNodeOrNull(path) ?? throw new InvalidOperationException($"Node not found: \"{path}\" (relative to \"{GetPath()}\").");

        public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);

        public string GetPath() => _parent == null ? "/" + _name : _parent.GetPath() + "/" + _name;
    }
}

// Stand-in for Riptide's Client: one TCP connection whose frames a reader thread queues;
// Update() hands them, on the calling thread, to the static [MessageHandler] methods and raises
// Connected and Disconnected there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Riptide.Transports.Tcp;

namespace Riptide
{
    /// <summary>
    /// Connect starts a background thread that opens the stream and queues incoming frames. Update,
    /// on the caller's thread, raises Connected, dispatches the queued messages by id, then raises
    /// Disconnected once the reader has ended.
    /// </summary>
    public class DisconnectedEventArgs : EventArgs
    {
    }

    public class Client
    {
        private readonly string _logName;
        private readonly ConcurrentQueue<Message> _received = new ConcurrentQueue<Message>();
        private readonly Dictionary<ushort, Action<Message>> _handlers = FindHandlers();
        private TcpClient _transport = new TcpClient();
        private Stream _stream;
        private volatile bool _connected, _connectedRaised, _ended;

        public event EventHandler Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public Client(string logName = "CLIENT") => _logName = logName;

        public void ChangeTransport(TcpClient transport) => _transport = transport;

        /// <summary>Starts connecting to "host:port" in the background; false for a malformed address.</summary>
        public bool Connect(string hostAddress)
        {
            int colon = hostAddress.LastIndexOf(':');
            if (colon <= 0 || !ushort.TryParse(hostAddress.Substring(colon + 1), out ushort port))
                return false;
            string host = hostAddress.Substring(0, colon);
            new Thread(() => Run(host, port)) { IsBackground = true, Name = _logName }.Start();
            return true;
        }

        private void Run(string host, ushort port)
        {
            _stream = _transport.Open(host, port);
            if (_stream == null)
            {
                // Riptide's Client raises a ConnectionFailed event here; this stub has no such
                // event and only writes to the error stream.
                Console.Error.WriteLine($"({_logName}) Verbindung zu {host}:{port} fehlgeschlagen.");
                return;
            }
            _connected = true;
            try
            {
                for (Message message; (message = Message.ReadFrame(_stream)) != null;)
                    _received.Enqueue(message);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            _ended = true;
        }

        /// <summary>
        /// Unlike Riptide, Update sends no heartbeats and never times out a silent connection.
        /// </summary>
        public void Update()
        {
            if (_connected && !_connectedRaised)
            {
                _connectedRaised = true;
                Connected?.Invoke(this, EventArgs.Empty);
            }
            while (_received.TryDequeue(out Message message))
            {
                if (_handlers.TryGetValue(message.Id, out Action<Message> handler))
                    handler(message);
                else
                    Console.Error.WriteLine($"({_logName}) Kein Handler für Nachricht {message.Id}.");
            }
            if (_ended && _connected)
            {
                _connected = false;
                Disconnected?.Invoke(this, new DisconnectedEventArgs());
            }
        }

        /// <summary>
        /// shouldRelease is ignored here, while Riptide returns a released message to its pool.
        /// </summary>
        public void Send(Message message, bool shouldRelease = true)
        {
            if (!_connected || _ended)
                return;
            try
            {
                lock (_stream)
                    message.WriteFrame(_stream);
            }
            catch (IOException) { _ended = true; }
        }

        /// <summary>Static methods taking one Message; two handlers for one id are an error.</summary>
        private static Dictionary<ushort, Action<Message>> FindHandlers()
        {
            var handlers = new Dictionary<ushort, Action<Message>>();
            var methods = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == typeof(Message).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(Message).Assembly.GetName().Name)))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            foreach (MethodInfo method in methods)
            {
                var attribute = method.GetCustomAttribute<MessageHandlerAttribute>();
                ParameterInfo[] parameters = method.GetParameters();
                if (attribute == null || parameters.Length != 1 || parameters[0].ParameterType != typeof(Message))
                    continue;
                if (handlers.ContainsKey(attribute.MessageId))
                    throw new InvalidOperationException($"Zwei Handler für Nachricht {attribute.MessageId}: {method.DeclaringType}.{method.Name}.");
                handlers[attribute.MessageId] = (Action<Message>)method.CreateDelegate(typeof(Action<Message>));
            }
            return handlers;
        }
    }
}

namespace Riptide.Transports.Tcp
{
    /// <summary>The TCP transport: opens the connection the Client reads and writes.</summary>
    public class TcpClient
    {
        internal Stream Open(string host, ushort port)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    var socket = new System.Net.Sockets.TcpClient { NoDelay = true };
                    socket.Connect(host, port);
                    return socket.GetStream();
                }
                catch (System.Net.Sockets.SocketException)
                {
                    Thread.Sleep(500);
                }
            }
            return null;
        }
    }
}

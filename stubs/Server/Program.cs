// Stand-in for the game server: answers the client's Riptide messages on 127.0.0.1:5000 from the
// state in data.json (see World), and serves the content folder over HTTP on 127.0.0.1:5080.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Riptide;

/// <summary>
/// Main loads the world, starts the HTTP content thread, then accepts game connections forever,
/// with one thread each. Each thread keeps its own Session, locks the shared World while it handles
/// a request, and writes the replies after releasing the lock.
/// </summary>
public static class Program
{
	public const int GamePort = 5000, ContentPort = 5080;

	/// <summary>Server [data.json] [content folder]</summary>
	public static void Main(string[] args)
	{
		string data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data.json");
		string content = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "content");
		var world = World.Load(data);
		new Thread(() => ServeContent(content)) { IsBackground = true }.Start();

		var listener = new TcpListener(IPAddress.Loopback, GamePort);
		listener.Start();
		Console.WriteLine($"Server läuft auf 127.0.0.1:{GamePort}, Inhalte auf http://127.0.0.1:{ContentPort}/");
		while (true)
		{
			TcpClient socket = listener.AcceptTcpClient();
			Console.WriteLine("Verbindung von " + socket.Client.RemoteEndPoint);
			new Thread(() => Serve(world, socket)) { IsBackground = true }.Start();
		}
	}

	private static void Serve(World world, TcpClient socket)
	{
		var session = new World.Session();
		using NetworkStream stream = socket.GetStream();
		try
		{
			for (Message request; (request = Message.ReadFrame(stream)) != null;)
			{
				List<Message> replies;
				lock (world)
					replies = world.Handle(session, request);
				foreach (Message reply in replies)
					reply.WriteFrame(stream);
			}
		}
		catch (Exception e) when (e is IOException or InvalidOperationException)
		{
			Console.WriteLine("Verbindung beendet: " + e.Message);
		}
	}

	private static void ServeContent(string folder)
	{
		var http = new HttpListener();
		http.Prefixes.Add($"http://127.0.0.1:{ContentPort}/");
		http.Start();
		while (true)
		{
			HttpListenerContext context = http.GetContext();
			string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
			using HttpListenerResponse response = context.Response;
			if (!file.StartsWith(Path.GetFullPath(folder)) || !File.Exists(file))
			{
				response.StatusCode = 404;
				continue;
			}
			byte[] body = File.ReadAllBytes(file);
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}

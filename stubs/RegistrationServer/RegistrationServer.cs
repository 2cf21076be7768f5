/*
 * Stands in for the game's registration server: a small HTTP server on 127.0.0.1 that answers each
 * GET with {"client_id": <the given client, or a new id>, "payload": <client version>}.
 * Usage: dotnet run --project stubs/RegistrationServer -- [--port 8080] [--payload 1]
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

public class RegistrationServer
{
	HttpListener listener = new HttpListener();
	int payload, nextId;
	public string url;

	public RegistrationServer(int port, int payload)
	{
		this.payload = payload;
		url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(url);
	}

	public void start()
	{
		listener.Start();
		new Thread(serve) { IsBackground = true }.Start();
	}

	public void stop() { listener.Stop(); }

	void serve()
	{
		while (listener.IsListening) {
			HttpListenerContext context;
			try { context = listener.GetContext(); } catch (Exception) { return; }
			string client = context.Request.QueryString["client"];
			if (string.IsNullOrEmpty(client)) client = "client-" + Interlocked.Increment(ref nextId) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Console.WriteLine("register " + context.Request.Url.Query + " -> " + client);
			byte[] body = Encoding.UTF8.GetBytes("{\"client_id\": \"" + client.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\", \"payload\": " + payload + "}");
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	public static void Main(string[] args)
	{
		int port = 8080, payload = 1;
		for (int i = 0; i + 1 < args.Length; i += 2) {
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			else if (args[i] == "--payload") payload = int.Parse(args[i + 1]);
		}
		var server = new RegistrationServer(port, payload);
		server.start();
		Console.WriteLine("Registration stand-in listening on " + server.url);
		Thread.Sleep(Timeout.Infinite);
	}
}

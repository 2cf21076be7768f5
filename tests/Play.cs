using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host as a player would, on a fresh save folder, and types commands.</summary>
static class Play
{
	public static string save, data;

	public static void start(bool offline = true, bool editor = false, bool fresh = true, string registration = null)
	{
		if (fresh || save == null) save = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
		Debug.quiet = true;
		var o = new HostOptions { offline = offline, editor = editor, savePath = save };
		if (registration != null) o.registrationUrl = registration;
		if (fresh) data = null;
		if (editor && data == null) data = copyData();
		o.dataPath = data;
		// Each start stands for a new process: the game's static flags, handlers and object references begin empty.
		foreach (var t in typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType == typeof(bool) || typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)))
					f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
		Engine.reset();
		Host.start(o);
	}

	public static int freePort()
	{
		var t = new TcpListener(IPAddress.Loopback, 0);
		t.Start();
		int port = ((IPEndPoint)t.LocalEndpoint).Port;
		t.Stop();
		return port;
	}

	/// <summary>An online player past the terms, registered with that client version by a registration stand-in on a free port.</summary>
	public static void online(GameManager.ClientVersion version = GameManager.ClientVersion.Standard, bool fresh = true)
	{
		var server = new RegistrationServer(freePort(), (int)version);
		server.start();
		try { start(false, fresh: fresh, registration: server.url + "register"); run("click Accept", "wait 3"); }
		finally { server.stop(); }
	}

	/// <summary>A copy of the repository's data folder, so that editor runs never write the repository's Resources/.</summary>
	static string copyData()
	{
		string from = Path.Combine(Host.repositoryPath(), "Resources"), to = Path.Combine(Path.GetTempPath(), "game-data-" + Path.GetRandomFileName());
		foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
			string target = Path.Combine(to, "Resources", Path.GetRelativePath(from, f));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(f, target);
		}
		return to;
	}

	/// <summary>Runs the commands; returns what they printed.</summary>
	public static string run(params string[] commands)
	{
		var output = new StringWriter();
		foreach (var c in commands) Host.execute(c, output);
		return output.ToString();
	}

	/// <summary>Starts past the terms: accepted, Home shown.</summary>
	public static void home()
	{
		start();
		run("click Accept", "wait 3");
	}

	/// <summary>Starts level idx as the level list does and closes its intro popups.</summary>
	public static Level play(int idx)
	{
		Game.get().startGame(idx);
		run("wait 6");
		var level = Game.get().level;
		for (int i = 0; i < 6 && level.isPaused; i++) run("click Confirm", "wait 2");
		return level;
	}

	public static int coins { get { return Game.get().player.inventory.getItem(Items.Coins).units; } }
}

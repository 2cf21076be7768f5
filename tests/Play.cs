using System;
using System.IO;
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
		Host.start(o);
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
	public static void home(bool offline = true)
	{
		start(offline);
		run("click Accept", "wait 3");
	}
}

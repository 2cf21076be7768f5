using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Reads and writes serialized objects: the game data file under the application's data path or
/// its resources, and the player's files under the persistent data path.
/// </summary>
public class DataStorage {

	private static DataStorage instance;

	public static DataStorage get() {
		if (null == instance) {
			instance = new DataStorage();
		}
		return instance;
	}

	public string appDataPath(string relative) {
		return Path.Combine(Application.dataPath, relative);
	}

	public string userDataPath(string file) {
		return Path.Combine(Application.persistentDataPath, file);
	}

	/// <summary>
	/// The object stored at path, or null when there is no file.
	/// </summary>
	public object Load(string path) {
		if (!File.Exists(path)) {
			return null;
		}
		using (FileStream stream = File.OpenRead(path)) {
			return deserialize(stream);
		}
	}

	public object LoadFromResources(string name) {
		TextAsset asset = Resources.Load(name) as TextAsset;
		if (null == asset) {
			return null;
		}
		using (MemoryStream stream = new MemoryStream(asset.bytes)) {
			return deserialize(stream);
		}
	}

	public void Save(object data, string path) {
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		using (FileStream stream = File.Create(path)) {
			new BinaryFormatter().Serialize(stream, data);
		}
	}

	private object deserialize(Stream stream) {
		return new BinaryFormatter().Deserialize(stream);
	}
}

// Stand-in for the iCloud file-manager plugin (FileManager, FileData). There is no iCloud here: the
// "cloud" is a local folder, Cloud/ under Application.persistentDataPath, always available. A local
// path's cloud path is the file of the same name there; SaveFile writes the bytes there and then
// calls its completion callback with them.
using System;
using System.IO;
using UnityEngine;

public class FileData
{
	public byte[] Data;
}

public static class FileManager
{
	public static bool CloudStorageAvailable = true;

	public static string ConvertLocalPathToCloudPath(string localPath)
	{
		if (!CloudStorageAvailable)
		{
			return string.Empty;
		}
		return Path.Combine(Application.persistentDataPath, "Cloud", Path.GetFileName(localPath));
	}

	public static void SaveFile(string cloudPath, byte[] data, Action<FileData> onComplete)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(cloudPath));
		File.WriteAllBytes(cloudPath, data);
		if (onComplete != null)
		{
			onComplete(new FileData { Data = data });
		}
	}
}

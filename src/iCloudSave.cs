/*
 * Saves the given bytes to the cloud path mapped from the local playerdata file when cloud storage
 * is available. The save is skipped if that path converts to null or empty. The completion
 * callback logs and drops the returned data.
 */
using System;
using UnityEngine;

public static class iCloudSave
{
	public static void ICloudSave(byte [] bytes)
	{
		if(FileManager.CloudStorageAvailable)
		{
			string filePath = Application.persistentDataPath + "/" + "playerdata",
					cloudPath = FileManager.ConvertLocalPathToCloudPath(filePath);
			
			if(!String.IsNullOrEmpty(cloudPath))
			{
				Debug.Log("iCloudSave::ICloudSave - Size:" + bytes.Length
				  + " CloudStorageAvailable:" + cloudPath);

				FileManager.SaveFile(cloudPath, bytes, iCloudSaveOnComplete);
			}
		}
		else Debug.Log("iCloudSave::ICloudSave - No CloudStorageAvailable");
	}

	private static void iCloudSaveOnComplete(FileData fileData)
	{
		Debug.Log("iCloudSave::iCloudSaveOnComplete");
		// Releases the returned data buffer once the save completes.
		fileData.Data = null;
		fileData = null;
	}
}

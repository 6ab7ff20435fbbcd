using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

/// <summary>
/// World streaming from the app's package: a stream file, written here in the layout that
/// WorldStreamer.OpenStream and LoadObject_StreamMesh read, sits in a zip that UNITY_DATA_PATH
/// names; a level with an enabled WorldStreamer and a WorldSplitter streams it as the car moves.
/// </summary>
public class StreamingTests : GameTest
{
	[Fact]
	public void TheStreamedWorldLoadsWhatTheCameraSeesAndUnloadsWhatItLeavesBehind()
	{
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", WritePackage("Streamed"));
		try
		{
			Application.LoadLevel("FrontEnd");
			Host.RunFrames(90);
			GameManagerScript.LevelParams level = new GameManagerScript.LevelParams();
			level.missionData = Array.Find(GameData.Missions, m => m.name == "Mission_1_1_data");
			level.baseLevelName = "Streamed";
			level.missionLevelName = "Mission_1_1";
			GameManagerScript.get().StartMission(level);
			Host.RunFrames(150);
			// The camera behind the car at the spawn point sees the sector just ahead: its two meshes
			// are loaded.
			Assert.Equal(2, Loaded());
			Assert.Equal(new[] { s_meshPositions[0], s_meshPositions[1] }, Pooled());

			// Driven on past it, the car and its camera come to the other sector.
			CarControl.get().transform.position = new Vector3(0, 0, 80);
			Host.RunFrames(60);
			// Those two go back to the pool; the one behind takes a pooled mesh.
			Assert.Equal(1, Loaded());
			Assert.Contains(s_meshPositions[2], Pooled());
			Assert.Empty(Host.Exceptions);
		}
		finally
		{
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", null);
		}
	}

	// The streamer's own count of loaded objects (its debug stat).
	static object Loaded()
	{
		return DebugStatManager.Stats.Find(stat => stat.name == "Strm: # Loaded").value;
	}

	// Where the streamer's pooled meshes stand.
	static Vector3[] Pooled()
	{
		return Array.ConvertAll(GameObject.Find("stream_root").GetComponentsInChildren<MeshRenderer>(), r => r.transform.position);
	}

	// One sector a cell: {x, z, centre x, centre z}; each sector holds the meshes listed for it.
	static readonly int[][] s_sectors = { new[] { 0, 0, 0, -6 }, new[] { 0, 1, 0, 90 } };
	static readonly int[][] s_sectorMeshes = { new[] { 0, 1 }, new[] { 2 } };
	static readonly Vector3[] s_meshPositions = { new Vector3(-3, 0, -6), new Vector3(3, 0, -6), new Vector3(0, 0, 90) };

	// The toc, the sectors and the (empty) smashable names; then one shared triangle and each
	// mesh's own block (type, position, rotation, scale, padding, lightmap, no second UVs).
	static byte[] StreamFile()
	{
		int headerSize = Header(new BinaryWriter(new MemoryStream()), 0, 0);
		MemoryStream data = new MemoryStream();
		BinaryWriter w = new BinaryWriter(data);
		w.Write(3);
		foreach (float f in new float[] { -1, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, -1, 0, 0, -1, 0, 0, -1, 0, 0, 1, 0, 0.5f, 1 }) w.Write(f);
		w.Write(1);
		w.Write(3);
		foreach (ushort i in new ushort[] { 0, 1, 2 }) w.Write(i);
		w.Write(0);
		int uniqueStart = (int)data.Length;
		foreach (Vector3 p in s_meshPositions)
		{
			w.Write((byte)WorldStreamer.StreamObject.Type.Mesh);
			foreach (float f in new float[] { p.x, p.y, p.z, 0, 0, 0, 1, 1, 1, 1 }) w.Write(f);
			w.Write(0);
			w.Write(-1);
			w.Write(0);
		}
		MemoryStream file = new MemoryStream();
		Header(new BinaryWriter(file), headerSize, headerSize + uniqueStart);
		data.WriteTo(file);
		return file.ToArray();
	}

	static int Header(BinaryWriter w, int sharedOffset, int uniqueOffset)
	{
		w.Write(s_meshPositions.Length);
		for (int s = 0; s < s_sectors.Length; s++)
		{
			foreach (int m in s_sectorMeshes[s])
			{
				w.Write((byte)WorldStreamer.StreamObject.Type.Mesh);
				w.Write((byte)0);
				w.Write((ushort)s);
				// min byte high, max byte low: the sector's whole box on every axis
				for (int axis = 0; axis < 3; axis++) w.Write((ushort)0x00FF);
				w.Write((uint)(uniqueOffset + m * 53));
				w.Write((uint)sharedOffset);
			}
		}
		w.Write(s_sectors.Length);
		for (int s = 0; s < s_sectors.Length; s++)
		{
			w.Write(s_sectors[s][0]);
			w.Write(s_sectors[s][1]);
			foreach (float f in new float[] { s_sectors[s][2], 0, s_sectors[s][3], 8, 3, 4 }) w.Write(f);
			w.Write((ushort)s_sectorMeshes[s].Length);
			foreach (int m in s_sectorMeshes[s]) w.Write((ushort)m);
		}
		w.Write((ushort)0);
		w.Flush();
		return (int)w.BaseStream.Length;
	}

	// The package: a zip holding assets/<streamFile>.streamdata, stored (the reader seeks in it).
	string WritePackage(string streamFile)
	{
		byte[] bytes = StreamFile();
		string path = Path.Combine(tempDir, "package.apk");
		using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
		{
			Crc32 crc = new Crc32();
			crc.Update(bytes);
			zip.PutNextEntry(new ZipEntry("assets/" + streamFile + WorldStreamer.StreamFileExtension)
				{ CompressionMethod = CompressionMethod.Stored, Size = bytes.Length, Crc = crc.Value });
			zip.Write(bytes, 0, bytes.Length);
		}
		return path;
	}
}

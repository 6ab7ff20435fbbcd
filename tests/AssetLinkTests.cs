/*
 * Writes a one-child prefab as JSON under a temporary Resources root, then checks that AssetLink
 * loads it by its extensionless path and is unlinked for a path with no file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class AssetLinkTests : GameTest
{
	[Fact]
	public void LoadsAPrefabByPathAndReportsAMissingOne()
	{
		Directory.CreateDirectory(Path.Combine(tempDir, "Things"));
		File.WriteAllText(Path.Combine(tempDir, "Things", "Crate.json"),
			"{\"name\": \"Crate\", \"children\": [{\"name\": \"Lid\"}]}");
		Host.ResourcesRoot = tempDir;

		AssetLink link = new AssetLink();
		link.Path = "Things/Crate";
		GameObject crate = link.As<GameObject>();
		Assert.True(link.IsLinked);
		Assert.Equal("Lid", crate.transform.GetChild(0).name);

		link.Path = "Things/Missing";
		Assert.False(link.IsLinked);
	}
}

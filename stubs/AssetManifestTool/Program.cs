// Stand-in for the editor's asset manifest build step: writes Common/AssetManifest.bytes and Common/AssetRefManifest.bytes of src/Resources with the game's own AMList/AMRefList writer.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace AssetManifestTool
{
	/// <summary>
	/// Lists every file under the Resources folder (src/Resources found from the current folder
	/// upwards, or the folder given as the argument) except the manifests. A ".prefab"/".asset"
	/// file's id is its "id" where the file gives one; any other file's id is
	/// AssetManifest.GetAssetHashCode of its path. A file giving a "refId" is the target of that
	/// asset ref id (AssetRef), which goes into the ref manifest.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string root = args.Length > 0 ? args[0] : FindResources(Directory.GetCurrentDirectory());
			if (root == null || !Directory.Exists(root))
			{
				Console.Error.WriteLine("No Resources folder found; run from the repository or give the folder.");
				return 1;
			}
			List<string> manifests = new List<string> { AssetManifest.MANIFEST_PATHS[0], AssetManifest.MANIFEST_PATHS[1], AssetManifest.REF_MANIFEST_PATHS[0], AssetManifest.REF_MANIFEST_PATHS[1] };
			List<string> files = new List<string>(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);

			AMList list = new AMList();
			AMRefList refs = new AMRefList();
			foreach (string file in files)
			{
				AssetPath path = new AssetPath(Path.GetRelativePath(root, file));
				if (manifests.Contains(path.Path))
					continue;
				int id = AssetManifest.GetAssetHashCode(path);
				string ext = path.Extension;
				if (ext == ".prefab" || ext == ".asset")
				{
					JObject json = JObject.Parse(File.ReadAllText(file));
					if (json["id"] != null)
						id = (int)json["id"];
					if (json["refId"] != null)
						refs.items.Add(new AMRefEntry(new KeyValuePair<int, int>((int)json["refId"], id)));
				}
				list.items.Add(new AMEntry { id = id, ap = path.Path });
			}

			File.WriteAllBytes(Path.Combine(root, AssetManifest.MANIFEST_PATHS[0]), list.ToByteArray());
			File.WriteAllBytes(Path.Combine(root, AssetManifest.REF_MANIFEST_PATHS[0]), refs.ToByteArray());
			Console.WriteLine("Wrote " + list.items.Count + " assets and " + refs.items.Count + " asset refs to " + Path.Combine(root, AssetManifest.MANIFEST_FOLDER));
			return 0;
		}

		private static string FindResources(string dir)
		{
			for (; dir != null; dir = Path.GetDirectoryName(dir))
			{
				string candidate = Path.Combine(dir, "src", "Resources");
				if (Directory.Exists(candidate))
					return candidate;
			}
			return null;
		}
	}
}

using System;

/// <summary>
/// A path naming an asset, e.g. "Common/AssetManifest.bytes", compared by value. Backslashes
/// become slashes and leading slashes are dropped.
/// </summary>
public class AssetPath : IEquatable<AssetPath>
{
	public const string ASSETS_PREFIX = "Assets/";

	public string Path { get; private set; }

	public AssetPath(string a_path)
	{
		Path = (a_path ?? string.Empty).Trim().Replace('\\', '/').TrimStart('/');
	}

	public static implicit operator AssetPath(string a_path)
	{
		return (a_path == null) ? null : new AssetPath(a_path);
	}

	public bool IsEmpty
	{
		get { return Path.Length == 0; }
	}

	/// <summary>
	/// True for a project path such as "Assets/Resources/Foo.png".
	/// </summary>
	public bool IsAssetPath
	{
		get { return Path.StartsWith(ASSETS_PREFIX, StringComparison.Ordinal); }
	}

	/// <summary>
	/// The path as the factory knows it: relative to the Resources or Bundles folder.
	/// </summary>
	public AssetPath FactoryPath
	{
		get
		{
			foreach (string folder in new string[] { AssetFactory.RESOURCES_FOLDER, AssetFactory.BUNDLES_FOLDER })
			{
				if (Path.StartsWith(folder, StringComparison.Ordinal))
				{
					return new AssetPath(Path.Substring(folder.Length));
				}
			}
			return this;
		}
	}

	public string Directory
	{
		get
		{
			int slash = Path.LastIndexOf('/');
			return (slash < 0) ? string.Empty : Path.Substring(0, slash);
		}
	}

	public string FileName
	{
		get { return Path.Substring(Path.LastIndexOf('/') + 1); }
	}

	/// <summary>
	/// With its dot, e.g. ".png"; empty when the file name has none.
	/// </summary>
	public string Extension
	{
		get
		{
			string fileName = FileName;
			int dot = fileName.LastIndexOf('.');
			return (dot < 0) ? string.Empty : fileName.Substring(dot);
		}
	}

	public bool HasExtension
	{
		get { return Extension.Length > 0; }
	}

	public string FileNameWithoutExtension
	{
		get
		{
			string fileName = FileName;
			return fileName.Substring(0, fileName.Length - Extension.Length);
		}
	}

	public string PathWithoutExtension
	{
		get { return Path.Substring(0, Path.Length - Extension.Length); }
	}

	public bool Equals(AssetPath a_other)
	{
		return !ReferenceEquals(a_other, null) && string.Equals(Path, a_other.Path, StringComparison.Ordinal);
	}

	public override bool Equals(object a_other)
	{
		return Equals(a_other as AssetPath);
	}

	public override int GetHashCode()
	{
		return StringComparer.Ordinal.GetHashCode(Path);
	}

	public static bool operator ==(AssetPath a_lhs, AssetPath a_rhs)
	{
		return ReferenceEquals(a_lhs, null) ? ReferenceEquals(a_rhs, null) : a_lhs.Equals(a_rhs);
	}

	public static bool operator !=(AssetPath a_lhs, AssetPath a_rhs)
	{
		return !(a_lhs == a_rhs);
	}

	public override string ToString()
	{
		return Path;
	}
}

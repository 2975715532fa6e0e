// Stands in for the game's Android Java class com.SelnoDex.player.OS, which answers the game's questions about the device
// and opens the store and the app's settings. The device is this machine: its name, OS version and culture's country, the
// process's memory, the run folder's disk, and a device id made once and kept in the run folder (<run>/Device). It is not a
// Kindle and was installed from the Google store. Opening the store or the settings only logs what would open.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace com.SelnoDex.player
{
	public static class OS
	{
		public static string GetOSDeviceName() { return Environment.MachineName; }

		public static string GetOSVersion() { return Environment.OSVersion.Version.ToString(); }

		public static bool IsKindle() { return false; }

		public static bool IsSideloaded() { return false; }

		public static bool InstalledFromAmazon() { return false; }

		/// <summary>The country of the machine's culture ("IV" where the culture names none). It is read from the UI culture,
		/// which the game's own locale (KILocale, setting the thread's CurrentCulture) leaves as the machine set it.</summary>
		public static string GetCountryCode()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			return (culture.IsNeutralCulture || culture.Name.Length == 0 ? RegionInfo.CurrentRegion : new RegionInfo(culture.Name)).TwoLetterISORegionName;
		}

		/// <summary>The size of the app's file of that name in its internal files folder; 0 when there is none.</summary>
		public static long GetOSFileSize(string a_fileName)
		{
			FileInfo file = new FileInfo(Path.Combine(GetInternalFilesDirectory(), a_fileName));
			return file.Exists ? file.Length : 0;
		}

		public static long GetVirtualSize() { return Process.GetCurrentProcess().VirtualMemorySize64; }

		public static long GetResidentSize() { return Process.GetCurrentProcess().WorkingSet64; }

		public static long GetFreeStorageBytes(string a_directory) { return new DriveInfo(Path.GetFullPath(a_directory)).AvailableFreeSpace; }

		/// <summary>Made the first time it is asked for and kept in the run folder, as the device keeps its id.</summary>
		public static string GetOSDeviceId()
		{
			string file = DeviceFile("device-id.txt");
			if (!File.Exists(file))
			{
				File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			}
			return File.ReadAllText(file).Trim();
		}

		public static string GetInternalFilesDirectory() { return Application.persistentDataPath; }

		public static string GetExternalFilesDirectory()
		{
			string directory = Path.Combine(RunFolder(), "External");
			Directory.CreateDirectory(directory);
			return directory;
		}

		public static void OpenAppStore(string a_bundleId) { Console.WriteLine("OS: would open the store page of " + a_bundleId); }

		public static void OpenAppSettings() { Console.WriteLine("OS: would open the app's settings"); }

		/// <summary>A file of the device's own storage, in the run folder's Device folder.</summary>
		internal static string DeviceFile(string a_name)
		{
			string directory = Path.Combine(RunFolder(), "Device");
			Directory.CreateDirectory(directory);
			return Path.Combine(directory, a_name);
		}

		/// <summary>The run folder: persistentDataPath is its Persistent folder.</summary>
		private static string RunFolder() { return Path.GetDirectoryName(Application.persistentDataPath.TrimEnd(Path.DirectorySeparatorChar)); }
	}
}

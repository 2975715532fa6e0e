/*
 * Keeps analytics events in one UTF-8 text file in the stable files directory, with one serialized
 * event per line. Save appends a batch only if the file would stay under one megabyte. Load parses
 * each line back into an event and skips lines that fail to parse. It then deletes the file so the
 * same events are not loaded twice.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using Platform.Logging;
using Platform.Utility;

namespace Platform.Analytics
{
	public class BackupFile
	{
		private static string BackupFilePath
		{
			get { return Path.Combine(OS.GetStableFilesDirectory(false), BACKUP_FILENAME); }
		}

		public bool Save(List<Event> a_events)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Event e in a_events)
			{
				sb.AppendLine(e.ToString());
			}
			string path = BackupFile.BackupFilePath;
			string data = sb.ToString();
			// The size counts the existing file plus the new bytes, so a batch that would reach
			// 1048576 bytes is refused whole rather than cut short.
			long fileSize = Encoding.UTF8.GetByteCount(data) + (File.Exists(path) ? new FileInfo(path).Length : 0);
			if (ValidateSize(fileSize))
			{
				try
				{
					File.AppendAllText(path, data, Encoding.UTF8);
				}
				catch (IOException exc)
				{
					Logger.LogWarning("Analytics", exc);
					return false;
				}
				return true;
			}
			return false;
		}

		public List<Event> Load()
		{
			string path = BackupFile.BackupFilePath;
			if (File.Exists(path))
			{
				try
				{
					using (StreamReader reader = File.OpenText(path))
					{
						List<Event> events = new List<Event>();
						string line = reader.ReadLine();
						while (line != null)
						{
							Event saved = Event.FromString(line, Event.Source.BackupFile);
							if (saved != null)
							{
								events.Add(saved);
							}
							line = reader.ReadLine();
						}
						reader.Close();
						// The file is deleted only after every line is read. An IOException leaves
						// it in place and makes Load return null.
						File.Delete(path);
						return events;
					}
				}
				catch (IOException exc)
				{
					Logger.LogWarning("Analytics", exc);
				}
			}
			return null;
		}

		public static void Delete()
		{
			File.Delete(BackupFile.BackupFilePath);
		}

		private static bool ValidateSize(long a_size)
		{
			if (a_size >= MAX_FILE_SIZE)
			{
				Logger.LogWarning("Analytics", "Events ignored: Size of events (" + a_size + ") exceeds max file size (" + MAX_FILE_SIZE + ")");
				return false;
			}
			return true;
		}

		private const long MAX_FILE_SIZE = 1024 * 1024;
		private const string BACKUP_FILENAME = "BackupAnalytics";
	}
} //end namespace

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Xml;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq.Expressions;
using Prinonia.Media;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Inputs;
using static CPSCore.CPS;

namespace CPSProUI
{
	/// <summary>
	/// A single bookmark entry for YouTube-style chapters.
	/// </summary>
	public class VideoBookmark
	{
		public string RelativeTime { get; set; }
		public double TimeMs { get; set; }
		public string Label { get; set; }
		public string Category { get; set; }
		public string QuestionLabel { get; set; }
		public string Text { get; set; }
		public string EntryTitle { get; set; }
		public string Detail { get; set; }
		public string ImageBase64 { get; set; }

		public override string ToString()
		{
			if (!String.IsNullOrEmpty(Label))
			{
				return Label + ": " + (Text ?? "");
			}
			if (!String.IsNullOrEmpty(EntryTitle))
			{
				return EntryTitle + ": " + (Text ?? "");
			}
			return Text ?? "";
		}
	}

	/// <summary>
	/// Persistence helpers for video bookmarks (chapters).
	/// Stores bookmarks in a sidecar JSON file next to the video,
	/// and can write FFmpeg chapter metadata into exported videos.
	/// </summary>
	public static class VideoBookmarkStore
	{
		/// <summary>
		/// Returns the sidecar file path for a given video file path.
		/// E.g. "video.avi" becomes "video.bookmarks.json" (in the same directory).
		/// </summary>
		public static string GetSidecarPath(string videoFilePath)
		{
			var dir = Path.GetDirectoryName(videoFilePath);
			var name = Path.GetFileNameWithoutExtension(videoFilePath);
			return Path.Combine(dir, name + ".bookmarks.json");
		}

		/// <summary>
		/// Wrapper object for the sidecar file that includes the hash of the bookmarks
		/// last accepted (applied to SVI/embedded metadata), so we can detect user edits.
		/// </summary>
		private class VideoBookmarkSidecar
		{
			public List<VideoBookmark> Bookmarks { get; set; }
			public string LastEmbeddedHash { get; set; }
		}

		/// <summary>
		/// Loads bookmarks from a sidecar JSON file next to the video.
		/// </summary>
		public static List<VideoBookmark> LoadFromSidecar(string videoFilePath, out string lastEmbeddedHash)
		{
			lastEmbeddedHash = null;
			var sidecarPath = GetSidecarPath(videoFilePath);
			// The log category and message text are kept as they are, so existing log filters keep
			// matching.
			Log.Debug("AudioVideo",$"VideoBookmarkStore - Looking for bookmarks sidecar at: {sidecarPath}");
			if (!File.Exists(sidecarPath))
			{
				Log.Debug("AudioVideo", $"VideoBookmarkStore - No bookmarks sidecar found at: {sidecarPath}");
				return new List<VideoBookmark>();
			}
			var json = File.ReadAllText(sidecarPath, Encoding.UTF8);
			List<VideoBookmark> bookmarks;
			// Handle both new format (wrapper object) and legacy format (plain array)
			if (json.TrimStart().StartsWith("["))
			{
				// Legacy: plain array - no embedded hash tracking
				bookmarks = JsonConvert.DeserializeObject<List<VideoBookmark>>(json);
			}
			else
			{
				var wrapper = JsonConvert.DeserializeObject<VideoBookmarkSidecar>(json);
				if (wrapper == null)
				{
					Log.LogError("Bookmarks sidecar deserialized to null. Path: " + sidecarPath + " Content: " + json,new InvalidDataException("Sidecar JSON deserialized to null"));
					throw new InvalidDataException("Bookmarks sidecar file content is not valid: " + sidecarPath);
				}
				lastEmbeddedHash = wrapper.LastEmbeddedHash;
				// A wrapper with no "Bookmarks" key is a valid empty list, not an error.
				bookmarks = wrapper.Bookmarks ?? new List<VideoBookmark>();
			}
			if (bookmarks == null)
			{
				Log.LogError("Bookmarks sidecar deserialized to null. Path: " + sidecarPath + " Content: " + json,new InvalidDataException("Sidecar JSON deserialized to null"));
				throw new InvalidDataException("Bookmarks sidecar file content is not valid: " + sidecarPath);
			}
			Log.Debug("AudioVideo", $"VideoBookmarkStore - Found {bookmarks.Count} bookmarks in sidecar");
			// Callers always get bookmarks in ascending TimeMs order, whatever order the file
			// holds. WriteFFmpegChaptersMetadata relies on that order for chapter ends.
			return bookmarks.OrderBy(b => b.TimeMs).ToList();
		}

		/// <summary>
		/// Loads bookmarks from a sidecar JSON file next to the video (convenience overload).
		/// </summary>
		public static List<VideoBookmark> LoadFromSidecar(string videoFilePath)
		{
			string dummy;
			return LoadFromSidecar(videoFilePath, out dummy);
		}

		/// <summary>
		/// Saves bookmarks to a sidecar JSON file next to the video.
		/// </summary>
		public static void SaveToSidecar(string videoFilePath, IEnumerable<VideoBookmark> bookmarks, string lastEmbeddedHash)
		{
			var sidecarPath = GetSidecarPath(videoFilePath);
			var wrapper = new VideoBookmarkSidecar
			{
				Bookmarks = bookmarks.OrderBy(b => b.TimeMs).ToList(),
				LastEmbeddedHash = lastEmbeddedHash
			};
			var json = JsonConvert.SerializeObject(wrapper, Newtonsoft.Json.Formatting.Indented);
			// The hash is saved alongside the bookmarks so that a later load can compare it with
			// ComputeBookmarksHash and see whether the list changed since it was last embedded.
			File.WriteAllText(sidecarPath, json, Encoding.UTF8);
		}

		/// <summary>
		/// Saves bookmarks to a sidecar JSON file next to the video (convenience overload).
		/// </summary>
		public static void SaveToSidecar(string videoFilePath, IEnumerable<VideoBookmark> bookmarks)
		{
			SaveToSidecar(videoFilePath, bookmarks, null);
		}

		/// <summary>
		/// Writes an FFmpeg FFMETADATA1 file with chapters derived from the bookmarks.
		/// Each bookmark becomes a chapter whose END is the START of the next bookmark
		/// (or the total duration for the last bookmark).
		/// </summary>
		public static void WriteFFmpegChaptersMetadata(string metadataFilePath, List<VideoBookmark> bookmarks,TimeSpan totalDuration)
		{
			var sb = new StringBuilder();
			sb.AppendLine(";FFMETADATA1");
			for (int i = 0; i < bookmarks.Count; i++)
			{
				// TimeMs is truncated to whole milliseconds to match TIMEBASE=1/1000.
				var start = (long)bookmarks[i].TimeMs;
				var end = i + 1 < bookmarks.Count ? (long)bookmarks[i + 1].TimeMs : (long)totalDuration.TotalMilliseconds;
				// Chapters must have positive length. Two bookmarks both at 5000 ms give the first
				// chapter START=5000 END=5001 instead of a zero-length chapter. The same applies
				// to a last bookmark at or past the total duration.
				if (end <= start)
				{
					end = start + 1;
				}
				// Build chapter title from label + text
				var title = bookmarks[i].Label;
				if (!String.IsNullOrEmpty(bookmarks[i].Text) && bookmarks[i].Text != bookmarks[i].Label)
				{
					title = bookmarks[i].Label + ": " + bookmarks[i].Text;
				}
				sb.AppendLine("[CHAPTER]");
				sb.AppendLine("TIMEBASE=1/1000");
				sb.AppendLine("START=" + start);
				sb.AppendLine("END=" + end);
				sb.AppendLine("title=" + EscapeFFmpegMetadataValue(title));
			}
			// The file is written without a byte order mark, so ";FFMETADATA1" stays the very
			// first bytes of the file.
			File.WriteAllText(metadataFilePath, sb.ToString(), new UTF8Encoding(false));
		}

		/// <summary>
		/// Escapes special characters for FFMETADATA format values.
		/// </summary>
		public static string EscapeFFmpegMetadataValue(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return String.Empty;
			}
			// Backslash is escaped first so the backslashes added for '=', ';' and '#' are not
			// doubled. CRLF and lone CR become spaces. A bare LF is kept as an escaped line
			// continuation.
			return value.Replace("\\", "\\\\").Replace("=", "\\=").Replace(";", "\\;").Replace("#", "\\#").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", "\\\n");
		}

		/// <summary>
		/// Finds the FFmpeg executable path by checking common locations.
		/// </summary>
		public static string FindFfmpegPath()
		{
			var exeDir = Path.GetDirectoryName(typeof(App).Assembly.Location);
			// 1. Bundled with application: video/ffmpeg/ffmpeg.exe
			var bundled = Path.Combine(exeDir, "video", "ffmpeg", "ffmpeg.exe");
			if (File.Exists(bundled))
			{
				return bundled;
			}
			// 2. Legacy: video/ffmpeg.exe
			var legacy = Path.Combine(exeDir, "video", "ffmpeg.exe");
			if (File.Exists(legacy))
			{
				return legacy;
			}
			// 3. Same directory as application: ffmpeg.exe
			var sameDir = Path.Combine(exeDir, "ffmpeg.exe");
			if (File.Exists(sameDir))
			{
				return sameDir;
			}
			// 4. Check PATH environment variable
			var pathEnv = Environment.GetEnvironmentVariable("PATH");
			if (pathEnv != null)
			{
				foreach (var dir in pathEnv.Split(';'))
				{
					// A malformed PATH entry, such as one with invalid path characters, makes
					// Path.Combine throw. It is skipped so the search goes on to the next entry.
					try
					{
						var candidate = Path.Combine(dir.Trim(), "ffmpeg.exe");
						if (File.Exists(candidate))
						{
							return candidate;
						}
					}
					catch { }
				}
			}
			// A null return means no ffmpeg.exe was found anywhere, and callers must handle that.
			return null;
		}

		/// <summary>
		/// Computes a short hash of the bookmark collection for change detection.
		/// We hash the sorted JSON representation so the same bookmarks always produce the same hash
		/// regardless of collection order.
		/// </summary>
		public static string ComputeBookmarksHash(IEnumerable<VideoBookmark> bookmarks)
		{
			var sorted = bookmarks.OrderBy(b => b.TimeMs).ToList();
			if (sorted.Count == 0)
			{
				// An empty list hashes to null, which is the same value a sidecar holds when
				// nothing was ever embedded.
				return null;
			}
			var sb = new StringBuilder();
			foreach (var b in sorted)
			{
				sb.Append(b.RelativeTime ?? "");
				sb.Append("|");
				sb.Append(b.Text ?? "");
				sb.Append("|");
				sb.Append(b.Category ?? "");
				sb.Append("|");
				sb.Append(b.QuestionLabel ?? "");
				sb.Append("\n");
			}
			using (var sha = SHA256.Create())
			{
				var hashBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
				// The result is the first 8 bytes of the SHA-256 digest as 16 uppercase hex
				// characters.
				return BitConverter.ToString(hashBytes).Replace("-", "").Substring(0, 16);
			}
		}
	}
}

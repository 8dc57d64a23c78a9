using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prinonia.Video;

/// <summary>
/// Represents a bookmark within the video
/// </summary>
public class VideoBookmark
{
    /// <summary>
    /// Timestamp relative to video start
    /// </summary>
    [JsonPropertyName("relativeTime")]
    public TimeSpan RelativeTime { get; set; }
    
    /// <summary>
    /// Absolute timestamp when the bookmark was created
    /// </summary>
    [JsonPropertyName("absoluteTime")]
    public DateTime AbsoluteTime { get; set; }
    
    /// <summary>
    /// User-provided label/description for the bookmark
    /// </summary>
    [JsonPropertyName("text")]
    public string Text { get; set; }
    
    /// <summary>
    /// Category of bookmark (e.g., "ActivityMarker", "Note", "Question", etc.)
    /// </summary>
    [JsonPropertyName("category")]
    public string Category { get; set; }
    
    /// <summary>
    /// Optional question label associated with this bookmark
    /// </summary>
    [JsonPropertyName("questionLabel")]
    public string? QuestionLabel { get; set; }
    
    /// <summary>
    /// Creates a bookmark with relative and absolute timestamps
    /// </summary>
    public VideoBookmark(TimeSpan relativeTime, DateTime absoluteTime, string text, string category = "General", string? questionLabel = null)
    {
        RelativeTime = relativeTime;
        AbsoluteTime = absoluteTime;
        // A null text becomes empty, so the hash and the metadata never see null Text from this
        // constructor.
        Text = text ?? string.Empty;
        Category = category;
        QuestionLabel = questionLabel;
    }

    /// <summary>
    /// Parameterless constructor for JSON deserialization
    /// </summary>
    [JsonConstructor]
    public VideoBookmark()
    {
        Text = string.Empty;
        Category = "General";
    }
    
    /// <summary>
    /// Returns a formatted string representation of the bookmark
    /// </summary>
    public override string ToString()
    {
        string questionPrefix = string.IsNullOrEmpty(QuestionLabel) ? "" : $"[{QuestionLabel}] ";
        // The hh format wraps at 24 hours, so a bookmark at 25:00:00 shows as 01:00:00.
        return $"{RelativeTime:hh\\:mm\\:ss\\.fff} - {questionPrefix}{Text} ({Category})";
    }
}

/// <summary>
/// Represents the structure of a bookmarks sidecar JSON file.
/// Contains the bookmarks and metadata to prevent data loss on application crashes.
/// </summary>
public class BookmarksSidecarFile
{
    /// <summary>
    /// Hash of the last bookmarks embedded in the video file.
    /// Used to determine if sidecar content differs from embedded content.
    /// </summary>
    [JsonPropertyName("LastEmbeddedHash")]
    public string? LastEmbeddedHash { get; set; }
    
    [JsonPropertyName("Bookmarks")]
    public List<VideoBookmark> Bookmarks { get; set; } = [];
}

/// <summary>
/// Provides methods for adding bookmarks as chapters to MP4 video files using FFmpeg.
/// Also manages bookmark-to-file associations.
/// </summary>
public static class VideoChapterProcessor
{
    private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
    
    /// <summary>
    /// Processes a MP4 video file to add bookmarks as chapters using FFmpeg.
    /// </summary>
    /// <param name="videoFilePath">Path to the MP4 video file</param>
    /// <param name="bookmarks">Collection of bookmarks to add as chapters</param>
    /// <param name="ffmpegPath">Path to the FFmpeg executable</param>
    /// <returns>True if successful, false otherwise</returns>
    public static async Task<bool> AddChaptersToVideoAsync(string videoFilePath, IEnumerable<VideoBookmark> bookmarks, string ffmpegPath)
    {
        // The input is materialised once, so a lazy sequence is not enumerated twice.
        var bookmarkList = bookmarks.ToList();
        if (bookmarkList.Count == 0)
        {
            Logger.Info("No bookmarks to add to video");
            return true; // Nothing to do, considered successful
        }
        
        if (!File.Exists(videoFilePath))
        {
            Logger.Error("Video file not found: {0}", videoFilePath);
            return false;
        }
        
        try
        {
            // ChangeExtension replaces only the last extension, so "exam.mp4" gives
            // "exam.ffmetadata" and "exam.chapters.mp4", both beside the video.
            string metadataPath = Path.ChangeExtension(videoFilePath, ".ffmetadata");
            string tempOutputPath = Path.ChangeExtension(videoFilePath, ".chapters.mp4");
            
            // Generate FFmpeg metadata file
            await GenerateFFMetadataFileAsync(metadataPath, bookmarkList);
            
            // Run FFmpeg to add chapters
            bool success = await RunFFmpegAsync(videoFilePath, metadataPath, tempOutputPath, ffmpegPath);
            
            // The original is replaced only after the encoder exits with code 0. If the delete
            // fails, File.Move throws because the target exists; the outer catch then returns
            // false and leaves the temporary output in place.
            if (success)
            {
                // Clean up metadata file
                try { File.Delete(metadataPath); } catch { }
                
                // Try to delete original file (may fail if file is still locked)
                try { File.Delete(videoFilePath); } catch { }
                
                // Rename the chapter file to the original name
                File.Move(tempOutputPath, videoFilePath);
                
                Logger.Info("Successfully added {0} chapters to video: {1}", bookmarkList.Count, videoFilePath);
                return true;
            }
            else
            {
                // Clean up on failure
                try { File.Delete(metadataPath); } catch { }
                // Cleanup errors are swallowed so that a leftover file never hides the real
                // result.
                try { File.Delete(tempOutputPath); } catch { }
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error adding chapters to video: {0}", videoFilePath);
            return false;
        }
    }
    
    /// <summary>
    /// Generates an FFmpeg metadata file with chapter information from bookmarks.
    /// </summary>
    private static async Task GenerateFFMetadataFileAsync(string metadataPath, List<VideoBookmark> bookmarks)
    {
        StringBuilder metadata = new StringBuilder();
        metadata.AppendLine(";FFMETADATA1");
        metadata.AppendLine("title=Polygraph Examination Recording");
        metadata.AppendLine();
        
        // Sort bookmarks by time
        var sortedBookmarks = bookmarks.OrderBy(b => b.RelativeTime).ToList();
        
        // Add each bookmark as a chapter
        for (int i = 0; i < sortedBookmarks.Count; i++)
        {
            var bookmark = sortedBookmarks[i];
            // A chapter ends where the next one starts. Bookmarks at 5 s and 12 s give chapters of
            // 5000–12000 and 12000–13000 ms, and equal times give a zero-length chapter.
            TimeSpan endTime = i < sortedBookmarks.Count - 1 
                ? sortedBookmarks[i + 1].RelativeTime 
                : bookmark.RelativeTime.Add(TimeSpan.FromSeconds(1)); // Last chapter lasts 1 second
            
            metadata.AppendLine("[CHAPTER]");
            metadata.AppendLine("TIMEBASE=1/1000"); // milliseconds
            // F0 rounds to whole milliseconds to match the 1/1000 timebase, so 1234.5678 ms is
            // written as 1235.
            metadata.AppendLine($"START={bookmark.RelativeTime.TotalMilliseconds:F0}");
            metadata.AppendLine($"END={endTime.TotalMilliseconds:F0}");
            
            // Build chapter title with category and question info
            string chapterTitle = CreateChapterTitle(bookmark);
            // Every value passes through SanitizeMetadata; an unescaped '=' or newline would break
            // the key=value line.
            metadata.AppendLine($"title={SanitizeMetadata(chapterTitle)}");
            
            // Add additional metadata fields if available
            if (!string.IsNullOrEmpty(bookmark.Category))
            {
                metadata.AppendLine($"category={SanitizeMetadata(bookmark.Category)}");
            }
            
            if (!string.IsNullOrEmpty(bookmark.QuestionLabel))
            {
                metadata.AppendLine($"question_label={SanitizeMetadata(bookmark.QuestionLabel)}");
            }
            
            metadata.AppendLine();
        }
        
        await Task.Run(() => File.WriteAllText(metadataPath, metadata.ToString()));
        Logger.Debug("Generated FFmpeg metadata file: {0}", metadataPath);
    }
    
    /// <summary>
    /// Creates a chapter title from a bookmark, including category and question information
    /// </summary>
    private static string CreateChapterTitle(VideoBookmark bookmark)
    {
        // If it's a question, include the question label
        if (!string.IsNullOrEmpty(bookmark.QuestionLabel))
        {
            return $"{bookmark.QuestionLabel}: {bookmark.Text}";
        }
        
        // Otherwise, use the bookmark text
        return bookmark.Text;
    }
    
    /// <summary>
    /// Sanitizes text for FFmpeg metadata format
    /// </summary>
    private static string SanitizeMetadata(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        
        // FFMETADATA requires escaping backslashes, equals, semicolons, and hashes
        return text
            .Replace("\\", "\\\\")
            .Replace("=", "\\=")
            .Replace(";", "\\;")
            .Replace("#", "\\#")
            .Replace("\n", " ")  // Replace newlines with spaces
            .Replace("\r", "");
    }
    
    /// <summary>
    /// Runs FFmpeg to add chapter metadata to the video file.
    /// </summary>
    private static async Task<bool> RunFFmpegAsync(string inputPath, string metadataPath, string outputPath, string ffmpegPath)
    {
        // FFmpeg command: ffmpeg -i input.mp4 -i metadata.txt -map_chapters 1 -c copy output.mp4
        // -i input.mp4: input video file
        // -i metadata.txt: FFMETADATA file with chapter info
        // -map_chapters 1: use chapters from metadata file (input 1)
        // -c copy: copy streams without re-encoding (fast!)
        // -map_metadata 0: preserve existing metadata from original file
        string arguments = $"-i \"{inputPath}\" -i \"{metadataPath}\" -map 0 -map_metadata 0 -map_chapters 1 -c copy -y \"{outputPath}\"";
        
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = ffmpegPath,
            Arguments = arguments,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true
        };
        
        Logger.Info("Running FFmpeg to add chapters: {0} {1}", ffmpegPath, arguments);
        
        try
        {
            // Process.Start returns null when no new process is started, and this is reported as a
            // failure.
            using (Process process = Process.Start(psi))
            {
                if (process == null)
                {
                    Logger.Error("Failed to start FFmpeg process");
                    return false;
                }
                
                // stderr is drained before waiting for exit; a full pipe could otherwise block the
                // encoder. Only stderr is read, although stdout is redirected too.
                string errorOutput = await process.StandardError.ReadToEndAsync();
                await Task.Run(() => process.WaitForExit());
                
                if (process.ExitCode != 0)
                {
                    Logger.Error("FFmpeg failed with exit code {0}. Output: {1}", process.ExitCode, errorOutput);
                    return false;
                }
                
                Logger.Debug("FFmpeg completed successfully");
                return true;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Exception running FFmpeg");
            return false;
        }
    }
    
    /// <summary>
    /// Computes a short hash of the bookmarks to detect changes
    /// </summary>
    public static string? ComputeBookmarksHash(IEnumerable<VideoBookmark> bookmarks)
    {
        // Sorting makes the hash independent of input order. The ordering must stay in step with
        // the metadata file so that equal sets hash the same.
        var bookmarkList = bookmarks.OrderBy(b => b.RelativeTime.TotalMilliseconds).ToList();
        if (bookmarkList.Count == 0) return null;
        
        var sb = new StringBuilder();
        foreach (var bookmark in bookmarkList)
        {
            // TimeSpan.ToString uses the invariant "c" format, for example 00:01:05.5000000, so
            // the hash does not depend on culture.
            sb.Append(bookmark.RelativeTime.ToString());
            sb.Append('|');
            sb.Append(bookmark.Text ?? "");
            sb.Append('|');
            sb.Append(bookmark.Category ?? "");
            sb.Append('|');
            sb.Append(bookmark.QuestionLabel ?? "");
            sb.Append('\n');
        }
        
        byte[] hashBytes = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
        // Only the first 16 hex characters, which is 8 of the 32 hash bytes, are kept. An empty
        // list returns null instead of a hash.
        return BitConverter.ToString(hashBytes).Replace("-", "").Substring(0, 16);
    }
    
    /// <summary>
    /// Saves bookmarks to a JSON sidecar file alongside the MP4 recording.
    /// This provides data loss protection if the application crashes before embedding the bookmarks.
    /// </summary>
    /// <param name="videoFilePath">Path to the MP4 video file</param>
    /// <param name="bookmarks">Collection of bookmarks to save</param>
    /// <param name="embeddedHash">Hash of bookmarks already embedded in the video (to skip re-embedding)</param>
    /// <returns>True if successful, false otherwise</returns>
    public static async Task<bool> SaveBookmarksToSidecarFileAsync(string videoFilePath, IEnumerable<VideoBookmark> bookmarks, string? embeddedHash = null)
    {
        var bookmarkList = bookmarks.ToList();
        // With no bookmarks nothing is written, and any existing sidecar file is left unchanged.
        if (bookmarkList.Count == 0)
        {
            return true; // Nothing to save, considered successful
        }
        
        try
        {
            // Change extension from .mp4 to .bookmarks.json
            string sidecarPath = Path.ChangeExtension(videoFilePath, ".bookmarks.json");
            
            var sidecarFile = new BookmarksSidecarFile
            {
                Bookmarks = bookmarkList,
                LastEmbeddedHash = embeddedHash
            };
            
            var options = new JsonSerializerOptions
            {
                WriteIndented = true, // Pretty-print for easier manual inspection
            };
            
            string json = JsonSerializer.Serialize(sidecarFile, options);
            // The file is overwritten in place, so a crash during the write can leave it
            // truncated.
            await Task.Run(() => File.WriteAllText(sidecarPath, json));
            Logger.Info("Saved {0} bookmarks to sidecar file: {1} (hash: {2})", bookmarkList.Count, sidecarPath, embeddedHash ?? "none");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error saving bookmarks to sidecar file");
            return false;
        }
    }
}

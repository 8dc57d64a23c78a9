/*
 * Defines the JSON shape of a video bookmark sidecar: a stored hash string and a list of
 * bookmarks, each mapped to a camelCase key. Members marked JsonIgnore are derived display or UI
 * state computed from the stored strings and are never serialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CPSProUI
{
    public class VideoBookmarkSidecar
    {
        [JsonProperty("lastEmbeddedHash")]
        public string LastEmbeddedHash { get; set; }

        [JsonProperty("bookmarks")]
        public List<VideoBookmark> Bookmarks { get; set; } = new List<VideoBookmark>();
    }

    public class VideoBookmark
    {
        [JsonProperty("relativeTime")]
        public string RelativeTime { get; set; }

        [JsonProperty("absoluteTime")]
        public string AbsoluteTime { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("questionLabel")]
        public string QuestionLabel { get; set; }

        [JsonIgnore]
        public bool? EditModeOverride { get; set; }

        [JsonIgnore]
        public double TimeMs
        {
            get
            {
                // A null or unparseable RelativeTime gives 0; for example, "00:01:30.5" gives
                // 90500.
                if (RelativeTime != null && TimeSpan.TryParse(RelativeTime, out var ts)) return ts.TotalMilliseconds;
                return 0;
            }
        }

        [JsonIgnore]
        public string Label => QuestionLabel ?? Text ?? string.Empty;

        [JsonIgnore]
        public string TimeDisplay
        {
            get
            {
                var ts = TimeSpan.FromMilliseconds(TimeMs);
                // Minutes are not wrapped into hours: 90500 ms shows "1:30", and 3,725,000 ms
                // shows "62:05".
                return $"{(int)ts.TotalMinutes:0}:{ts.Seconds:00}";
            }
        }

        [JsonIgnore]
        public bool IsEditable
        {
            get
            {
                // An override of false forces read-only, but true does not force edit mode; only
                // the "Examiner Bookmark" category is editable.
                if (EditModeOverride.HasValue && !EditModeOverride.Value) return false;
                return Category != null && Category == "Examiner Bookmark";
            }
        }

        [JsonIgnore]
        public bool IsReadOnly => !IsEditable;
    }
}

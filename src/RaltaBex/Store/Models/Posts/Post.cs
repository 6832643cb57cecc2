/*
 * One model serves every post kind: shared fields first, then groups used by growth, joy, dreams,
 * counsel, bible, goals and praying entries. Lists are marked Ignore for SQLite and mirrored by
 * string properties holding their JSON, so the table keeps them as text columns and rebuilds them
 * when a row is read. GetRemindEvery turns the RemindEvery code into a display label whose meaning
 * depends on Category, and IsDraftDate recognises placeholder creation dates.
 */
using RaltaBex.Store.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;
using System;
using System.Collections.Generic;

namespace RaltaBex.Store.Models.Posts
{
	public class Post: BaseModel
	{
        public int ArchiveCount { get; set; }
        public PostType PostType { get; set; } = PostType.Post;

        // POST / PROCLAMATION
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        /// <summary>
        /// Set to the current local time whenever a Post is constructed, unless JSON or a SQLite
        /// row overwrites it afterwards.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        [JsonProperty("category")]
        public string Category { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("content")]
        public string Content { get; set; }
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty("nextReminder")]
        public DateTime? NextReminder { get; set; }
        // END POST / PROCLAMATION
        //GROWTH
        [JsonProperty("teacher")]
        public string Teacher { get; set; }
        [JsonProperty("speaker")]
        public string Speaker { get; set; }
        [JsonProperty("sermon_name")]
        public string SermonName { get; set; }
        [JsonProperty("sermon_link")]
        public string SermonLink { get; set; }

        // JOY
        [JsonProperty("through")]
        public string Through { get; set; }
        [JsonProperty("for")]
        public string For { get; set; }
        //END JOY

        //DREAMS
        [JsonProperty("where")]
        public string Where { get; set; }
        [JsonProperty("explanation")]
        public string Explanation { get; set; }

        // COUNSEL
        [JsonProperty("label")]
        public string Label { get; set; }

        //BIBLE
        [JsonProperty("chapter")]
        public string Chapter { get; set; }

        //GOALS
        [JsonProperty("finished")]
        public bool Finished { get; set; }
        [JsonProperty("is_draft")]
        public bool IsDraft { get; set; }
        [JsonProperty("finished_on")]
        public DateTime? FinishedOn { get; set; }
        /// <summary>
        /// The default of -2 means no reminder, which GetRemindEvery reports as null.
        /// </summary>
        [JsonProperty("remindEvery")]
        public int RemindEvery { get; set; } = -2;
        [JsonProperty("type")]
        public string Type { get; set; } = "Dream";

        // PRAYING
        [JsonProperty("tags")]
        [Ignore]
        public List<string> Tags { get; set; } = new List<string>();
        /// <summary>
        /// Backs Tags in SQLite; for example, Tags holding a and b is stored as ["a","b"] and split
        /// back into two entries on read.
        /// </summary>
        public string TagsBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(Tags);
            }
            set
            {
                Tags = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(value);
            }
        }
        [JsonProperty("mediaUrls")]
        [Ignore]
        public List<MediaItem> Media { get; set; } = new List<MediaItem>();

        /// <summary>
        /// Has no initializer, so it stays null until set; PrayerPointsString then holds the text
        /// null.
        /// </summary>
        [JsonProperty("prayerPoints")]
        [Ignore]
        public List<PrayerPoint> PrayerPoints { get; set; }

        public string PrayerPointsString
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(PrayerPoints);
            }
            set
            {
                PrayerPoints = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PrayerPoint>>(value);
            }
        }

        /// <summary>
        /// Backs Media as JSON text, with each item's conversions nested inside its own entry in
        /// the same text.
        /// </summary>
        public string MediaBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(Media);
            }
            set
            {
                Media = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MediaItem>>(value);
            }
        }

        public int ParentId { get; set; }

        /// <summary>
        /// True only for midnight on 1 January 3000 or for DateTime.MinValue; any other time, even
        /// later on one of those days, gives false.
        /// </summary>
        public bool IsDraftDate()
        {
            return CreatedAt == new DateTime(3000, 1, 1) || CreatedAt == DateTime.MinValue;
        }

        /// <summary>
        /// The comparison with goals is exact and case-sensitive, so a Category of Goals or any
        /// other value uses the weekday table below.
        /// </summary>
        public string GetRemindEvery()
        {
            if(this.Category == "goals")
            {
                var goalsRemindEveryDictionary = new Dictionary<int, string>
            {
                { -1, "Every week" },
                { 0, "Every two weeks" },
                { 1, "Every month" },
                { 2, "Every year" },
            };
                // For goals, -2 gives null and -1 to 2 map to week, two weeks, month and year; any
                // other value makes the indexer throw KeyNotFoundException.
                if (RemindEvery == -2) return null;
                return goalsRemindEveryDictionary[RemindEvery];
            }

            // Codes 0 to 6 run Sunday to Saturday, the same order as DayOfWeek, and -1 means
            // daily.
            var remindEveryDictionary = new Dictionary<int, string>
            {
                { -1, "Every day" },
                { 0, "Every Sunday" },
                { 1, "Every Monday" },
                { 2, "Every Tuesday" },
                { 3, "Every Wednesday" },
                { 4, "Every Thursday" },
                { 5, "Every Friday" },
                { 6, "Every Saterday" },
            };
            if (RemindEvery == -2) return null;
            // Example: RemindEvery 3 outside goals gives Every Wednesday, while 7 throws because
            // no key matches.
            return remindEveryDictionary[RemindEvery];
        }
    }

    /// <summary>
    /// Reads and writes dates as day, month, four-digit year and a 24-hour time, unlike the
    /// year-first format of BaseModel.ToJson.
    /// </summary>
    class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter()
        {
            this.DateTimeFormat = "dd-MM-yyyy HH:mm:ss";
        }
    }
}

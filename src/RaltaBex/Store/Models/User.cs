/*
 * A user's profile, tokens, subscription, unread counts and personal texts, read from JSON and
 * kept as a SQLite row. Four nested values, the subscription, books, goals and day reminders, are
 * marked Ignore and each paired with a Blobbed string that serializes it to JSON text, so SQLite
 * stores them in text columns. Loading a row sets those strings, and their setters rebuild the
 * objects from the text.
 */
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;
using System.Collections.Generic;

namespace RaltaBex.Store.Models
{
    public class User : BaseModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("access_token")]
        public string Token { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty("notification_token")]
        public string NotificationsToken { get; set; }
        [JsonProperty("other_text")]
        public string OtherText { get; set; }
        [JsonProperty("baptism_long")]
        public string BaptismLong { get; set; }
        [JsonProperty("avatar_url")]
        public string AvatarURL { get; set; }
        [JsonProperty("name_meaning")]
        public string NameMeaning { get; set; }
        [JsonProperty("posts_count")]
        public int PostCounts { get; set; }
        [JsonProperty("birth_text")]
        public string BirthText { get; set; }
        [JsonProperty("confession_text")]
        public string ConfessionText { get; set; }
        [JsonProperty("wedding_text")]
        public string WeddingText { get; set; }
        [JsonProperty("receipt_data")]
        public string ReceiptData { get; set; }
        /// <summary>
        /// Kept out of the table; SubscriptionBlobbed holds it, writing a null subscription as the
        /// text null and restoring it as null.
        /// </summary>
        [JsonProperty("active_subscription")]
        [Ignore]
        public Subscription Subscription { get; set; }

        public string SubscriptionBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(this.Subscription);
            }
            set
            {
                // Newtonsoft sets properties through their setters, so a product_id key in the
                // text runs ProductId's setter and fills SubscriptionType.
                this.Subscription = Newtonsoft.Json.JsonConvert.DeserializeObject<Subscription>(value);
            }
        }

        /// <summary>
        /// Unread counters for prayers, proclamations and overall, taken as given from JSON;
        /// nothing here keeps UnreadTotal equal to the sum of the other two.
        /// </summary>
        [JsonProperty("unread_prayer")]
        public int UnreadPrayer { get; set; }
        [JsonProperty("unread_proclamation")]
        public int UnreadProclamation { get; set; }
        [JsonProperty("unread_total")]
        public int UnreadTotal { get; set; }
        [JsonProperty("personal")]
        public string Personal { get; set; }
        [JsonProperty("avatar_id")]
        public int AvatarId { get; set; }
        [JsonProperty("marriage")]
        public string Marriage { get; set; }
        [JsonProperty("family")]
        public string Family { get; set; }
        [JsonProperty("church")]
        public string Church { get; set; }
        [JsonProperty("your_city")]
        public string YourCity { get; set; }
        [JsonProperty("your_country")]
        public string YourCountry { get; set; }
        [JsonProperty("israel")]
        public string Israel { get; set; }
        [JsonProperty("world")]
        public string World { get; set; }
        [JsonProperty("books")]
        [Ignore]
        public List<string> Books { get; set; }
        /// <summary>
        /// Books saved as a JSON array of strings, for example ["x","y"]; a null list is stored as
        /// the text null.
        /// </summary>
        public string BooksBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(Books);
            }
            set
            {
                Books = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(value);
            }
        }
        /// <summary>
        /// The goals arrive as a single Post object, not a list of posts.
        /// </summary>
        [JsonProperty("goals")]
        [Ignore]
        public Post Goals { get; set; }
        /// <summary>
        /// Serializes the whole Post, including its own blob strings and nested lists, into one
        /// column.
        /// </summary>
        public string GoalsBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(Goals);
            }
            set
            {
                Goals = Newtonsoft.Json.JsonConvert.DeserializeObject<Post>(value);
            }
        }
        [JsonProperty("app_usage")]
        public AppUsage AppUsage { get; set; }
        [JsonProperty("day_reminders")]
        [Ignore]
        public List<DayReminder> DayReminders { get; set; }
        /// <summary>
        /// Stores the reminders as a JSON array; each ReminderAt is written in Newtonsoft's default
        /// ISO date format, since no format is set here.
        /// </summary>
        public string DayRemindersBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(DayReminders);
            }
            set
            {
                DayReminders = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DayReminder>>(value);
            }
        }
    }
}

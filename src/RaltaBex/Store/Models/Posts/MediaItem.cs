/*
 * Describes a media file with its type, MIME type, URL and the URLs of its thumb, standard and
 * full conversions, which SQLite keeps as one JSON text column.
 */
using RaltaBex.Store.Enums;
using Newtonsoft.Json;
using SQLite;
using System;

namespace RaltaBex.Store.Models.Posts
{
    public class MediaItem : BaseModel
    {
        /// <summary>
        /// A public field, not a property; Newtonsoft still serializes it, under the name Type.
        /// </summary>
        public MediaType Type;

        [JsonProperty("mimetype")]
        public string MimeType { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("conversions")]
        [Ignore]
        public MediaConversions Conversions { get; set; }

        /// <summary>
        /// Stores Conversions as JSON text; a null Conversions is written as the text null and read
        /// back as null.
        /// </summary>
        public string ConversionsBlobbed
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(Conversions);
            }
            set
            {
                Conversions =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<MediaConversions>(value);
            }
        }

        public class MediaConversions
        {
            [JsonProperty("thumb")]
            public string Thumb { get; set; }
            [JsonProperty("standard")]
            public string Standard { get; set; }
            [JsonProperty("full")]
            public string Full { get; set; }
        }
    }
}

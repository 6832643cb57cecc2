/*
 * A count of posts between a From and a To date, as received in JSON.
 */
using Newtonsoft.Json;
using System;

namespace RaltaBex.Store.Models.Posts
{
	public class PostSummary: BaseModel
	{
        [JsonProperty("from")]
        public DateTime From { get; set; }
        [JsonProperty("to")]
        public DateTime To { get; set; }
        [JsonProperty("count")]
        public int Count { get; set; }
	}
}

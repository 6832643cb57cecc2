/*
 * One prayer point's text and whether it is done; Post stores a list of them as JSON.
 */
using Newtonsoft.Json;

namespace RaltaBex.Store.Models.Posts
{
    public class PrayerPoint
    {
        [JsonProperty("done")]
        public bool Done { get; set; }
        [JsonProperty("point")]
        public string Point { get; set; }
    }
}

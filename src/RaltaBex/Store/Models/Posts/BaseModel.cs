/*
 * Base for stored and JSON-mapped models: an auto-incremented SQLite key, plus conversion from a
 * JSON token and to compact JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace RaltaBex.Store.Models.Posts
{
    public class BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        [JsonProperty("id")]
        public int? Id { get; set; }

        public static T FromJson<T>(JToken jsonObject) where T : BaseModel
        {
            // Uses the serializer's default settings, so it does not apply the year-first date
            // format that ToJson writes.
            return jsonObject.ToObject<T>();
        }

        public string ToJson()
        {
	        var settings = new JsonSerializerSettings
	        {
		        DateFormatString = "yyyy-MM-dd HH:mm:ss"
	        };
	        return JsonConvert.SerializeObject(this, Formatting.None, settings);
        }
    }
}

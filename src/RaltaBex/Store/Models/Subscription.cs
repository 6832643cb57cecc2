/*
 * Records a purchase's dates and trial flag, with SubscriptionType as the plan value and ProductId
 * translating it to and from store product identifiers.
 */
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models.Posts;
using Newtonsoft.Json;
using System;

namespace RaltaBex.Store.Models
{
    public class Subscription: BaseModel
    {
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        [JsonProperty("valid_until")]
        public DateTime ValidUntil { get; set; }
        [JsonProperty("purchase_date")]
        public DateTime PurchaseDate { get; set; }
        [JsonProperty("is_trail")]
        public bool IsTrail { get; set; }
        [JsonProperty("product_id")]
        public string ProductId
        {
            get
            {
                // Any type without an identifier here, such as Free, gives null.
                return SubscriptionType switch
                {
                    SubscriptionType.EveryThreeMonths => "nl.lorsaro.devoted.threemonthsubscription",
                    SubscriptionType.Monthly => "nl.lorsaro.devoted.onemonth",
                    SubscriptionType.Yearly => "nl.lorsaro.devoted",
                    _ => null,
                };
            }
            set
            {
                // Lowercased first, so an identifier arriving in upper or mixed case still matches
                // its lowercase case label.
                var id = value.ToLower();
                // An identifier not listed leaves SubscriptionType as it was; only the literal
                // text null selects Free.
                switch (id)
                {
                    case "nl.lorsaro.devoted.threemonthsubscription":
                        SubscriptionType = SubscriptionType.EveryThreeMonths;
                        break;
                    case "nl.lorsaro.devoted.onemonth":
                        SubscriptionType = SubscriptionType.Monthly;
                        break;
                    case "nl.lorsaro.devoted":
                        SubscriptionType = SubscriptionType.Yearly;
                        break;
                    case "null":
                        SubscriptionType = SubscriptionType.Free;
                        break;
                }
            }
        }
        /// <summary>
        /// Holds the plan itself; ProductId has no storage of its own and reads and writes this
        /// value.
        /// </summary>
        public SubscriptionType SubscriptionType { get; set; }
    }
}

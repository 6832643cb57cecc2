/*
 * Holds one reminder entry read from JSON: an id, a day number and the time it fires.
 */
using Newtonsoft.Json;
using System;

namespace RaltaBex.Store.Models
{
    public class DayReminder
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("day")]
        public int Day { get; set; }
        [JsonProperty("reminder_at")]
        public DateTime ReminderAt { get; set; }
    }
}

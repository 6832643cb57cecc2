/*
 * Links a prayer id to the date and time a local notification should fire.
 */
using RaltaBex.Store.Models.Posts;
using System;

namespace RaltaBex.Store.Models
{
    public class LocalNotification : BaseModel
    {
        public int PrayerId { get; set; }
        public DateTime FireDateTime { get; set; }
    }
}

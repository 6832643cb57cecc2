namespace RaltaBex.Store.Models
{
    // Where the user's items are kept; the names are sent to the API as "app_usage".
    public enum AppUsage
    {
        /// <summary>
        /// Values start at 1, so a default of 0 matches neither name.
        /// </summary>
        Backend = 1,
        Local = 2,
    }
}

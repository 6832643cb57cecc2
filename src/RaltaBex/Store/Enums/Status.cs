namespace RaltaBex.Store.Enums
{
    // State of the audio recorder and player.
    public enum Status
    {
        /// <summary>
        /// Unknown is 0, so a default Status reads as Unknown.
        /// </summary>
        Unknown,
        Recording,
        Recorded,
        Playing,
    }
}

namespace RaltaBex.Store.Enums
{
    // Sent to the API in lower case: "image", "audio".
    public enum MediaType
    {
        /// <summary>
        /// Image is 0 and Audio 1; reordering changes these values.
        /// </summary>
        Image,
        Audio,
    }
}

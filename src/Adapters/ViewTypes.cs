namespace RaltaBex.Droid.Adapters
{
    // RecyclerView item view types.
    public enum ViewTypes
    {
        /// <summary>
        /// NoResults is 0. Adapters also inflate the no-items cell for unknown ids.
        /// </summary>
        NoResults,
        SectionHeader,
        PostBlock,
        SimplePostBlock,
    }
}

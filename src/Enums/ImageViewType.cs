namespace RaltaBex.Droid.Enums
{
    // Passed to DeletableImageView.SetView as the delete icon; 0 shows none.
    public enum ImageViewType
    {
        /// <summary>
        /// Timeline therefore shows no delete icon.
        /// </summary>
        Timeline = 0,
    }
}

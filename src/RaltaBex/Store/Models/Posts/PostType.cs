namespace RaltaBex.Store.Models.Posts
{
    // Kind of row a Post stands for in the lists: a real post, or a header, archive or add row.
    public enum PostType
    {
        /// <summary>
        /// Post is 0, so a default PostType marks a real post.
        /// </summary>
        Post,
        Header,
        Add,
        Archive,
    }
}

/*
 * A SQLite row of label, category and value text, with indexes on label and category for lookups.
 */
using SQLite;

namespace RaltaBex.Store.Models.Posts
{
    public class HistoryLabel
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }
        [Indexed]
        public string Label { get; set; }
        [Indexed]
        public string Category { get; set; }
        public string Value { get; set; }
    }
}

/*
 * Holds the static settings and lookup tables used across the app: the API base address, the login
 * flag, the menu and settings entries, weekday names, default categories, fixed texts, and Bible
 * book lists with chapter counts. Every field is public static and is built once when the type
 * initializes; apart from UserLoggedIn, any code can reassign or mutate them.
 */
using System.Collections.Generic;

namespace RaltaBex
{
    public static class ConfigSettings
    {
        // Base address of the REST backend; the Device's --api and the tests change it.
        public static string ApiUrl = "http://localhost:5080/api/";

        /// <summary>
        /// Starts false and changes only through SetUserLoggedIn.
        /// </summary>
        public static bool UserLoggedIn { get; private set; }

        public static void SetUserLoggedIn(bool loggedIn)
        {
            UserLoggedIn = loggedIn;
        }

        /// <summary>
        /// Fourteen entries, each with a Tag equal to its position in the list, from 0 for Timeline
        /// to 13 for Goals.
        /// </summary>
        public static List<MenuItemObject> MenuItems = new List<MenuItemObject>
        {
            new MenuItemObject { Name = "Timeline", ItemType = MenuItemType.Timeline, Tag = 0 },
            new MenuItemObject { Name = "Prayer", ItemType = MenuItemType.Prayer, Tag = 1 },
            new MenuItemObject { Name = "DayPrayer", ItemType = MenuItemType.DayPrayer, Tag = 2 },
            new MenuItemObject { Name = "Proclamation", ItemType = MenuItemType.Proclamation, Tag = 3 },
            new MenuItemObject { Name = "Blessing", ItemType = MenuItemType.Blessing, Tag = 4 },
            new MenuItemObject { Name = "Sermons", ItemType = MenuItemType.Sermons, Tag = 5 },
            new MenuItemObject { Name = "Books", ItemType = MenuItemType.Books, Tag = 6 },
            new MenuItemObject { Name = "Dreams", ItemType = MenuItemType.Dreams, Tag = 7 },
            new MenuItemObject { Name = "Prophecy", ItemType = MenuItemType.Prophecy, Tag = 8 },
            new MenuItemObject { Name = "Meditation", ItemType = MenuItemType.Meditation, Tag = 9 },
            new MenuItemObject { Name = "Diary", ItemType = MenuItemType.Diary, Tag = 10 },
            new MenuItemObject { Name = "Memorize", ItemType = MenuItemType.Memorize, Tag = 11 },
            new MenuItemObject { Name = "Voice recordings", ItemType = MenuItemType.Voice, Tag = 12 },
            new MenuItemObject { Name = "Goals", ItemType = MenuItemType.Goals, Tag = 13 },
        };

        /// <summary>
        /// Built once from MenuItems at type initialization: Timeline and Voice are dropped,
        /// leaving 12 entries. Static initializers run in text order, so MenuItems must stay
        /// declared above this field, or it would still be null here and FindAll would throw. Later
        /// changes to MenuItems do not reach this copy.
        /// </summary>
        public static List<MenuItemObject> Categories = MenuItems.FindAll(m => m.ItemType != MenuItemType.Timeline && m.ItemType != MenuItemType.Voice);

        /// <summary>
        /// The Key values are not consecutive and do not follow list order; for example, the first
        /// entry has Key 2 and "Log out" has Key 8. An entry has to be found by its Key, not by its
        /// index.
        /// </summary>
        public static List<(int Key, string title, string icon)> SettingsItems = new List<(int Key, string title, string icon)>
        {
            (2, "Profile", "profile"),
            (1, "App settings", "settings"),
            (4, "Account", "subscription"),
            (3, "Feedback", "feedback"),
            (6, "Help", "home"),
            (11, "Privacy policy", "privacy"),
            (12, "Terms & Conditions", "terms"),
            (10, "Storage", "storage"),
            (8, "Log out", "logout"),
        };

        // Keys follow Post.RemindEvery: 0 = Sunday .. 6 = Saturday, 7 = every day, -1 = any day.
        public static Dictionary<int, string> Days = new Dictionary<int, string>
        {
            { 0, "Sunday" },
            { 1, "Monday" },
            { 2, "Tuesday" },
            { 3, "Wednesday" },
            { 4, "Thursday" },
            { 5, "Friday" },
            { 6, "Saturday" },
            { 7, "Every day" },
            { -1, "Others" },
        };

        /// <summary>
        /// Eight category names in a fixed order.
        /// </summary>
        public static List<string> DefaultDayCategories = new List<string> { "Personal", "Family", "Marriage", "Church", "City", "Country", "Israel", "World" };

        /// <summary>
        /// Fixed display texts; the free item count in Welcome is only text and is not checked
        /// anywhere in these settings.
        /// </summary>
        public static string Welcome = "Welcome to Devoted! Keep track of your prayers, devotionals and blessings. Your first 31 items are free.";
        public static string PrayerEndText = "Pray without ceasing. 1 Thessalonians 5:17";
        public static string StorageTitle = "Where do you want to keep your items?";
        public static string StorageText = "Remote keeps your items on the Devoted server, so they are safe and on every device you log in on. Local keeps them only on this phone: your items are downloaded and removed from the server.";

        /// <summary>
        /// The 39 Old Testament books in order; each book's chapters run from 1 up to its count,
        /// for example 1 to 150 for Psalms.
        /// </summary>
        public static List<(string name, int chapters)> OldTestament = new List<(string name, int chapters)>
        {
            ("Genesis", 50), ("Exodus", 40), ("Leviticus", 27), ("Numbers", 36), ("Deuteronomy", 34), ("Joshua", 24),
            ("Judges", 21), ("Ruth", 4), ("1 Samuel", 31), ("2 Samuel", 24), ("1 Kings", 22), ("2 Kings", 25),
            ("1 Chronicles", 29), ("2 Chronicles", 36), ("Ezra", 10), ("Nehemiah", 13), ("Esther", 10), ("Job", 42),
            ("Psalms", 150), ("Proverbs", 31), ("Ecclesiastes", 12), ("Song of Songs", 8), ("Isaiah", 66), ("Jeremiah", 52),
            ("Lamentations", 5), ("Ezekiel", 48), ("Daniel", 12), ("Hosea", 14), ("Joel", 3), ("Amos", 9), ("Obadiah", 1),
            ("Jonah", 4), ("Micah", 7), ("Nahum", 3), ("Habakkuk", 3), ("Zephaniah", 3), ("Haggai", 2), ("Zechariah", 14),
            ("Malachi", 4),
        };

        /// <summary>
        /// Fourteen further books with their chapter counts, listed apart from the two testaments.
        /// </summary>
        public static List<(string name, int chapters)> DC = new List<(string name, int chapters)>
        {
            ("Tobit", 14), ("Judith", 16), ("Additions to Esther", 6), ("Wisdom", 19), ("Sirach", 51), ("Baruch", 6),
            ("1 Maccabees", 16), ("2 Maccabees", 15), ("1 Esdras", 9), ("Prayer of Manasseh", 1), ("Psalm 151", 1),
            ("3 Maccabees", 7), ("2 Esdras", 16), ("4 Maccabees", 18),
        };

        /// <summary>
        /// The 27 New Testament books in order; several, such as Philemon, Jude, 2 John and 3 John,
        /// have a single chapter.
        /// </summary>
        public static List<(string name, int chapters)> NewTestament = new List<(string name, int chapters)>
        {
            ("Matthew", 28), ("Mark", 16), ("Luke", 24), ("John", 21), ("Acts", 28), ("Romans", 16), ("1 Corinthians", 16),
            ("2 Corinthians", 13), ("Galatians", 6), ("Ephesians", 6), ("Philippians", 4), ("Colossians", 4),
            ("1 Thessalonians", 5), ("2 Thessalonians", 3), ("1 Timothy", 6), ("2 Timothy", 4), ("Titus", 3), ("Philemon", 1),
            ("Hebrews", 13), ("James", 5), ("1 Peter", 5), ("2 Peter", 3), ("1 John", 5), ("2 John", 1), ("3 John", 1),
            ("Jude", 1), ("Revelation", 22),
        };
    }
}

/*
 * Lists menu sections; None is 0, the default value, and the others count up from there.
 */
namespace RaltaBex
{
    public enum MenuItemType
    {
        None,
        Timeline,
        Books,
        Prayer,
        Blessing,
        Sermons,
        Dreams,
        Prophecy,
        Meditation,
        Proclamation,
        Diary,
        Voice,
        Memorize,
        Goals,
        DayPrayer,
    }

}

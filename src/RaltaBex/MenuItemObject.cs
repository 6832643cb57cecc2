/*
 * Holds a menu entry's label, its MenuItemType and an integer tag.
 */
using RaltaBex.Helpers;

namespace RaltaBex
{
    public class MenuItemObject
    {
        public string Name { get; set; }
        public MenuItemType ItemType { get; set; }
        public int Tag { get; set; }
		public MenuItemObject()
		{
		}
    }
}

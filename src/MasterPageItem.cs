using System;

namespace CalriNia
{
    /// <summary>
    /// One entry of the menu: its title, icon and the page type it opens.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }
}

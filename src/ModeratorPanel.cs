/*
 * Join row linking a speaker to a panel they moderate, used by the Panel.Moderators relation.
 */
using SQLiteNetExtensions.Attributes;

namespace Zalvitra
{
    public class ModeratorPanel
    {
        [ForeignKey(typeof(Speaker))]
        public int ModeratorId { get; set; }
        [ForeignKey(typeof(Panel))]
        public int PanelId { get; set; }
    }
}

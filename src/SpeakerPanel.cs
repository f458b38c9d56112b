/*
 * Join row linking a speaker to a panel they speak on, used by the Panel.Speakers relation.
 */
using SQLiteNetExtensions.Attributes;

namespace Zalvitra
{
    public class SpeakerPanel
    {
        [ForeignKey(typeof(Speaker))]
        public int SpeakerId { get; set; }
        [ForeignKey(typeof(Panel))]
        public int PanelId { get; set; }
    }
}

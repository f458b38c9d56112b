using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Zalvitra
{
    public class Speaker
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Lastname { get; set; }

        /// <summary>
        /// The speaker's links; each SpeakerSocialMedia row points back through SpeakerId.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SpeakerSocialMedia> SocialMedia { get; set; }
    }
}

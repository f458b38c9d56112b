/*
 * SQLite entity for one panel. It holds schedule times, an order position, language and room, and
 * the id of its block. It also has two speaker lists that SQLite-Net Extensions fills through the
 * ModeratorPanel and SpeakerPanel join rows.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvitra
{
    public class Panel
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Title { get; set; }

        public string ShortDescription { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int Position { get; set; }

        public string Language { get; set; }

        public string Room { get; set; }

        /// <summary>
        /// With the extension library's WithChildren calls, CascadeOperation.All carries reads,
        /// inserts and deletes on to the linked speakers.
        /// </summary>
        [ManyToMany(typeof(ModeratorPanel), CascadeOperations = CascadeOperation.All)]
        public List<Speaker> Moderators { get; set; }

        [ManyToMany(typeof(SpeakerPanel), CascadeOperations = CascadeOperation.All)]
        public List<Speaker> Speakers { get; set; }

        /// <summary>
        /// Holds the id of a Block row, not the block itself.
        /// </summary>
        [ForeignKey(typeof(Block))]
        public int Block { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}

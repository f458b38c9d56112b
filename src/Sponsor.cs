/*
 * Two SQLite entities: a sponsor group and its sponsors. They are linked one-to-many through
 * SponsorGroupId, with cascading reads and writes through the extension library's child
 * operations.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvitra
{
    public class SponsorGroup
    {

        public const int MAIN_SPONSORS = 1;
        public const int SPONSORS = 2;
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Meant to hold MAIN_SPONSORS (1) or SPONSORS (2), but any other int is accepted.
        /// </summary>
        public int Type { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Sponsor> Sponsors { get; set; }


        public string Title { get; set; }
    }

    public class Sponsor
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Title { get; set; }

        public string ImagePath { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Points back to the owning group's Id. The group's OneToMany Sponsors list is filled from
        /// this key.
        /// </summary>
        [ForeignKey(typeof(SponsorGroup))]
        public int SponsorGroupId { get; set; }
    }
}

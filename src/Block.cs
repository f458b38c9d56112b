using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Zalvitra
{
    public class Block
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Blocks are listed in the order of this code.
        /// </summary>
        public string ColorCode { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Panel> Panels { get; set; }
    }
}

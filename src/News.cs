/*
 * A news item's local row, keyed by Id, with its date.
 */
using SQLite.Net.Attributes;
using System;

namespace Zalvitra
{
    public class News
    {
        [PrimaryKey]
        public int Id { get; set; }

        public DateTime Date { get; set; }
    }
}

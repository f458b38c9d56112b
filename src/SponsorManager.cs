namespace Zalvitra
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using SQLiteNetExtensionsAsync.Extensions;

    /// <summary>
    /// Class implementing SponsorManager.
    /// </summary>
    public class SponsorManager : BaseManager
    {
        /// <summary>
        /// This method inserts list of Sponsors to database.
        /// </summary>
        /// <param name="items">List of Sponsors groups.</param>
        /// <returns>True when loadin is successful.</returns>
        public async Task<bool> Insert(List<SponsorGroup> items)
        {
            // Passing true makes the write recursive, so each group's sponsors are stored with it.
            // Rows with an existing key are replaced.
            await db.InsertOrReplaceAllWithChildrenAsync(items, true);
            return true;
        }

        /// <summary>
        /// This method gets list of Sponsors groups from database.
        /// </summary>
        /// <returns>List of Sponsors groups.</returns>
        public async Task<List<SponsorGroup>> GetList()
        {
            // Groups are read together with their sponsors, and null means no filter.
            List<SponsorGroup> groups = await this.db.GetAllWithChildrenAsync<SponsorGroup>(null, true);

            foreach (var group in groups)
            {
                // Each group's sponsors are sorted by Position here. OrderBy is stable, so equal
                // Positions keep the order they were read in.
                group.Sponsors = group.Sponsors.OrderBy(item => item.Position).ToList();
            }

            return groups;
        }
    }
}

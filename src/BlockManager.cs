/*
 * Reads conference blocks and their panels, and replaces the whole block schedule in one call.
 * Insert empties the schedule tables, writes the blocks with all nested children, and then
 * rebuilds the speaker and moderator join rows by hand from each panel's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLiteNetExtensionsAsync.Extensions;

namespace Zalvitra
{
    public class BlockManager:BaseManager
    {
        public BlockManager()
        {
        }

        public async Task<List<Block>> GetList()
        {
            return await db.Table<Block>().OrderBy(item => item.ColorCode).ToListAsync();
        }

        /// <summary>
        /// Ids come out in ColorCode order, and Distinct keeps only the first occurrence of a
        /// repeated id.
        /// </summary>
        public async Task<List<int>> GetBlocksIds()
        {
            var result = await db.Table<Block>().OrderBy(item => item.ColorCode).ToListAsync();
            return result.Select(b => b.Id).Distinct().ToList(); 
        }

        public async Task<Block> GetSingleBlock(int id)
        {
            return await db.GetAsync<Block>(id);
        }

        public async Task<bool> Insert(List<Block> items)
        {
            // Join and child tables are emptied before blocks, so no rows from an earlier schedule
            // survive the replace.
            await db.DeleteAllAsync<SpeakerSocialMedia>();
            await db.DeleteAllAsync<SpeakerPanel>();
            await db.DeleteAllAsync<ModeratorPanel>();
            await db.DeleteAllAsync<Speaker>();
            await db.DeleteAllAsync<Panel>();
            await db.DeleteAllAsync<Block>();

            await db.InsertOrReplaceAllWithChildrenAsync(items,recursive:true);

            // Join rows left by the recursive insert are cleared so that the loop below is their
            // only source. This gives exactly one row per speaker or moderator listed on each
            // panel.
            await db.DeleteAllAsync<SpeakerPanel>();
            await db.DeleteAllAsync<ModeratorPanel>();

            foreach(var b in items)
            {
                foreach(var p in b.Panels)
                {
                    if (p.Speakers.Count > 0)
                    {
                        foreach(var s in p.Speakers)
                        {
                            var join = new SpeakerPanel();
                            join.PanelId = p.Id;
                            join.SpeakerId = s.Id;
                            await db.InsertAsync(join);
                        }
                    }
                    if (p.Moderators.Count > 0)
                    {
                        foreach (var m in p.Moderators)
                        {
                            var join = new ModeratorPanel();
                            join.PanelId = p.Id;
                            join.ModeratorId = m.Id;
                            await db.InsertAsync(join);
                        }
                    }
                }
            }

            // The result is always true, so failures show up only as exceptions.
            return true;

        }
        public async Task<List<Panel>> GetPanels(int blockId)
        {
            var result = await db.GetAllWithChildrenAsync<Panel>(p => p.Block.Equals(blockId),recursive:true);
            // Sorting by StartDate happens in memory, after the panels and their children are
            // loaded.
            return result.OrderBy(p => p.StartDate).ToList();
        }
    }
}

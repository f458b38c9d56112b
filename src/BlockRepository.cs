using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvitra
{
    public class BlockRepository : BaseRepository
    {
        /// <summary>
        /// Downloads the programme (blocks with their panels, speakers and moderators), stores it
        /// in place of the stored one and returns it.
        /// </summary>
        public async Task<List<Block>> LoadBlocks()
        {
            var blocks = await GetFromApi<List<Block>>("api/blocks/" + CheckLanguage());
            await new BlockManager().Insert(blocks);
            return blocks;
        }
    }
}

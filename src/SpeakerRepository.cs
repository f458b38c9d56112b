using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvitra
{
    public class SpeakerRepository : BaseRepository
    {
        /// <summary>
        /// Downloads the speakers with their links and stores them over the stored ones.
        /// </summary>
        public async Task UpdateSpeakers()
        {
            var speakers = await GetFromApi<List<Speaker>>("api/speakers/" + CheckLanguage());
            await new SpeakerManager().UpdateFreeSpeakers(speakers);
        }
    }
}

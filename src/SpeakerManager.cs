/*
 * Reads speakers with their direct relations and writes back a list of speakers, sorting by last
 * name in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLiteNetExtensionsAsync.Extensions;

namespace Zalvitra
{
    public class SpeakerManager:BaseManager
    {
        public SpeakerManager()
        {
        }

        public async Task<Speaker> GetSpeaker(int speakerId)
        {
            // The false argument loads only the speaker's direct relations, not their children.
            return await db.GetWithChildrenAsync<Speaker>(speakerId,false);
        }

        public async Task<List<Speaker>> GetSpeakers()
        {
            var result = await db.GetAllWithChildrenAsync<Speaker>(recursive:false);
            return result.OrderBy(s => s.Lastname).ToList();
        }

        public async Task<bool> UpdateFreeSpeakers(List<Speaker> speakers)
        {
            await db.InsertOrReplaceAllWithChildrenAsync(speakers,recursive:false);
            // The result is always true, so only exceptions report failure.
            return true;
        }

    }
}

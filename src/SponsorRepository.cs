/*
 * Downloads all sponsor groups from the sponsors endpoint, saves them with their sponsors to the
 * local database through SponsorManager, and returns them. PartnerListActivity uses this for both
 * its first load and its refresh. It then reads the saved copy on later starts.
 */
namespace Zalvitra
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using ModernHttpClient;

    using Newtonsoft.Json;

    /// <summary>
    /// Class implementing SponsorRepository.
    /// </summary>
    public class SponsorRepository : BaseRepository
    {
        /// <summary>
        /// This method downloads list of Sponsors.
        /// </summary>
        /// <returns>SponsorsGroup object.</returns>
        public async Task<List<SponsorGroup>> LoadSponsors()
        {
            var cancellation = new CancellationTokenSource();
            cancellation.CancelAfter(CANCEL_AFTER);
            // The language segment is fixed to pl here, while the panel endpoint takes it from
            // CheckLanguage.
            var url = string.Format("https://{0}/api/sponsors/pl", URL);
            string json = null;

            using (var httpClient = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    var response = await httpClient.GetAsync(url, cancellation.Token);
                    json = await response.Content.ReadAsStringAsync();

                    // The deserialized groups are passed straight to the database and to the
                    // caller, with no reordering.
                    List<SponsorGroup> groups = JsonConvert.DeserializeObject<List<SponsorGroup>>(json);

                    var db = new SponsorManager();
                    // The save is recursive, so each group's sponsors are written along with it,
                    // and rows are inserted or replaced.
                    await db.Insert(groups);

                    // The groups are returned only after the save completes. If the save throws,
                    // the caller gets that exception and no list.
                    return groups;
                }
                catch (OperationCanceledException e)
                {
                    // All exception types reach the caller, where PartnerListActivity handles a
                    // timeout, a WebException and any other failure in separate ways.
                    throw e;
                }
                catch (System.Net.WebException e)
                {
                    throw e;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
    }
}

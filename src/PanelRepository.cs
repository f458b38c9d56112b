/*
 * Talks to the sessions API for the question screen: one call fetches the panels a question can be
 * sent to, the other posts a question to one session. Each call builds its own HttpClient on a
 * NativeMessageHandler, with a token that cancels after CANCEL_AFTER, and lets any failure reach
 * the caller, where AskQuestionActivity turns it into a connection alert.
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
    /// Class implementing PanelRepository.
    /// </summary>
    public class PanelRepository : BaseRepository
    {
        /// <summary>
        /// This method gets the available Panels from API.
        /// </summary>
        /// <returns>List of available Panels.</returns>
        public async Task<List<Panel>> GetPanelSelect()
        {
            var cancellation = new CancellationTokenSource();
            // When the CANCEL_AFTER delay passes, the pending request is cancelled and surfaces as
            // an OperationCanceledException.
            cancellation.CancelAfter(CANCEL_AFTER);
            // The second path segment is the value CheckLanguage returns.
            var url = string.Format("https://{0}/api/sessions/{1}/select", URL, this.CheckLanguage());

            // Disposing the client at the end of the block also releases the handler passed to it.
            using (var httpClient = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    var response = await httpClient.GetAsync(url, cancellation.Token);
                    var json = await response.Content.ReadAsStringAsync();

                    // The spinner shows the titles from this list and maps the chosen title back
                    // to its panel id.
                    return JsonConvert.DeserializeObject<List<Panel>>(json);
                }
                catch (OperationCanceledException e)
                {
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

        /// <summary>
        /// This method send a question to API.
        /// </summary>
        /// <param name="question">Q.&amp;A question.</param>
        /// <param name="id">The id of chosen session.</param>
        /// <returns>API's response.</returns>
        public async Task<string> PostPanelQuestion(string question, int id)
        {
            var cancellation = new CancellationTokenSource();
            cancellation.CancelAfter(CANCEL_AFTER);
            // The id is the panel id picked in the spinner, and it goes in the path, not the body.
            var url = string.Format("https://{0}/api/sessions/{1}/question", URL, id);

            using (var httpClient = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    // The question is sent as one form-encoded field named question.
                    var changeRequest = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("question", question)
                    });

                    var response = await httpClient.PostAsync(url, changeRequest, cancellation.Token);

                    // The response text is returned as read. The question screen awaits it only to
                    // learn that the post finished.
                    return await response.Content.ReadAsStringAsync();
                }
                catch (OperationCanceledException e)
                {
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

/*
 * Holds settings and a JSON GET helper for repositories to share: error keys, the host name, a
 * request time limit and a fixed language code. GetFromApi builds the address from the host and a
 * path, fetches it with a new client and turns the body into the caller's type.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Zalvitra.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Zalvitra.Helper.ExtensionMethods;

namespace Zalvitra
{
    public class BaseRepository
    {
        public const string POOR_CONNECTION_ERROR = "poor_connection";
        public const string SERVER_CONNECTION_ERROR = "serwer_error";
        public const string NO_CONNECTION_ERROR = "internet_connectio";
        public const string URL = "zalvitra.example";
        public const int CANCEL_AFTER = 16000; //16s


        /// <summary>
        /// Takes no input and always returns the fixed code pl.
        /// </summary>
        protected string CheckLanguage()
        {
            return "pl";
        }

        /// <summary>
        /// GETs https://{URL}/{path} and reads the body as JSON, whatever the status code; the
        /// request is cancelled after CANCEL_AFTER.
        /// </summary>
        protected async Task<T> GetFromApi<T>(string path)
        {
            var cancellation = new CancellationTokenSource();
            // CancelAfter reads the int as milliseconds. When the limit passes, GetAsync throws an
            // OperationCanceledException to the caller.
            cancellation.CancelAfter(CANCEL_AFTER);

            // A new client and native handler are made for each call and disposed when the using
            // block ends.
            using (var httpClient = new HttpClient(new NativeMessageHandler()))
            {
                var response = await httpClient.GetAsync("https://" + URL + "/" + path, cancellation.Token);
                var json = await response.Content.ReadAsStringAsync();
                // Error pages are parsed the same way, so a body that is not JSON makes
                // DeserializeObject throw.
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        public string GetJoinCongressUrl()
        {
            return "https://" + URL + "/rejestracja" + "#step-1";
        }
    }
}

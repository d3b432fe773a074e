/*
 * Fetches a JSON document over HTTP and deserializes its data object into T. It returns null for a
 * non-success status, a missing data key or a data value that is not an object. GameUpdateHelper
 * uses it for game update info.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace xrLauncher.Infrastructure
{
    public static class UpdateHelper
    {
        public static async Task<T> CheckUpdates<T>(System.Uri uri) where T : class
        {
            using HttpClient client = new HttpClient();
            using HttpResponseMessage response = await client.GetAsync(uri);

            return !response.IsSuccessStatusCode ? null : Parse<T>(await response.Content.ReadAsStringAsync());
        }

        private static T Parse<T>(string content) where T : class
        {
            // Malformed JSON throws here instead of returning null.
            JObject obj = JObject.Parse(content);

            if (obj.ContainsKey(Constants.FileManagerConstants.DataKey))
            {
                if (obj[Constants.FileManagerConstants.DataKey] is JObject data)
                {
                    return data.ToObject<T>();
                }
            }

            return null;
        }
    }
}

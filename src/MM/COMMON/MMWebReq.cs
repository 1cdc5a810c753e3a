using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace MM.COMMON
{
    public static class MMWebReq
    {
        /// <summary>
        /// Posts data (none when null) to url and returns the body of a successful reply, or null
        /// when the post fails.
        /// </summary>
        public static string Post(string data, string contentType, string url)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(data ?? "", Encoding.UTF8))
                {
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    HttpResponseMessage response = client.PostAsync(url, content).Result;
                    if (!response.IsSuccessStatusCode) return null;
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}

// Stand-in for the unirest-net library: only the members that the bot calls, sending the POST
// through HttpClient and handing back the answer's body.
using System.Net.Http;

namespace unirest_net.http
{
    public static class Unirest
    {
        static readonly HttpClient http = new HttpClient();

        public static HttpRequest post(string url) => new HttpRequest(http, url);
    }

    public class HttpRequest
    {
        readonly HttpClient http;
        readonly string url;

        public HttpRequest(HttpClient http, string url) { this.http = http; this.url = url; }

        public HttpResponse<string> asString()
        {
            using HttpResponseMessage answer = http.PostAsync(url, null).Result;
            return new HttpResponse<string>(answer.Content.ReadAsStringAsync().Result);
        }
    }

    public class HttpResponse<T>
    {
        public HttpResponse(T body) { Body = body; }

        public T Body { get; }
    }
}

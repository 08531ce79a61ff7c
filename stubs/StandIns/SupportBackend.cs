// Stand-in for the support backend: keeps each POST /support/telegram in order, prints it and
// answers with its number and e-mail.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Web;

namespace StandIns
{
    public class SupportBackend : StandIn
    {
        readonly BlockingCollection<NameValueCollection> requests = new BlockingCollection<NameValueCollection>();
        int count;

        public SupportBackend(int port) : base(port) { }

        // The next request received, or null when none comes within the time.
        public NameValueCollection Take(int milliseconds = 5000) =>
            requests.TryTake(out NameValueCollection query, milliseconds) ? query : null;

        protected override string Answer(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/support/telegram")
                throw new ArgumentException("no such route: " + request.HttpMethod + " " + request.Url.AbsolutePath);
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
            count++;
            Console.WriteLine("support request " + count + ": username=" + query["username"] + " message=" + query["message"]
                + " id_query=" + query["id_query"] + " email=" + query["email"]);
            requests.Add(query);
            return "support request " + count + " from " + query["email"] + " received";
        }
    }
}

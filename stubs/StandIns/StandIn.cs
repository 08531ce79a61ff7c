// Stand-ins for the two servers that the bot talks to and that can't be reached here: a small
// HTTP server on localhost that answers each request from what it was sent.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StandIns
{
    public abstract class StandIn
    {
        readonly HttpListener listener = new HttpListener();

        protected StandIn(int port)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string answer;
                try
                {
                    answer = Answer(context.Request);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 400;
                    answer = e.Message;
                }
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.Close(Encoding.UTF8.GetBytes(answer), false);
            }
        }

        // The answer's body; a request that it can't take throws, and gets 400.
        protected abstract string Answer(HttpListenerRequest request);
    }
}

// Stand-in for Telegram's Bot API server: getUpdates hands out what users write (to the
// stand-in's standard input, or from a test), sendMessage keeps and prints what the bot sends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace StandIns
{
    public class TelegramApi : StandIn
    {
        readonly List<(long Id, object Update)> updates = new List<(long, object)>();
        readonly ConcurrentDictionary<long, BlockingCollection<string>> sent = new ConcurrentDictionary<long, BlockingCollection<string>>();
        long lastId;

        public TelegramApi(int port) : base(port) { }

        public void Write(long userId, string name, string text)
        {
            lock (updates)
            {
                lastId++;
                updates.Add((lastId, new
                {
                    update_id = lastId,
                    message = new { message_id = lastId, from = new { id = userId, first_name = name, username = name }, chat = new { id = userId }, text }
                }));
            }
        }

        // The next text sent to the chat, or null when none comes within the time.
        public string Take(long chatId, int milliseconds = 5000) =>
            SentTo(chatId).TryTake(out string text, milliseconds) ? text : null;

        BlockingCollection<string> SentTo(long chatId) => sent.GetOrAdd(chatId, _ => new BlockingCollection<string>());

        protected override string Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path.EndsWith("/getUpdates"))
            {
                // Limit and timeout are ignored here, so there is no long polling; Telegram's
                // getUpdates honours both.
                long offset = long.Parse(request.QueryString["offset"] ?? "0");
                lock (updates)
                {
                    updates.RemoveAll(u => u.Id < offset);
                    return JsonSerializer.Serialize(new { ok = true, result = updates.Select(u => u.Update) });
                }
            }
            if (path.EndsWith("/sendMessage"))
            {
                JsonElement message = JsonDocument.Parse(request.InputStream).RootElement;
                long chatId = message.GetProperty("chat_id").GetInt64();
                string text = message.GetProperty("text").GetString();
                Console.WriteLine("to " + chatId + ": " + text);
                SentTo(chatId).Add(text);
                // Only ok comes back, with no result; Telegram's sendMessage answers with the sent
                // Message as its result.
                return "{\"ok\":true}";
            }
            throw new ArgumentException("no such method: " + path);
        }
    }
}

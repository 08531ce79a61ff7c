// Stand-in for the Telegram.Bot library: only the members that the bot calls, talking to the
// Telegram Bot API over HTTP (https://api.telegram.org, or the address in TELEGRAM_API_URL).
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace Telegram.Bot
{
    public class TelegramBotClient
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        readonly HttpClient http = new HttpClient();
        readonly string api;
        CancellationTokenSource receiving;

        public event EventHandler<MessageEventArgs> OnMessage;

        public TelegramBotClient(string token)
        {
            api = (Environment.GetEnvironmentVariable("TELEGRAM_API_URL") ?? "https://api.telegram.org").TrimEnd('/') + "/bot" + token + "/";
        }

        public void StartReceiving()
        {
            receiving = new CancellationTokenSource();
            CancellationToken stop = receiving.Token;
            Task.Run(async () =>
            {
                long offset = 0;
                while (!stop.IsCancellationRequested)
                {
                    int received = 0;
                    try
                    {
                        using JsonDocument answer = JsonDocument.Parse(await http.GetStringAsync(api + "getUpdates?offset=" + offset, stop));
                        foreach (JsonElement update in answer.RootElement.GetProperty("result").EnumerateArray())
                        {
                            received++;
                            offset = update.GetProperty("update_id").GetInt64() + 1;
                            if (update.TryGetProperty("message", out JsonElement message))
                                OnMessage?.Invoke(this, new MessageEventArgs(message.Deserialize<Message>(json)));
                        }
                    }
                    catch (Exception e) when (!stop.IsCancellationRequested)
                    {
                        Console.Error.WriteLine(e.Message);
                    }
                    if (received == 0) await Task.Delay(200);
                }
            });
        }

        public void StopReceiving()
        {
            receiving?.Cancel();
        }

        /// <summary>
        /// This stub returns no Message, while Telegram.Bot's SendTextMessageAsync gives back the
        /// sent Message; a failed status throws HttpRequestException here rather than the library's
        /// ApiRequestException.
        /// </summary>
        public async Task SendTextMessageAsync(long chatId, string text)
        {
            (await http.PostAsJsonAsync(api + "sendMessage", new { chat_id = chatId, text })).EnsureSuccessStatusCode();
        }
    }
}

namespace Telegram.Bot.Args
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message) { Message = message; }

        public Message Message { get; }
    }
}

namespace Telegram.Bot.Types
{
    public class Message
    {
        /// <summary>
        /// Every message without text counts as Unknown here, while Telegram.Bot tells photos,
        /// stickers and other kinds apart.
        /// </summary>
        public MessageType Type => Text != null ? MessageType.Text : MessageType.Unknown;
        public string Text { get; set; }
        public User From { get; set; }
        public Chat Chat { get; set; }
    }

    public class User
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string Username { get; set; }
    }

    public class Chat
    {
        public long Id { get; set; }
    }
}

namespace Telegram.Bot.Types.Enums
{
    public enum MessageType { Unknown, Text }
}

/*
 * Runs a Telegram support bot that takes each user through a short dialogue. /start resets the
 * state and asks for an e-mail, a text with exactly one '@' is stored as that e-mail, and the next
 * text is posted as the message to the support endpoint at SUPPORT_URL, or to a fallback address,
 * with the sender's first name, id and e-mail. Two classes implement the same flow: IxderelBot1
 * keeps its flags and values in fields shared by every chat, while IxderelBot keeps them in a
 * Hashtable keyed by user id plus a field name. Start must be called after construction to attach
 * the handler and begin polling, and the finalizer stops polling.
 */
using System.Collections;
using Telegram.Bot;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using unirest_net.http;

namespace ObneDor
{
    class IxderelBot1
    {
        TelegramBotClient bot;
        /// <summary>
        /// Holds the last support-endpoint response so its body can be printed after the replies
        /// are sent.
        /// </summary>
        HttpResponse<string> response;
        /// <summary>
        /// True while the next text is expected to be an e-mail rather than the message.
        /// </summary>
        bool isEmail = false;
        string email = "";
        string message = "";
        /// <summary>
        /// True from /start until the message is posted, and gates every non-command text.
        /// </summary>
        bool isStart = false;
        /// <summary>
        /// Counts /start commands received and is printed after every text message.
        /// </summary>
        int count = 0;
        public IxderelBot1()
        {
            System.Console.WriteLine("Creating a bot object...");
            this.bot = new TelegramBotClient("YOUR_BOT_TOKEN");
            System.Console.WriteLine("Bot object created");
        }

        public void Start()
        {
            System.Console.WriteLine("Starting bot");
            // Subscribes the handler to incoming messages, then StartReceiving begins polling for
            // updates.
            this.bot.OnMessage += Bot_OnMessage;
            this.bot.StartReceiving();
            System.Console.WriteLine("Bot is active!");
        }

        private void Bot_OnMessage(object sender, MessageEventArgs e)
        {
            System.Console.WriteLine(e.Message.From.Id);
            // Non-text messages only have their sender id logged and leave the dialogue state
            // unchanged.
            if(e.Message.Type == Telegram.Bot.Types.Enums.MessageType.Text)
            {
                System.Console.WriteLine(e.Message.Text);

                // Needs an exact match, so "/start now" counts as ordinary text.
                if (e.Message.Text.CompareTo("/start") == 0)
                {
                    // Wait blocks until the greeting is delivered, so it arrives before the e-mail
                    // prompt.
                    bot.SendTextMessageAsync(e.Message.Chat.Id, "Вас приветствует поддержка ixderel, " +
                        "если у вас возникли какие-то трудности или есть вопросы, оставьте нам сообщение " +
                        "и свой E-mail, и мы обязательно с Вами свяжемся.").Wait();
                    bot.SendTextMessageAsync(e.Message.Chat.Id, "Введите свой E-mail:");
                    isStart = true;
                    isEmail = true;
                    email = "";
                    message = "";
                    count++;

                }
                else
                {
                    if (isStart == true)
                    {
                        if (isEmail == true)
                        {
                            // Splitting on '@' yields two parts only when there is exactly one
                            // '@'. "a@b" gives ["a","b"] and is accepted, "ab" gives one part,
                            // "a@b@c" gives three, and "@" gives ["",""] and is accepted.
                            if (e.Message.Text.Split('@').Length == 2)
                            {
                                email = e.Message.Text;
                                bot.SendTextMessageAsync(e.Message.Chat.Id, "Введите сообщение:");
                                isEmail = false;
                            }
                            else bot.SendTextMessageAsync(e.Message.Chat.Id, "Введите корректный E-mail!");
                        }
                        else
                        {
                            message = e.Message.Text;
                            // Name, message and e-mail are escaped with EscapeDataString, and a
                            // null value becomes an empty string. The numeric id goes in
                            // unescaped. asString blocks until the response arrives.
                            response = Unirest.post((System.Environment.GetEnvironmentVariable("SUPPORT_URL") ?? "http://203.0.113.10:3001") + "/support/telegram?username="
                                +System.Uri.EscapeDataString(e.Message.From.FirstName ?? "")+"&message="+System.Uri.EscapeDataString(message ?? "")+"&id_query="+e.Message.From.Id+"&email="+System.Uri.EscapeDataString(email ?? "")).asString();
                            // Once the message is sent, the flow ends, so later text is ignored
                            // until the next /start.
                            isStart = false;
                            bot.SendTextMessageAsync(e.Message.Chat.Id, "Спасибо, ваше сообщение отправленно!").Wait();
                            bot.SendTextMessageAsync(e.Message.Chat.Id, "Чтобы отправить новый запрос, нажмите /start");
                            System.Console.WriteLine(response.Body.ToString());
                        }
                    } 
                }
                System.Console.WriteLine(e.Message.From.Username);
                System.Console.WriteLine(count);
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object, and stops polling for updates.
        /// </summary>
        ~IxderelBot1()
        {
            System.Console.WriteLine("Deactivating bot...");
            this.bot.StopReceiving();
            System.Console.WriteLine("Bot deactivated");
        }
    }

    class IxderelBot
    {
        TelegramBotClient bot { get; }
        HttpResponse<string> response;
        /// <summary>
        /// Per-user state, keyed by user id plus a suffix. User 42 has "42isStart" and "42isEmail"
        /// holding boxed bools, and "42Email" and "42Message" holding strings.
        /// </summary>
        Hashtable data;
        public IxderelBot()
        {
            System.Console.WriteLine("Creating a bot object...");
            this.bot = new TelegramBotClient("YOUR_BOT_TOKEN");
            System.Console.WriteLine("Bot object created");
            data = new Hashtable();
        }

        public void Start()
        {
            System.Console.WriteLine("Starting bot");
            this.bot.OnMessage += Bot_OnMessage;
            this.bot.StartReceiving();
            System.Console.WriteLine("Bot is active!");
        }

        private void Bot_OnMessage(object sender, MessageEventArgs e)
        {
            // Guarantees the isStart entry exists before it is unboxed below, since a missing key
            // would yield null and the bool cast would throw for a user who never sent /start.
            if (!data.ContainsKey(e.Message.From.Id + "isStart")) data.Add(e.Message.From.Id + "isStart", false);
            System.Console.WriteLine(data[e.Message.From.Id + "name"]);
            System.Console.WriteLine(e.Message.From.Id);
            if (e.Message.Type == Telegram.Bot.Types.Enums.MessageType.Text)
            {
                System.Console.WriteLine(e.Message.Text);

                if (e.Message.Text.CompareTo("/start") == 0)
                {
                    bot.SendTextMessageAsync(e.Message.Chat.Id, "Вас приветствует поддержка ixderel, " +
                        "если у вас возникли какие-то трудности или есть вопросы, оставьте нам сообщение " +
                        "и свой E-mail, и мы обязательно с Вами свяжемся.").Wait();
                    bot.SendTextMessageAsync(e.Message.Chat.Id, "Введите свой E-mail:").Wait();

                    // Each key is either added or overwritten, so a /start sent in the middle of a
                    // dialogue restarts it with an empty e-mail and message.
                    if (!data.ContainsKey(e.Message.From.Id + "isEmail")) data.Add(e.Message.From.Id + "isEmail", true);
                    else data[e.Message.From.Id + "isEmail"] = true;

                    if (!data.ContainsKey(e.Message.From.Id + "Email")) data.Add(e.Message.From.Id + "Email", "");
                    else data[e.Message.From.Id + "Email"] = "";

                    if (!data.ContainsKey(e.Message.From.Id + "Message")) data.Add(e.Message.From.Id + "Message", "");
                    else data[e.Message.From.Id + "Message"] = "";

                    // The guard at the top of the handler has already created this key, so the
                    // else branch is the one that sets it to true.
                    if (!data.ContainsKey(e.Message.From.Id + "isStart")) data.Add(e.Message.From.Id + "isStart", true);
                    else data[e.Message.From.Id + "isStart"] = true;
                }
                else
                {
                    // The cast is valid because the guard ensures the key exists.
                    if ((bool)data[e.Message.From.Id + "isStart"] == true)
                    {
                        // isEmail is present whenever isStart is true, because /start sets both
                        // together.
                        if((bool)data[e.Message.From.Id + "isEmail"] == true)
                        {
                            if (e.Message.Text.Split('@').Length == 2)
                            {
                                // Stores the e-mail first, and flipping isEmail afterwards makes
                                // the next text be treated as the message.
                                data[e.Message.From.Id + "Email"] = e.Message.Text;
                                bot.SendTextMessageAsync(e.Message.Chat.Id, "Введите сообщение:").Wait();
                                data[e.Message.From.Id + "isEmail"] = false;
                            }
                            else bot.SendTextMessageAsync(e.Message.Chat.Id, "Введите корректный E-mail!");
                        } 
                        else
                        {
                            data[e.Message.From.Id + "Message"] = e.Message.Text;
                            response = Unirest.post((System.Environment.GetEnvironmentVariable("SUPPORT_URL") ?? "http://203.0.113.10:3001") + "/support/telegram?username="
                                + System.Uri.EscapeDataString(e.Message.From.FirstName ?? "") + "&message=" + System.Uri.EscapeDataString((string)data[e.Message.From.Id + "Message"] ?? "") + "&id_query=" +
                                e.Message.From.Id + "&email=" + System.Uri.EscapeDataString((string)data[e.Message.From.Id + "Email"] ?? "")).asString();
                            // Removing all four keys ends this user's dialogue. On the next
                            // message the guard re-adds isStart as false, so text is ignored until
                            // /start.
                            data.Remove(e.Message.From.Id + "isEmail");
                            data.Remove(e.Message.From.Id + "Email");
                            data.Remove(e.Message.From.Id + "Message");
                            data.Remove(e.Message.From.Id + "isStart");
                            bot.SendTextMessageAsync(e.Message.Chat.Id, "Спасибо, ваше сообщение отправленно!").Wait();
                            bot.SendTextMessageAsync(e.Message.Chat.Id, "Чтобы отправить новый запрос, нажмите /start").Wait();
                            // Printed after both replies, so the user is told the message was sent
                            // before the endpoint's answer is logged.
                            System.Console.WriteLine(response.Body.ToString());

                        }
                    } 
                }
                System.Console.WriteLine(e.Message.From.Username);
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object, and stops polling for updates.
        /// </summary>
        ~IxderelBot()
        {
            System.Console.WriteLine("Deactivating bot...");
            this.bot.StopReceiving();
            System.Console.WriteLine("Bot deactivated");
        }
    }
}

using System;
using System.Collections.Specialized;
using ObneDor;
using StandIns;
using Xunit;

namespace Tests
{
    // One bot, started as Program.Main starts it, against the stand-ins on localhost; each test
    // has users of its own.
    public class BotTests
    {
        const string Greeting = "Вас приветствует поддержка ixderel";
        static readonly string[] Thanks = { "Спасибо, ваше сообщение отправленно!", "Чтобы отправить новый запрос, нажмите /start" };
        static readonly TelegramApi telegram = new TelegramApi(18081);
        static readonly SupportBackend support = new SupportBackend(13001);
        // Kept, so that its finalizer does not stop receiving.
        static readonly IxderelBot bot;

        static BotTests()
        {
            Environment.SetEnvironmentVariable("TELEGRAM_API_URL", "http://localhost:18081");
            Environment.SetEnvironmentVariable("SUPPORT_URL", "http://localhost:13001");
            bot = new IxderelBot();
            bot.Start();
        }

        /// <summary>
        /// Passing no answers checks nothing at once, but any reply sent anyway stays queued and
        /// fails that user's next Take.
        /// </summary>
        static void Says(long user, string text, params string[] answers)
        {
            telegram.Write(user, "User" + user, text);
            foreach (string answer in answers) Assert.Equal(answer, telegram.Take(user));
        }

        static void Starts(long user)
        {
            telegram.Write(user, "User" + user, "/start");
            Assert.StartsWith(Greeting, telegram.Take(user));
            Assert.Equal("Введите свой E-mail:", telegram.Take(user));
        }

        static void Sent(long user, string email, string message)
        {
            // This takes the next request from any user, so each test must post and check its own
            // requests in the same order.
            NameValueCollection request = support.Take();
            Assert.NotNull(request);
            Assert.Equal(("User" + user, message, user.ToString(), email),
                (request["username"], request["message"], request["id_query"], request["email"]));
        }

        [Fact]
        public void WholeRequestIsPostedAndThanked()
        {
            Starts(1);
            Says(1, "no-address", "Введите корректный E-mail!");
            Says(1, "a@b@c", "Введите корректный E-mail!");
            Says(1, "ann@example.test", "Введите сообщение:");
            // If this reached the backend unencoded, ParseQueryString would split at & and give
            // message "It fails " plus a key a with value b, so Sent would fail.
            Says(1, "It fails & a=b", Thanks[0], Thanks[1]);
            Sent(1, "ann@example.test", "It fails & a=b");
        }

        [Fact]
        public void TextOutsideRequestIsIgnoredAndStartRestarts()
        {
            Says(2, "hello");
            Starts(2);
            Says(2, "old@example.test", "Введите сообщение:");
            Starts(2);
            Says(2, "new@example.test", "Введите сообщение:");
            Says(2, "first", Thanks[0], Thanks[1]);
            Says(2, "after the request");
            Starts(2);
            Says(2, "next@example.test", "Введите сообщение:");
            Says(2, "second", Thanks[0], Thanks[1]);
            Sent(2, "new@example.test", "first");
            Sent(2, "next@example.test", "second");
        }

        [Fact]
        public void TwoUsersKeepTheirOwnSteps()
        {
            Starts(3);
            Starts(4);
            Says(3, "three@example.test", "Введите сообщение:");
            Says(4, "four@example.test", "Введите сообщение:");
            Says(4, "from four", Thanks[0], Thanks[1]);
            Says(3, "from three", Thanks[0], Thanks[1]);
            Sent(4, "four@example.test", "from four");
            Sent(3, "three@example.test", "from three");
        }
    }
}

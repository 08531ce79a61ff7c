// Starts the stand-ins for Telegram's Bot API (port 8081) and the support backend (port 3001);
// each line typed, "<user id> <name> <text>", is a message from that user to the bot.
using System;

namespace StandIns
{
    class Program
    {
        static void Main(string[] args)
        {
            TelegramApi telegram = new TelegramApi(8081);
            new SupportBackend(3001);
            Console.WriteLine("Bot API on http://localhost:8081, support backend on http://localhost:3001");
            Console.WriteLine("Type a line a message: <user id> <name> <text>");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(' ', 3);
                if (parts.Length == 3 && long.TryParse(parts[0], out long userId)) telegram.Write(userId, parts[1], parts[2]);
                else Console.WriteLine("Type: <user id> <name> <text>");
            }
        }
    }
}

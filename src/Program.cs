namespace ObneDor
{
    class Program
    {
        static void Main(string[] args)
        {
            // The per-user IxderelBot is the one run here, not IxderelBot1.
            IxderelBot ixderelBot = new IxderelBot();

            ixderelBot.Start();

            // Keeps the process running while updates arrive in the background; any key press ends
            // it.
            System.Console.ReadKey();
        }
    }
}

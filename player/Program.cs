// The start of the program: `dotnet run --project player [-- --data DIR] [--offline] [--portal DIR] [--webgl] < session.txt`.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFolder = null;
            bool offline = false;
            // Flags are read left to right, and --data and --portal take the next argument as
            // their folder. An unknown flag, or either of those two with nothing after it, prints
            // the usage line and exits with code 2 before Host is started.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataFolder = args[++i];
                else if (args[i] == "--offline") offline = true;
                else if (args[i] == "--portal" && i + 1 < args.Length) Host.PortalFolder = args[++i];
                else if (args[i] == "--webgl") Scenes.WebGL = true;   // the page's part is the session's
                else
                {
                    Console.Error.WriteLine("usage: Player [--data DIR] [--offline] [--portal DIR] [--webgl] < commands");
                    return 2;
                }
            }
            Host.Start(dataFolder, offline);
            string line;
            // Each standard-input line goes to Host.Execute as one command. Reading stops at end
            // of input, once Host.HasQuit is set, or when Execute returns false, and Host.Quit
            // follows in each case.
            while (!Host.HasQuit && (line = Console.In.ReadLine()) != null)
            {
                if (!Host.Execute(line)) break;
            }
            Host.Quit();
            return 0;
        }
    }
}

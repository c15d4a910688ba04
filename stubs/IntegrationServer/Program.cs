// Start of the integration server stand-in (see IntegrationServer.cs):
// IntegrationServer.exe [port] [login] [password]
// then, typed on its console: ORIGINATED <originator> <destination> | ESTABLISHED <originator> <destination> | QUIT
using System;
using System.Threading;

namespace IntegrationServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 12001;
            string login = args.Length > 1 ? args[1] : "OCM";
            string password = args.Length > 2 ? args[2] : "<password>";
            IntegrationServer server = new IntegrationServer(login, password, s => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + s));
            port = server.Start(port);
            Console.WriteLine("Integration server stand-in on 127.0.0.1:" + port + ", user " + login);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string command = words[0].ToUpper();
                if (command == "QUIT")
                    break;
                if (command == "ORIGINATED" && words.Length == 3)
                    server.Originated(words[1], words[2]);
                else if (command == "ESTABLISHED" && words.Length == 3)
                    server.Established(words[1], words[2]);
                else
                    Console.WriteLine("ORIGINATED <originator> <destination> | ESTABLISHED <originator> <destination> | QUIT");
            }
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}

// The phone's stand-in: starts the app and reads commands from standard input (see README).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = PhoneHost.Start();
            System.Threading.Thread.Sleep(200);
            Console.Write(host.Screen());
            string line;
            while (!host.Quitting && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line.Trim());
                Console.Write(host.Run(line));
            }
            return 0;
        }
    }
}

// Stand-in for the Android launcher and the device's screen (no Android runtime here). It starts the
// MainLauncher activity, prints the screen as text and reads one command a line: see Host.Help.
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            Host.ApplySettings(Environment.GetEnvironmentVariable("DALNENIA_API_URL"), Environment.GetEnvironmentVariable("DALNENIA_FILES_URL"));
            Console.WriteLine(Host.Launch());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                Console.WriteLine(Host.Execute(line.Trim()));
            }
        }
    }
}

using System;
using System.IO;

namespace PeldeBex.BigHeads.Example
{
    /// <summary>
    /// The start: loads the plug-in as the game would, then takes one host event a line from
    /// standard input until its end or "quit". Options: --config DIR, --batchmode, --name NAME.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string config = Path.Combine("BepInEx", "config");
            string name = "Viking";
            bool batchMode = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--batchmode") batchMode = true;
                else if (args[i] == "--config" && i + 1 < args.Length) config = args[++i];
                else if (args[i] == "--name" && i + 1 < args.Length) name = args[++i];
                else
                {
                    Console.Error.WriteLine("Usage: [--config DIR] [--batchmode] [--name NAME]");
                    return 2;
                }
            }

            var host = new Host(config, batchMode, name);
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (!host.Run(line)) break;
            }
            host.Stop();
            return 0;
        }
    }
}

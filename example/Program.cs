// The host example's console: `dotnet run --project example [-- --config-dir DIR] [--seed N]`,
// then one command a line on standard input (`help` lists them). Events print as they happen,
// each after the world time in seconds.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PatrickHost
{
    /// <summary>
    /// Reads commands line by line from standard input and dispatches each one to a Host.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed by help and after every caught command error.
        /// </summary>
        private const string Help =
            "commands: content | status | token <TOKEN> | loadout <primary|secondary|utility|special|fruit|skin> <n>\n" +
            "  spawn <body> <x> <y> <z> [elite] [boss] [champion] [ally] [freezeimmune] | projectile <x> <y> <z> [owner]\n" +
            "  aim <x> <y> <z> | move <x> <z> | hold|release|press <primary|secondary|utility|special> | jump\n" +
            "  hurt <amount> | level <n> | kill | display | wait <seconds> | block <x> <y> <z> <sx> <sy> <sz> | teleport <x> <y> <z> | quit";

        public static int Main(string[] args)
        {
            // The default is BepInEx/config under the current directory.
            string configDir = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            int seed = 1;
            // Arguments are read in name-value pairs: a trailing name with no value is ignored,
            // and unknown names are skipped.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--config-dir") configDir = args[i + 1];
                else if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
            }
            // Set before Start, so lines printed during start-up also get the time, right-aligned
            // in seven characters with two decimals, as in "   1.50".
            World.Output = line => Console.WriteLine($"{Time.time,7:0.00}  {line}");
            var host = Host.Start(configDir, seed);

            string input;
            // ReadLine returns null at the end of input, which ends the loop.
            while ((input = Console.ReadLine()) != null)
            {
                var words = input.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with # are skipped without being echoed.
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                Console.WriteLine("> " + input.Trim());
                try
                {
                    // Run returns false only for quit.
                    if (!Run(host, words)) break;
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + e.Message + "\n" + Help);
                }
            }
            return 0;
        }

        private static bool Run(Host host, string[] w)
        {
            // Reads three words from the given index as x, y, z. In "spawn LemurianBody 5 0 3
            // elite", V(2) is (5,0,3), and the flags are the words from index 5 on, here just
            // "elite".
            Vector3 V(int at) => new Vector3(Host.F(w[at]), Host.F(w[at + 1]), Host.F(w[at + 2]));
            switch (w[0])
            {
                case "quit": return false;
                case "help": Console.WriteLine(Help); break;
                case "content": foreach (var line in Host.Content()) Console.WriteLine(line); break;
                case "status": foreach (var line in host.Status()) Console.WriteLine(line); break;
                case "display": host.Display(); break;
                case "token": Console.WriteLine(w[1] + " = " + RoR2.Language.GetString(w[1])); break;
                case "loadout": host.Loadout(w[1], int.Parse(w[2])); break;
                case "spawn": host.Spawn(w[1], V(2), w.Skip(5).ToList()); break;
                // The owner is the optional fifth word.
                case "projectile": host.Projectile(V(1), w.Length > 4 ? w[4] : null); break;
                case "aim": host.Aim(V(1)); break;
                case "move": host.Move(Host.F(w[1]), Host.F(w[2])); break;
                case "hold": host.Hold(w[1]); break;
                case "release": host.Release(w[1]); break;
                case "press": host.Press(w[1]); break;
                case "jump": host.Jump(); break;
                case "hurt": host.Hurt(Host.F(w[1])); break;
                case "level": host.Level(Host.F(w[1])); break;
                case "kill": host.Kill(); break;
                case "wait": host.Wait(Host.F(w[1])); break;
                // Words 1 to 3 give the base centre and words 4 to 6 give the size.
                case "block": host.Block(V(1), V(4)); break;
                case "teleport": host.Teleport(V(1)); break;
                default: throw new ArgumentException("unknown command " + w[0]);
            }
            return true;
        }
    }
}

// Runs the host example as its own process (the plug-in loads once per process, as in the game)
// with typed commands on standard input, and returns what it printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PatrickMod.Tests
{
    public class Play
    {
        public readonly string[] Lines;
        /// <summary>The plug-in's config file as the run left it.</summary>
        public readonly string ConfigText;
        private Play(string[] lines, string configText) { Lines = lines; ConfigText = configText; }

        /// <summary>
        /// The commands, one a line. prepare may change a private copy of the host's folder (its
        /// AssetBundles) and the config folder before the run.
        /// </summary>
        public static Play Run(string commands, Action<string, string> prepare = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "patrick-test-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(dir, "config");
            Directory.CreateDirectory(config);
            string host = AppContext.BaseDirectory;
            if (prepare != null)
            {
                host = Path.Combine(dir, "host");
                Directory.CreateDirectory(host);
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(host, Path.GetRelativePath(AppContext.BaseDirectory, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                prepare(host, config);
            }
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(host, "PatrickHost.dll")}\" --config-dir \"{config}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            try
            {
                using var process = Process.Start(start);
                var stderr = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new Exception("host failed: " + stderr.Result + output);
                return new Play(output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray(), File.ReadAllText(Path.Combine(config, PatrickPlugin.MODUID + ".cfg")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        public bool Has(string text) => Lines.Any(l => l.Contains(text));
        public int Count(string text) => Lines.Count(l => l.Contains(text));
        public IEnumerable<string> With(string text) => Lines.Where(l => l.Contains(text));
        /// <summary>The lines after the echo of the n-th command containing the text.</summary>
        public IEnumerable<string> After(string command, int nth = 1) =>
            Lines.SkipWhile(l => !(l.StartsWith("> " + command) && --nth == 0)).Skip(1).TakeWhile(l => !l.StartsWith("> "));
        public override string ToString() => string.Join("\n", Lines);
    }
}

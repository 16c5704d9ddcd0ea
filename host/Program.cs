// Stands in for Unity's part: the player. It sets the application's identity, loads the scene (built
// in code), runs the frames and delivers the user's input, read as typed commands from a script file
// and then from standard input.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    public static class Program
    {
        const string Usage =
            "usage: dotnet run --project host -- designer [script]\n" +
            "  designer   the clothes designer (002_part)\n" +
            "  script     a file of commands, one a line, read before standard input\n" +
            "commands:\n" + Commands.Help;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2 || args[0] != "designer")
            {
                Console.Error.WriteLine(args.Length > 0 ? "unknown scene '" + args[0] + "'" : "no scene given");
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var script = args.Length == 2 ? args[1] : null;
            if (script != null && !File.Exists(script))
            {
                Console.Error.WriteLine("no script file '" + script + "'");
                return 2;
            }

            DesignerScene.SetIdentity();
            Player.Install();
            DesignerScene.Build();
            Scene.Load();
            // The first frames run the Starts; the session's commands take it from there.
            Player.Frames(3);

            var commands = new Commands(Console.Out);
            Application.quitting += () => commands.Ended = true;
            if (script != null)
            {
                foreach (var line in File.ReadLines(script))
                {
                    commands.Run(line);
                    if (commands.Ended)
                    {
                        return 0;
                    }
                }
            }
            string typed;
            while (!commands.Ended && (typed = Console.In.ReadLine()) != null)
            {
                commands.Run(typed);
            }
            return 0;
        }
    }
}

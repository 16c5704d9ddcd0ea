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
            "       dotnet run --project host -- diy AVATAR.json [script]\n" +
            "       dotnet run --project host -- samples [script]\n" +
            "  designer   the clothes designer (002_part)\n" +
            "  diy        the avatar SDK's example (001_DIYAvatar), building the avatar JSON\n" +
            "  samples    the designer's tools and samples (AssetBundleViewer, AddressablesDemo, ...)\n" +
            "  script     a file of commands, one a line, read before standard input\n" +
            "commands:\n" + Commands.Help + "\ndiy commands:\n" + DiyCommands.Help;

        public static int Main(string[] args)
        {
            bool diy = args.Length > 0 && args[0] == "diy";
            int scene = diy ? 2 : 1;
            var problem = args.Length == 0 ? "no scene given" : !diy && args[0] != "designer" && args[0] != "samples" ? "unknown scene '" + args[0] + "'"
                : args.Length < scene ? "no avatar JSON given" : args.Length > scene + 1 ? "too many arguments" : null;
            if (problem != null)
            {
                Console.Error.WriteLine(problem);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var script = args.Length == scene + 1 ? args[scene] : null;
            foreach (var file in new[] { script, diy ? args[1] : null })
            {
                if (file != null && !File.Exists(file))
                {
                    Console.Error.WriteLine("no file '" + file + "'");
                    return 2;
                }
            }

            Action<string> run;
            Func<bool> ended;
            Player.Install();
            if (diy)
            {
                DiyScene.SetIdentity();
                var source = DiyScene.Build(File.ReadAllText(args[1]));
                Scene.Load();
                Player.Frames(3);
                var commands = new DiyCommands(Console.Out, source);
                Application.quitting += () => commands.Ended = true;
                run = commands.Run;
                ended = () => commands.Ended;
            }
            else
            {
                if (args[0] == "samples")
                {
                    SamplesScene.Build();
                }
                else
                {
                    DesignerScene.Build();
                }
                Scene.Load();
                // The first frames run the Starts; the session's commands take it from there.
                Player.Frames(3);
                var commands = new Commands(Console.Out);
                Application.quitting += () => commands.Ended = true;
                run = commands.Run;
                ended = () => commands.Ended;
            }
            if (script != null)
            {
                foreach (var line in File.ReadLines(script))
                {
                    run(line);
                    if (ended())
                    {
                        return 0;
                    }
                }
            }
            string typed;
            while (!ended() && (typed = Console.In.ReadLine()) != null)
            {
                run(typed);
            }
            return 0;
        }
    }
}

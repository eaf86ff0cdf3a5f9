// The start: reads the options, hands the scene builder to the engine stand-in and runs its frame loop.
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (args[i] == "--data" && value != null)
            {
                string dir = Path.GetFullPath(value);
                Directory.CreateDirectory(dir);
                Application.persistentDataPath = dir;
                i++;
            }
            else if (args[i] == "--project" && value != null && Scene.TryParseProject(value, out Scene.Project))
            {
                i++;
            }
            else
            {
                Console.Error.WriteLine("usage: player [--data DIR] [--project " + string.Join("|", Scene.ProjectNames()) + "]");
                return 2;
            }
        }
        EngineRuntime.BuildScene = Scene.Build;
        EngineRuntime.StartConsoleInput();
        int code = EngineRuntime.Run();
        // Board and timer threads are not background threads: end the process with the loop.
        Environment.Exit(code);
        return code;
    }
}

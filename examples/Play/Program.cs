// The start of Idle Knife on the stand-in engine: sets the data folder, loads the Main view as the scene and
// reads the player's commands, one a line: wait SECONDS, tap X Y, drag X Y, release, click NAME [N], back,
// pause, resume, quit, network on|off, show.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string dataFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IdleKnife");
        var host = new Host(dataFolder, "Main");
        string line;
        while (!host.Finished && (line = Console.ReadLine()) != null)
        {
            Console.Write(host.Execute(line));
        }
    }
}

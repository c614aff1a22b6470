using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the scene, runs the frames until the game quits, takes each typed line as the
/// name of a key pressed, and prints the screen at the end.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // --port N: the host app's port, so that two games can run beside each other
        Scene.Build(args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 5151);
        new Thread(ReadKeys) { IsBackground = true }.Start();
        Player.Run();
        Player.PrintScreen(Console.Out);
    }

    private static void ReadKeys()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Enum.TryParse(line.Trim(), true, out KeyCode key))
                Player.PressKey(key);
            else
                Console.Error.WriteLine("Unknown key: " + line);
        }
    }
}

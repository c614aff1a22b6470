using System;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the scene, runs the frames until the game quits, takes each typed line as the
/// name of a key pressed, a button clicked or the game put into the background, and prints the screen at the end.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // --port N: the host app's port, so that two games can run beside each other
        var scene = Scene.Build(Scene.Option(args, "--port") is string port ? int.Parse(port) : 5151);
        scene.Configure(args);
        new Thread(ReadInput) { IsBackground = true }.Start();
        Scene.Run();
    }

    /// <summary>
    /// A key's name presses it; "click Name" clicks the button of the object of that name; "background" and
    /// "foreground" put the game into the background and bring it back.
    /// </summary>
    private static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.StartsWith("click "))
                Player.Click(line.Substring(6).Trim());
            else if (line == "background" || line == "foreground")
                Player.Pause(line == "background");
            else if (Enum.GetNames(typeof(KeyCode)).Contains(line, StringComparer.OrdinalIgnoreCase))
                Player.PressKey(Enum.Parse<KeyCode>(line, true));
            else
                Console.Error.WriteLine("Unknown input: " + line);
        }
    }
}

/*
 * Builds the scene, then steps the engine at a fixed 60 frames a second while a background thread
 * feeds typed console lines into a queue. Each frame, queued lines go to Handle: key words fill
 * Engine.Keys, accept and deny click the consent buttons if they are shown, show calls
 * Engine.Print, and quit or the end of input quits the engine.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part. Builds the scene, runs 60 frames a second and reads typed
/// lines meanwhile.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scene.Build();
        Console.WriteLine("Type keys to hold until the next line (left, right, jump, g; an empty line lets go),");
        Console.WriteLine("or accept, deny, show or quit.");
        var lines = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
            // The null marks the end of input, so the main loop quits instead of waiting forever.
            lines.Enqueue(null);
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        for (long frame = 1; ; frame++)
        {
            Engine.Step(1 / 60f);
            // A line that holds keys gets at least one frame before the next line lets them go.
            while (lines.TryDequeue(out string line))
            {
                if (line == null || !Handle(line))
                {
                    Engine.Quit();
                    return;
                }
                if (Engine.Keys.Count > 0)
                    break;
            }
            // Each frame has a fixed deadline, so timing drift does not add up: frame 3 is due at
            // 3*1000/60 = 50 ms, and at 42 ms elapsed this sleeps 8 ms. A late frame gives a
            // negative wait and runs at once to catch up.
            long wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
        }
    }

    /// <summary>Returns false on quit.</summary>
    private static bool Handle(string line)
    {
        // Clearing first means any line without key words, such as an empty line or "show", lets
        // go of every held key.
        Engine.Keys.Clear();
        foreach (string word in line.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            switch (word)
            {
                case "left": Engine.Keys.Add(KeyCode.LeftArrow); break;
                case "right": Engine.Keys.Add(KeyCode.RightArrow); break;
                case "jump": Engine.Keys.Add(KeyCode.Space); break;
                case "g": Engine.Keys.Add(KeyCode.G); break;
                case "accept": Click(Scene.Consent.Accept); break;
                case "deny": Click(Scene.Consent.Deny); break;
                case "show": Engine.Print(); break;
                case "quit": return false;
                default: Console.WriteLine("Unknown key or command: " + word); break;
            }
        }
        return true;
    }

    /// <summary>A hidden button takes no clicks.</summary>
    private static void Click(Button button)
    {
        if (button.gameObject.activeInHierarchy)
            button.onClick.Invoke();
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Builds the start's scene afresh and steps it frame by frame, with the log captured.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly StringWriter output = new();
    // Step makes the engine's context this thread's; the thread goes back to the pool without it.
    private readonly SynchronizationContext context = SynchronizationContext.Current;

    protected SceneTest()
    {
        // This test thread and the test host's own hold pool threads; the sockets' callbacks need more.
        ThreadPool.SetMinThreads(8, 8);
        Console.SetOut(output);
        Engine.Reset();
        Multiplayer.clientNames.Clear();
        Scene.Build();
    }

    public virtual void Dispose()
    {
        Engine.Quit();
        SynchronizationContext.SetSynchronizationContext(context);
    }

    /// <summary>Each frame also lets the sockets work for a moment.</summary>
    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Step(1 / 60f);
            Thread.Sleep(1);
        }
    }

    protected static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
            Frames(1);
        }
    }

    protected int Count(string text) => Regex.Matches(output.ToString(), Regex.Escape(text)).Count;

    protected static void Hold(KeyCode key, int frames)
    {
        Engine.Keys.Add(key);
        Frames(frames);
        Engine.Keys.Clear();
    }
}

using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

static class TestFrames
{
    /// <summary>Runs frames until the condition holds, letting real time pass for Task.Delay and file work;
    /// false after the time-out.</summary>
    public static bool Until(Func<bool> done, int ms = 20000)
    {
        var watch = Stopwatch.StartNew();
        // The condition is tested before each frame, so one already true returns without running
        // any frame.
        while (!done()) { if (watch.ElapsedMilliseconds > ms) return false; Engine.Frame(); Thread.Sleep(1); }
        return true;
    }
}

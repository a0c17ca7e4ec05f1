using System.Diagnostics;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class EconomyTmpTests
{
    readonly ITestOutputHelper o; public EconomyTmpTests(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Speed()
    {
        BootScene.Build(); Engine.Frames(100);
        var p = System.Diagnostics.Process.GetCurrentProcess(); var w = new W(); w.Restart(); Engine.Frames(600); o.WriteLine("XX all " + w.ElapsedMilliseconds);
        foreach (var n in new[]{"DebugFPSGraph","DebugFPS","EnemyStats","DebugMenu","Debug","Economy","TimeManager"}) {
        GameObject.Find(n).SetActive(false);
        w.Restart(); Engine.Frames(600); o.WriteLine("XX no" + n + " " + w.ElapsedMilliseconds); }
    }
}
class W { System.TimeSpan t; public void Restart() => t = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime; public long ElapsedMilliseconds => (long)(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - t).TotalMilliseconds; }

// The start: stands in for the Unity player. It builds the boot scene (BootScene.Build), then runs the frame
// loop and reads typed commands on standard input, one a line, in place of mouse and keyboard.
using System;
using UnityEngine;
using UnityEngine.UIElements;

public static class Program
{
    public static int Main()
    {
        Engine.RealTime = true;
        BootScene.Build();
        Engine.Frames(2);
        while (UIStandIn.Find("LoadingScreen") != null) Engine.Frame(); // input is read once the start has loaded
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            string arg = parts.Length > 1 ? parts[1] : "";
            if (parts[0] == "quit") break;
            try { if (!BootScene.Command(parts[0], arg)) Console.WriteLine($"unknown command: {line}"); }
            catch (Exception e) { Console.WriteLine($"{line}: {e.Message}"); }
            Engine.Frame();
        }
        Engine.Frames(10); // the last frames, in which saves still being written finish
        return 0;
    }
}

// Does Unity's part for the game's first scene: builds it (FirstScene) and runs the Unity
// stand-in's frame loop until the frames or seconds asked for have passed or the game quits, then quits.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = "127.0.0.1";
            var port = 5170;
            var keyFile = "gameserver.key";
            var frames = int.MaxValue;
            var seconds = 30.0;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--host": host = value; break;
                    case "--port": port = int.Parse(value); break;
                    case "--key": keyFile = value; break;
                    case "--frames": frames = int.Parse(value); break;
                    case "--seconds": seconds = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                }
            }
            FirstScene.Create(host, port, FirstScene.RootKey(keyFile));
            var watch = Stopwatch.StartNew();
            for (var frame = 0; frame < frames && watch.Elapsed.TotalSeconds < seconds && !Application.quitRequested; ++frame)
            {
                FrameLoop.Step(1f / 30f);
                Thread.Sleep(33);
            }
            FrameLoop.Quit();
        }
    }
}

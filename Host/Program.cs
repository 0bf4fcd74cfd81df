using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Starts the game (scene 0, then scene 1) and reads commands, one a line, from standard input:
    /// wait S, screen, click PATH, slide PATH V, drag PATH DY, type PATH TEXT, touch X Y, press X Y, move X Y,
    /// release, key Escape, quit. The end of the input quits too.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Start();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string error = Run(line.Trim());
                if (error != null) Console.WriteLine("! " + error);
                if (line.Trim() == "quit") break;
            }
            Engine.Quit();
            return 0;
        }

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static string Run(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return null;
            string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (w[0])
                {
                    case "wait": Engine.Run(float.Parse(w[1], inv)); return null;
                    case "screen": Console.Write(HostView.Screen()); return null;
                    case "click": return HostView.Click(line.Substring(6).Trim());
                    case "slide": return HostView.Slide(w[1], float.Parse(w[2], inv));
                    case "drag": return HostView.Drag(w[1], float.Parse(w[2], inv));
                    case "type": return HostView.Type(w[1], w.Length > 2 ? w[2] : "");
                    case "touch": Input.Tap(0, Point(w)); return null;
                    case "press": Input.Press(0, Point(w)); return null;
                    case "move": Input.Move(0, Point(w)); return null;
                    case "release": Input.Release(0); return null;
                    case "key": Input.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), w[1])); return null;
                    case "quit": return null;
                    default: return "unknown command " + w[0];
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return "bad command: " + line;
            }
        }

        static Vector2 Point(string[] w)
        {
            string[] xy = (w[1] + " " + (w.Length > 2 ? w[2] : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return new Vector2(float.Parse(xy[0], inv), float.Parse(xy[1], inv));
        }
    }
}

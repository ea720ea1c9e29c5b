// Stand-in for the Unity player: starts the game as Unity would (every
// [RuntimeInitializeOnLoadMethod], then the frame loop at 1/60 s scaled by Time.timeScale) and
// feeds it input from a script file or standard input, one command a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            var player = new Player(Console.Out);
            player.Boot();
            string line;
            while (!player.Ended && (line = input.ReadLine()) != null) player.Run(line);
            return 0;
        }
    }

    /// <summary>Runs script commands against the game: frames, seconds, key, keydown, keyup,
    /// mouse, click, scroll, tap, touch, type, press TEXT, set FIELD = VALUE, ui, objects, quit.</summary>
    public sealed class Player
    {
        readonly TextWriter output;
        float mouseX = Screen.width / 2f, mouseY = Screen.height / 2f;
        public bool Ended { get; private set; }

        public Player(TextWriter output) { this.output = output; }

        public void Boot() => Engine.Start(typeof(RALMELIO.GameRoot).Assembly);

        public void Frames(int n)
        {
            for (int i = 0; i < n && !Ended; i++) { Engine.Frame(); if (Engine.QuitRequested) Ended = true; }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (cmd)
            {
                case "frames": Frames(int.Parse(a[0])); break;
                case "seconds": Frames(Mathf.RoundToInt(F(a[0]) / Engine.FrameStep)); break;
                case "key": InputFeed.KeyDown(a[0]); Frames(1); InputFeed.KeyUp(a[0]); Frames(1); break;
                case "keydown": InputFeed.KeyDown(a[0]); break;
                case "keyup": InputFeed.KeyUp(a[0]); break;
                case "mouse": Pointer(a[0], a[1]); break;
                case "click": InputFeed.MouseButton(a[0], true); Frames(1); if (a[0] == "left") UIStandIn.PointerPress(new Vector2(mouseX, mouseY)); InputFeed.MouseButton(a[0], false); Frames(1); break;
                case "scroll": InputFeed.Scroll(F(a[0])); Frames(1); break;
                // A button clicks when the finger or mouse button lifts, as in UI Toolkit, so the game sees the press begin over it.
                case "tap": Pointer(a[0], a[1]); InputFeed.TouchDown(0, mouseX, mouseY); Frames(1); UIStandIn.PointerPress(new Vector2(mouseX, mouseY)); InputFeed.TouchUp(0); Frames(1); break;
                case "touch":
                    if (a[0] == "up") { InputFeed.TouchUp(int.Parse(a[1])); break; }
                    Pointer(a[2], a[3]);
                    if (a[0] == "down") InputFeed.TouchDown(int.Parse(a[1]), mouseX, mouseY); else InputFeed.TouchMove(int.Parse(a[1]), mouseX, mouseY);
                    break;
                case "type": InputFeed.Type(rest); Frames(1); break;
                case "press": if (!UIStandIn.Press(rest)) output.WriteLine("press: no visible button " + rest); Frames(1); break;
                case "set":
                    int eq = rest.IndexOf(" = ");
                    if (eq < 0 || !UIStandIn.Set(rest.Substring(0, eq).Trim(), rest.Substring(eq + 3).Trim())) output.WriteLine("set: no control " + rest);
                    Frames(1); break;
                case "ui": output.Write(UIStandIn.Dump()); break;
                case "objects": Objects(rest); break;
                case "quit": Ended = true; break;
                default: output.WriteLine("unknown command: " + cmd); break;
            }
        }

        /// <summary>Moves the mouse pointer; a finger moves it too, as a touch screen moves a PC's cursor.</summary>
        void Pointer(string x, string y) { mouseX = F(x); mouseY = F(y); InputFeed.MouseMove(mouseX, mouseY); }

        void Objects(string filter)
        {
            var cam = Camera.main;
            foreach (var t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (filter.Length == 0 || t.gameObject.name.Contains(filter, StringComparison.OrdinalIgnoreCase))
                {
                    var sp = cam != null ? cam.WorldToScreenPoint(t.position) : Vector3.zero;
                    output.WriteLine(t.gameObject.name + " " + t.position + (sp.z > 0 ? $" screen ({sp.x:0}, {sp.y:0})" : ""));
                }
        }
    }
}

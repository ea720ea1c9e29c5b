// Stand-in for the Unity engine API (Input System): the hook through which the stand-in player feeds
// keys, mouse, wheel, touches and text. Everything fed between frames is seen from the next
// BeginFrame on, as Unity's input update does before Update.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace UnityEngine.InputSystem
{
    public static class InputFeed
    {
        private class TouchRec { public int id; public Finger finger; public Vector2 pos, seen, start; public bool up, reported, endSeen; }

        private static readonly List<TouchRec> recs = new List<TouchRec>();
        private static readonly List<Finger> fingers = new List<Finger>();
        private static readonly Queue<char> text = new Queue<char>();
        internal static Touch[] touches = Array.Empty<Touch>();

        /// <summary>Called by the engine at the start of every frame, before any Update.</summary>
        public static void BeginFrame()
        {
            foreach (var k in Keyboard.current.keys) k.Sample();
            Mouse.current.Sample();

            // A touch shows Began, then Moved/Stationary, then Ended (each for a frame), then is gone.
            recs.RemoveAll(r => r.endSeen);
            var now = new Touch[recs.Count];
            for (int i = 0; i < recs.Count; i++)
            {
                var r = recs[i];
                var d = new Vector2(r.pos.x - r.seen.x, r.pos.y - r.seen.y);
                TouchPhase ph;
                if (!r.reported) { ph = TouchPhase.Began; d = new Vector2(0, 0); r.reported = true; }
                else if (r.up) { ph = TouchPhase.Ended; r.endSeen = true; }
                else ph = d.x != 0 || d.y != 0 ? TouchPhase.Moved : TouchPhase.Stationary;
                r.seen = r.pos;
                now[i] = new Touch(r.finger, r.id, ph, r.pos, d, r.start);
            }
            touches = now;

            while (text.Count > 0) Keyboard.current.SendText(text.Dequeue());
        }

        /// <summary>Fresh devices, no touches and touch support off, as at a program's start.</summary>
        public static void Reset()
        {
            Keyboard.Renew(); Mouse.Renew();
            recs.Clear(); text.Clear(); touches = Array.Empty<Touch>();
            EnhancedTouch.EnhancedTouchSupport.enabled = false;
        }

        /// <summary>Key names are Unity's Key enum names, any case (w, space, escape, leftShift, digit1...).</summary>
        public static void KeyDown(string keyName) => Find(keyName).Set(true);
        public static void KeyUp(string keyName) => Find(keyName).Set(false);
        /// <summary>A full tap: down for the next frame, up the frame after.</summary>
        public static void Key(string keyName) => Find(keyName).Tap();

        public static void MouseMove(float x, float y) => Mouse.current.pos = new Vector2(x, y);

        public static void MouseButton(string button, bool down)
        {
            var m = Mouse.current;
            var b = button?.ToLowerInvariant() switch
            {
                "left" => m.leftButton, "right" => m.rightButton, "middle" => m.middleButton,
                _ => throw new ArgumentException($"unknown mouse button '{button}' (left|right|middle)")
            };
            b.Set(down);
        }

        /// <summary>Wheel in Unity's scroll units, taken as given (d &gt; 0 scrolls up / zooms in).</summary>
        public static void Scroll(float d) => Mouse.current.wheel += d;

        public static void TouchDown(int id, float x, float y)
        {
            var r = Live(id);
            if (r != null) { r.pos = new Vector2(x, y); return; }
            int slot = 0;
            while (recs.Exists(o => o.finger.index == slot)) slot++;
            while (fingers.Count <= slot) fingers.Add(new Finger(fingers.Count));
            var p = new Vector2(x, y);
            recs.Add(new TouchRec { id = id, finger = fingers[slot], pos = p, seen = p, start = p });
        }

        public static void TouchMove(int id, float x, float y) { var r = Live(id); if (r != null) r.pos = new Vector2(x, y); }
        public static void TouchUp(int id) { var r = Live(id); if (r != null) r.up = true; }

        /// <summary>Each character goes to Keyboard.current.onTextInput at the next frame's start.</summary>
        public static void Type(string s) { foreach (var c in s ?? "") text.Enqueue(c); }

        private static TouchRec Live(int id) => recs.Find(r => r.id == id && !r.up);

        private static Controls.ButtonControl Find(string keyName)
        {
            foreach (var k in Enum.GetValues<InputSystem.Key>())
                if (k != InputSystem.Key.None && string.Equals(k.ToString(), keyName, StringComparison.OrdinalIgnoreCase))
                    return Keyboard.current[k];
            throw new ArgumentException($"unknown key '{keyName}' (use Unity Key names: w, space, escape, leftShift, digit1...)");
        }
    }
}

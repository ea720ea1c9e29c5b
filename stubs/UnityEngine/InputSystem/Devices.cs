// Stand-in for the Unity engine API (Input System): Keyboard, Mouse, key and touch enums, button and
// vector controls. Values change only in InputFeed.BeginFrame, so they hold for one whole frame.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End,
        Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public class Keyboard
    {
        /// <summary>
        /// This is never null in this stub, unlike Unity, where Keyboard.current is null when no
        /// keyboard is present.
        /// </summary>
        public static Keyboard current { get; private set; } = new Keyboard();
        internal static void Renew() => current = new Keyboard();

        internal readonly ButtonControl[] keys = new ButtonControl[Enum.GetValues<Key>().Length];
        private Keyboard() { for (int i = 0; i < keys.Length; i++) keys[i] = new ButtonControl(); }

        public event Action<char> onTextInput;
        internal void SendText(char c) => onTextInput?.Invoke(c);

        public ButtonControl this[Key key] => keys[(int)key];
        /// <summary>
        /// Only these keys have named properties here, while Unity's Keyboard has one for every
        /// key, so any other key must be read through the indexer.
        /// </summary>
        public ButtonControl aKey => this[Key.A];
        public ButtonControl bKey => this[Key.B];
        public ButtonControl cKey => this[Key.C];
        public ButtonControl dKey => this[Key.D];
        public ButtonControl eKey => this[Key.E];
        public ButtonControl fKey => this[Key.F];
        public ButtonControl nKey => this[Key.N];
        public ButtonControl qKey => this[Key.Q];
        public ButtonControl sKey => this[Key.S];
        public ButtonControl vKey => this[Key.V];
        public ButtonControl wKey => this[Key.W];
        public ButtonControl xKey => this[Key.X];
        public ButtonControl spaceKey => this[Key.Space];
        public ButtonControl escapeKey => this[Key.Escape];
        public ButtonControl deleteKey => this[Key.Delete];
        public ButtonControl leftShiftKey => this[Key.LeftShift];
        public ButtonControl upArrowKey => this[Key.UpArrow];
        public ButtonControl downArrowKey => this[Key.DownArrow];
        public ButtonControl leftArrowKey => this[Key.LeftArrow];
        public ButtonControl rightArrowKey => this[Key.RightArrow];
        public ButtonControl digit1Key => this[Key.Digit1];
        public ButtonControl digit2Key => this[Key.Digit2];
        public ButtonControl digit3Key => this[Key.Digit3];
        public ButtonControl digit4Key => this[Key.Digit4];
        public ButtonControl digit5Key => this[Key.Digit5];
        public ButtonControl digit6Key => this[Key.Digit6];
        public ButtonControl digit7Key => this[Key.Digit7];
        public ButtonControl digit8Key => this[Key.Digit8];
        public ButtonControl digit9Key => this[Key.Digit9];
        public ButtonControl numpad1Key => this[Key.Numpad1];
        public ButtonControl numpad2Key => this[Key.Numpad2];
        public ButtonControl numpad3Key => this[Key.Numpad3];
        public ButtonControl numpad4Key => this[Key.Numpad4];
        public ButtonControl numpad5Key => this[Key.Numpad5];
        public ButtonControl numpad6Key => this[Key.Numpad6];
        public ButtonControl numpad7Key => this[Key.Numpad7];
        public ButtonControl numpad8Key => this[Key.Numpad8];
        public ButtonControl numpad9Key => this[Key.Numpad9];
    }

    public class Mouse
    {
        /// <summary>
        /// This is never null here, unlike Unity, where Mouse.current is null when no mouse is
        /// present.
        /// </summary>
        public static Mouse current { get; private set; } = new Mouse();
        internal static void Renew() => current = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        /// <summary>Wheel in the units InputFeed.Scroll was given, seen for one frame.</summary>
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();

        // The pointer starts at the screen centre, so nothing edge-pans before the first move.
        internal Vector2 pos, seen;
        internal float wheel;
        private Mouse() { pos = seen = position.value = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f); }

        internal void Sample()
        {
            leftButton.Sample(); rightButton.Sample(); middleButton.Sample();
            position.value = pos;
            delta.value = new Vector2(pos.x - seen.x, pos.y - seen.y);
            seen = pos;
            scroll.value = new Vector2(0, wheel);
            wheel = 0;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private bool down, pressEvt, releaseEvt, tap, releaseNext;

        public bool isPressed { get; private set; }
        /// <summary>Went down since the previous frame (even if it also came up again).</summary>
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(bool d)
        {
            if (d == down) return;
            down = d;
            if (d) pressEvt = true; else releaseEvt = true;
        }

        /// <summary>Down now; let go at the frame after the one that sees it down.</summary>
        internal void Tap() { Set(true); tap = true; }

        internal void Sample()
        {
            if (releaseNext) { releaseNext = false; Set(false); }
            isPressed = down; wasPressedThisFrame = pressEvt; wasReleasedThisFrame = releaseEvt;
            pressEvt = releaseEvt = false;
            if (tap) { tap = false; releaseNext = true; }
        }
    }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

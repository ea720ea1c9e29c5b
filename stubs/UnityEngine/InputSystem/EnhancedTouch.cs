// Stand-in for the Unity engine API (Input System): Enhanced Touch (Touch.activeTouches, Finger,
// EnhancedTouchSupport) and the ReadOnlyArray it hands out. Touches come from InputFeed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; internal set; }
        public static void Enable() => enabled = true;
    }

    public class Finger
    {
        /// <summary>Slot of the finger on the screen: the lowest free one when it touched down.</summary>
        public int index { get; }
        internal Finger(int index) { this.index = index; }
    }

    public readonly struct Touch
    {
        internal Touch(Finger finger, int touchId, TouchPhase phase, Vector2 screenPosition, Vector2 delta, Vector2 startScreenPosition)
        {
            this.finger = finger; this.touchId = touchId; this.phase = phase;
            this.screenPosition = screenPosition; this.delta = delta; this.startScreenPosition = startScreenPosition;
        }

        public Finger finger { get; }
        public int touchId { get; }
        public TouchPhase phase { get; }
        public Vector2 screenPosition { get; }
        public Vector2 delta { get; }
        public Vector2 startScreenPosition { get; }

        /// <summary>This frame's touches; empty until EnhancedTouchSupport.Enable().</summary>
        public static ReadOnlyArray<Touch> activeTouches =>
            new ReadOnlyArray<Touch>(EnhancedTouchSupport.enabled ? InputFeed.touches : Array.Empty<Touch>());
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] items;
        public ReadOnlyArray(TValue[] items) { this.items = items ?? Array.Empty<TValue>(); }
        public int Count => items?.Length ?? 0;
        public TValue this[int index] => items[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(items ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

// Stand-in for the game engine's input (UnityEngine.InputSystem, legacy UnityEngine.Input): devices whose controls code sets, read per frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal static readonly List<InputControl> all = new List<InputControl>();
        static InputControl() { Player.FrameEnded += () => { foreach (var c in all) c.EndFrame(); }; }
        public string name { get; }
        protected InputControl(string name) { this.name = name; lock (all) all.Add(this); }
        internal abstract void EndFrame();
        public override string ToString() => name;
    }

    public class InputDevice { }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Unlike Unity, where Keyboard.current and Mouse.current have private setters and are null
        /// when no such device is connected, both stubs hold a device built at startup, and code
        /// may replace it.
        /// </summary>
        public static Keyboard current { get; set; } = new Keyboard();
        public KeyControl wKey { get; } = new KeyControl("w"); public KeyControl aKey { get; } = new KeyControl("a"); public KeyControl sKey { get; } = new KeyControl("s");
        public KeyControl dKey { get; } = new KeyControl("d"); public KeyControl qKey { get; } = new KeyControl("q"); public KeyControl eKey { get; } = new KeyControl("e");
        public KeyControl cKey { get; } = new KeyControl("c"); public KeyControl nKey { get; } = new KeyControl("n"); public KeyControl oKey { get; } = new KeyControl("o");
        public KeyControl xKey { get; } = new KeyControl("x"); public KeyControl yKey { get; } = new KeyControl("y"); public KeyControl zKey { get; } = new KeyControl("z");
        public KeyControl tabKey { get; } = new KeyControl("tab"); public KeyControl spaceKey { get; } = new KeyControl("space"); public KeyControl escapeKey { get; } = new KeyControl("escape");
        public KeyControl backspaceKey { get; } = new KeyControl("backspace"); public KeyControl equalsKey { get; } = new KeyControl("equals"); public KeyControl minusKey { get; } = new KeyControl("minus");
        public KeyControl pageUpKey { get; } = new KeyControl("pageUp"); public KeyControl pageDownKey { get; } = new KeyControl("pageDown"); public KeyControl upArrowKey { get; } = new KeyControl("upArrow");
        public KeyControl downArrowKey { get; } = new KeyControl("downArrow"); public KeyControl leftArrowKey { get; } = new KeyControl("leftArrow"); public KeyControl rightArrowKey { get; } = new KeyControl("rightArrow");
        public KeyControl f5Key { get; } = new KeyControl("f5"); public KeyControl f12Key { get; } = new KeyControl("f12"); public KeyControl leftShiftKey { get; } = new KeyControl("leftShift");
        public KeyControl rightShiftKey { get; } = new KeyControl("rightShift"); public KeyControl leftAltKey { get; } = new KeyControl("leftAlt"); public KeyControl rightAltKey { get; } = new KeyControl("rightAlt");
        public KeyControl leftCtrlKey { get; } = new KeyControl("leftCtrl"); public KeyControl rightCtrlKey { get; } = new KeyControl("rightCtrl");
        public ButtonControl shiftKey { get; }
        public ButtonControl altKey { get; }
        public ButtonControl ctrlKey { get; }
        public Keyboard()
        {
            shiftKey = new ButtonControl("shift", leftShiftKey, rightShiftKey);
            altKey = new ButtonControl("alt", leftAltKey, rightAltKey);
            ctrlKey = new ButtonControl("ctrl", leftCtrlKey, rightCtrlKey);
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control("position", false);
        public Vector2Control delta { get; } = new Vector2Control("delta", true);
        public Vector2Control scroll { get; } = new Vector2Control("scroll", true);
        public ButtonControl leftButton { get; } = new ButtonControl("leftButton");
        public ButtonControl middleButton { get; } = new ButtonControl("middleButton");
        public ButtonControl rightButton { get; } = new ButtonControl("rightButton");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        readonly ButtonControl[] parts;
        bool pressed, before;
        /// <summary>
        /// Unlike Unity, where isPressed is read-only and fed by input events, this stub lets code
        /// assign it; on a composite such as shiftKey the getter reads only the parts, so a value
        /// written to the composite itself is never seen.
        /// </summary>
        public ButtonControl(string name, params ButtonControl[] parts) : base(name) { this.parts = parts; }
        // set by the player or a test; a composite (shift = either shift key) follows its parts
        public bool isPressed { get => parts.Length == 0 ? pressed : Array.Exists(parts, p => p.isPressed); set => pressed = value; }
        bool WasBefore => parts.Length == 0 ? before : Array.Exists(parts, p => p.before);
        public bool wasPressedThisFrame => isPressed && !WasBefore;
        public bool wasReleasedThisFrame => !isPressed && WasBefore;
        internal override void EndFrame() => before = pressed;
    }
    public class KeyControl : ButtonControl { public KeyControl(string name) : base(name) { } }

    public class Vector2Control : InputControl
    {
        readonly bool resetEachFrame;
        public Vector2 value { get; set; }
        public Vector2Control(string name, bool resetEachFrame) : base(name) { this.resetEachFrame = resetEachFrame; }
        public Vector2 ReadValue() => value;
        internal override void EndFrame() { if (resetEachFrame) value = Vector2.zero; }
    }
}

namespace UnityEngine
{
    // the legacy input calls, answered from the Input System's mouse
    public static class Input
    {
        public static Vector3 mousePosition => Mouse.current.position.ReadValue();
        public static bool GetMouseButtonDown(int button) => Button(button).wasPressedThisFrame;
        /// <summary>
        /// Only 0 maps to left and 1 to right; every other number, negative or 3 and up, gives the
        /// middle button here, whereas in Unity only 2 means middle and higher indices are further
        /// mouse buttons.
        /// </summary>
        static ButtonControl Button(int b) => b == 0 ? Mouse.current.leftButton : b == 1 ? Mouse.current.rightButton : Mouse.current.middleButton;
    }

    // Kept only as the target of an unused alias (TextureLoader.cs).
    public static class Random { }
}

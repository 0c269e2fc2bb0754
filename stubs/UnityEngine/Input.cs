// Stand-in for the Unity Input System package (part E1): only the members the game calls. Not Unity's code.
// Devices take the state the player commands set between frames at the input update of each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool next; // set by the player commands, taken at the input update

        public bool isPressed { get; private set; }
        /// <summary>True in the frame the button went down.</summary>
        public bool wasPressedThisFrame { get; private set; }

        internal void Sample()
        {
            wasPressedThisFrame = next && !isPressed;
            isPressed = next;
        }
    }

    public class KeyControl : ButtonControl { }

    /// <summary>Pressed while any key is held.</summary>
    public class AnyKeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 next;
        private Vector2 value;

        public Vector2 ReadValue() => value;

        internal void Sample() => value = next;
    }

    public class StickControl : Vector2Control { }

    public class DpadControl
    {
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] items;

        internal ReadOnlyArray(TValue[] items) { this.items = items; }

        public int Count => items?.Length ?? 0;
        public TValue this[int index] => items[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(items ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>The keyboard; its keys are named as in binding paths ("a", "space", "leftArrow" ...).</summary>
    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        public Keyboard()
        {
            keys["a"] = aKey; keys["d"] = dKey; keys["w"] = wKey; keys["p"] = pKey; keys["m"] = mKey; keys["r"] = rKey;
            keys["space"] = spaceKey; keys["enter"] = enterKey; keys["numpadEnter"] = numpadEnterKey;
            keys["escape"] = escapeKey; keys["backspace"] = backspaceKey;
            keys["leftArrow"] = leftArrowKey; keys["rightArrow"] = rightArrowKey; keys["upArrow"] = upArrowKey;
        }

        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl pKey { get; } = new KeyControl();
        public KeyControl mKey { get; } = new KeyControl();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl backspaceKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public AnyKeyControl anyKey { get; } = new AnyKeyControl();

        /// <summary>Typed characters, one per call, raised at the input update.</summary>
        public event Action<char> onTextInput;

        internal void Sample()
        {
            bool any = false;
            foreach (KeyControl key in keys.Values)
            {
                key.Sample();
                any |= key.isPressed;
            }
            anyKey.next = any;
            anyKey.Sample();
        }

        internal void SendText(char c) => onTextInput?.Invoke(c);
    }

    /// <summary>The mouse; position in Unity's screen pixels (origin bottom-left).</summary>
    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();

        internal void Sample()
        {
            position.Sample();
            leftButton.Sample();
        }
    }

    public class Gamepad
    {
        internal static readonly List<Gamepad> pads = new List<Gamepad>();

        /// <summary>Connected gamepads in connection order.</summary>
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(pads.ToArray());

        internal readonly Dictionary<string, ButtonControl> buttons = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        public Gamepad()
        {
            buttons["buttonSouth"] = buttonSouth;
            buttons["startButton"] = startButton;
            buttons["selectButton"] = selectButton;
            buttons["dpad/left"] = dpad.left;
            buttons["dpad/right"] = dpad.right;
        }

        public StickControl leftStick { get; } = new StickControl();
        public DpadControl dpad { get; } = new DpadControl();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl selectButton { get; } = new ButtonControl();

        internal void Sample()
        {
            leftStick.Sample();
            foreach (ButtonControl b in buttons.Values) b.Sample();
        }
    }

    public enum InputActionType { Value, Button, PassThrough }

    /// <summary>
    /// An action bound to keyboard keys: plain "&lt;Keyboard&gt;/x" bindings (1 while held) and 1DAxis
    /// composites (positive minus negative). Raises performed in the frame a bound key goes down.
    /// </summary>
    public sealed class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        internal sealed class Axis { internal string negative, positive; }

        private readonly List<string> plain = new List<string>();
        private readonly List<Axis> axes = new List<Axis>();

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            // The name and type arguments are ignored in this stub, unlike the Input System, which
            // keeps them as the action's name and type. Only the binding path is kept.
            if (binding != null) plain.Add(binding);
        }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;

        /// <summary>
        /// The context carries nothing in this stub, unlike the Input System, where it gives the
        /// action, the control and the value that triggered the callback.
        /// </summary>
        public struct CallbackContext { }

        public readonly struct CompositeSyntax
        {
            private readonly Axis axis;

            internal CompositeSyntax(Axis axis) { this.axis = axis; }

            /// <summary>Binds a part ("Negative" or "Positive") of the composite.</summary>
            public CompositeSyntax With(string name, string binding)
            {
                if (axis != null && string.Equals(name, "Negative", StringComparison.OrdinalIgnoreCase)) axis.negative = binding;
                else if (axis != null && string.Equals(name, "Positive", StringComparison.OrdinalIgnoreCase)) axis.positive = binding;
                return this;
            }
        }

        /// <summary>Only "1DAxis" composites read; others stay unbound.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            // Only 1DAxis composites get parts here. Any other composite, such as 2DVector, which
            // the Input System builds, returns a syntax whose With calls bind nothing.
            if (!string.Equals(composite, "1DAxis", StringComparison.OrdinalIgnoreCase)) return new CompositeSyntax(null);
            var axis = new Axis();
            axes.Add(axis);
            return new CompositeSyntax(axis);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            enabledActions.Remove(this);
        }

        /// <summary>The value of the binding actuated most (0 when disabled).</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            float value = 0f;
            if (enabled)
            {
                foreach (string path in plain)
                    if (Held(path)) value = 1f;
                foreach (Axis axis in axes)
                {
                    float v = (Held(axis.positive) ? 1f : 0f) - (Held(axis.negative) ? 1f : 0f);
                    if (Math.Abs(v) > Math.Abs(value)) value = v;
                }
            }
            return value is TValue t ? t : default;
        }

        private static KeyControl Key(string path)
        {
            const string prefix = "<Keyboard>/";
            // Only paths under <Keyboard>/ resolve in this stub, and only to the keys in the
            // keyboard's table. The Input System also binds mouse, gamepad and other device paths,
            // which here read as never held.
            if (path == null || !path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
            return Keyboard.current.keys.TryGetValue(path.Substring(prefix.Length), out KeyControl key) ? key : null;
        }

        private static bool Held(string path) => Key(path)?.isPressed ?? false;

        private static bool WentDown(string path) => Key(path)?.wasPressedThisFrame ?? false;

        private bool AnyWentDown()
        {
            foreach (string path in plain)
                if (WentDown(path)) return true;
            foreach (Axis axis in axes)
                if (WentDown(axis.negative) || WentDown(axis.positive)) return true;
            return false;
        }

        internal void RaiseIfPressed()
        {
            // Here performed fires only in a frame where a bound key went down, whatever the
            // action type. In the Input System, a Value action also performs on each later change
            // of its value while actuated.
            if (enabled && AnyWentDown()) performed?.Invoke(new CallbackContext());
        }
    }

    /// <summary>A reference to an action, as a scene holds one.</summary>
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    /// <summary>The input update at the start of each frame, and the queued text characters.</summary>
    internal static class InputRuntime
    {
        internal static readonly Queue<char> text = new Queue<char>();

        internal static void Update()
        {
            Keyboard.current.Sample();
            Mouse.current.Sample();
            foreach (Gamepad pad in Gamepad.pads) pad.Sample();
            while (text.Count > 0) Keyboard.current.SendText(text.Dequeue());
            foreach (InputAction action in InputAction.enabledActions.ToArray()) action.RaiseIfPressed();
        }

        /// <summary>Fresh devices (so no old handlers stay subscribed), no gamepads, no enabled actions.</summary>
        internal static void Reset()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.pads.Clear();
            text.Clear();
            foreach (InputAction action in InputAction.enabledActions.ToArray()) action.Disable();
        }
    }
}

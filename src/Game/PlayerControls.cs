/*
 * Turns Unity Input System device state into a per-player move axis and jump flag, and detects
 * single-frame button presses used for splash, menu, pause and restart handling. The mode and
 * game-mode ids stored in GameSettings convert to enums here and back, and unknown strings fall to
 * Auto or Duo. GameDirector calls Read once per simulation step for each human player. Gamepad and
 * keyboard input are summed and then clamped, so in Auto mode both devices act at the same time.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Volleyball.Game
{
    /// <summary>
    /// Чтение управления игроков: геймпад и клавиатура.
    /// </summary>
    public static class PlayerControls
    {
        /// <summary>Мёртвая зона левого стика.</summary>
        public const float STICK_DEADZONE = 0.25f;

        /// <summary>
        /// The inverse of ModeFromId; Auto and any unlisted enum value give "auto".
        /// </summary>
        public static string IdOf(InputMode m)
        {
            switch (m)
            {
                case InputMode.Keyboard: return "keyboard";
                case InputMode.Gamepad: return "gamepad";
                default: return "auto";
            }
        }

        /// <summary>
        /// Null or unknown ids reach the default branch and mean Auto.
        /// </summary>
        public static InputMode ModeFromId(string id)
        {
            switch (id)
            {
                case "keyboard": return InputMode.Keyboard;
                case "gamepad": return InputMode.Gamepad;
                default: return InputMode.Auto;
            }
        }

        public static string IdOf(GameMode m) => m == GameMode.Ai ? "ai" : "duo";

        /// <summary>
        /// Anything other than exactly "ai" is Duo, which matches the fallback in
        /// GameSettings.Sanitize.
        /// </summary>
        public static GameMode GameModeFromId(string id) => id == "ai" ? GameMode.Ai : GameMode.Duo;

        /// <summary>Число подключённых геймпадов.</summary>
        public static int GamepadCount => Gamepad.all.Count;

        /// <summary>Геймпад с номером <paramref name="index"/> или <c>null</c>, если его нет.</summary>
        private static Gamepad PadAt(int index)
        {
            // The pad's position in the list is the player number. With a single pad connected,
            // player index 1 gets no pad and relies on the keyboard.
            var pads = Gamepad.all;
            // Negative or too-large indices return null instead of throwing.
            return index < 0 || index >= pads.Count ? null : pads[index];
        }

        /// <summary>
        /// Ввод игрока <paramref name="playerIndex"/>: геймпад с тем же номером (стик и крестовина)
        /// и клавиатура (A/D/W для первого игрока, стрелки для второго).
        /// </summary>
        public static void Read(int playerIndex, InputMode mode, out float move, out bool jump)
        {
            move = 0f;
            jump = false;

            // Auto enables both sources, Keyboard disables the pad, and Gamepad disables the
            // keyboard.
            bool useKeyboard = mode != InputMode.Gamepad;
            bool useGamepad = mode != InputMode.Keyboard;

            // Геймпад.
            if (useGamepad)
            {
                Gamepad pad = PadAt(playerIndex);
                if (pad != null)
                {
                    // Only the horizontal axis is used. Values with magnitude up to 0.25 count as
                    // zero; above that the raw value is added unscaled, so 0.3 gives 0.3.
                    float x = pad.leftStick.ReadValue().x;
                    if (Mathf.Abs(x) > STICK_DEADZONE)
                    {
                        move += x;
                    }
                    // The D-pad adds a full ±1 on top of the stick; for example, stick 0.8 plus
                    // right gives 1.8 before the final clamp.
                    if (pad.dpad.left.isPressed)
                    {
                        move -= 1f;
                    }
                    if (pad.dpad.right.isPressed)
                    {
                        move += 1f;
                    }
                    if (pad.buttonSouth.isPressed) // нижняя кнопка — прыжок
                    {
                        jump = true;
                    }
                }
            }

            // Клавиатура, складывается с геймпадом.
            if (useKeyboard)
            {
                Keyboard kb = Keyboard.current;
                // Keyboard.current is null when no keyboard is present, and then only the pad
                // contributes.
                if (kb != null)
                {
                    // Player 0 uses A/D/W; every other index uses the arrow keys.
                    if (playerIndex == 0)
                    {
                        if (kb.aKey.isPressed)
                        {
                            move -= 1f;
                        }
                        if (kb.dKey.isPressed)
                        {
                            move += 1f;
                        }
                        if (kb.wKey.isPressed)
                        {
                            jump = true;
                        }
                    }
                    else
                    {
                        if (kb.leftArrowKey.isPressed)
                        {
                            move -= 1f;
                        }
                        if (kb.rightArrowKey.isPressed)
                        {
                            move += 1f;
                        }
                        if (kb.upArrowKey.isPressed)
                        {
                            jump = true;
                        }
                    }
                }
            }

            // Clamps the sum to [-1, 1]. For example, D plus D-pad right gives 2, which becomes 1,
            // while A and D held together cancel to 0.
            move = Mathf.Max(-1f, Mathf.Min(1f, move));
        }

        /// <summary>Пробел или нижняя кнопка любого геймпада нажаты в этом кадре.</summary>
        public static bool ContinuePressedThisFrame()
        {
            Keyboard kb = Keyboard.current;
            // The space key is shared with the menu start check in GameDirector.
            if (kb != null && kb.spaceKey.wasPressedThisFrame)
            {
                return true;
            }
            // Any connected pad counts, not only a given player's pad.
            foreach (Gamepad pad in Gamepad.all)
            {
                if (pad.buttonSouth.wasPressedThisFrame)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Кнопка Start любого геймпада нажата в этом кадре.</summary>
        public static bool StartPressedThisFrame()
        {
            // Pressed this frame only; a held button does not repeat.
            foreach (Gamepad pad in Gamepad.all)
            {
                if (pad.startButton.wasPressedThisFrame)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Кнопка Back/Select любого геймпада нажата в этом кадре.</summary>
        public static bool SelectPressedThisFrame()
        {
            // Like Start, any pad triggers this; GameDirector restarts the match on it.
            foreach (Gamepad pad in Gamepad.all)
            {
                if (pad.selectButton.wasPressedThisFrame)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Draws the game's heads-up display with IMGUI and turns clicks and typed text into changes to the
 * director's preferences. Each OnGUI pass sets a 1920x1080 design-space matrix, draws the current
 * screen (splash, star scores, menu, pause or game-over text, settings panel) and records the
 * rectangle of every clickable element in a string-keyed table. Update later reads a mouse press,
 * maps it into the same design space and looks it up in that table, so clicks are matched against
 * whatever the last OnGUI pass drew. Name editing subscribes to the current keyboard's text events
 * and sets the director's KeyboardCaptured flag while a name is being typed. Every setting change
 * goes through Apply, which both applies and saves the preferences.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Keyboard = UnityEngine.InputSystem.Keyboard;

namespace Volleyball.Game
{
    /// <summary>
    /// The whole HUD: star scores, menus, settings, clicks.
    ///
    /// IMGUI is top-left origin (y DOWN) and Mouse.position is bottom-left
    /// (y UP). There is exactly ONE flip — ToVirtual.
    ///
    /// Layout is a design-space transform on GUI.matrix: everything draws at
    /// 1920x1080 regardless of the window size.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public partial class GameHud : MonoBehaviour
    {
        /// <summary>
        /// Assigned from outside; when it is null, Update does nothing and OnGUI draws nothing.
        /// </summary>
        public GameDirector Director;

        /// <summary>
        /// Hit rectangles in design units, keyed by button id. Cleared at the start of every OnGUI
        /// pass and refilled by the draw methods, so only elements drawn in the latest pass can be
        /// clicked.
        /// </summary>
        private readonly Dictionary<string, Rect> _rects = new Dictionary<string, Rect>(48);
        /// <summary>
        /// Selected settings tab; any value other than the game, screen or sound tab is drawn as
        /// the players tab.
        /// </summary>
        private string _tab = TAB_GAME;
        private const string TAB_GAME = "tab_game";
        private const string TAB_SCREEN = "tab_screen";
        private const string TAB_SOUND = "tab_sound";
        private const string TAB_PLAYERS = "tab_players";

        /// <summary>
        /// These three keys start with '~', which HandleSettingsClick uses to skip them while the
        /// settings panel is open.
        /// </summary>
        private const string KEY_GEAR = "~gear";
        private const string KEY_PLAY = "~play";
        private const string KEY_SCREEN = "~screen";

        /// <summary>
        /// Unscaled-time moment until which the resolution hint under the screen button stays
        /// visible.
        /// </summary>
        private float _resHintUntil;
        private string _editing; // "p1", "p2", or null.

        // When set, the next Update releases the keyboard capture.
        private bool _releaseCaptureNextFrame;

        // ---- text capture (the system keyboard) -----------------------------

        private void OnDisable()
        {
            // Drops the text-input subscription and clears the capture flag so a disabled HUD
            // cannot leave the keyboard captured.
            UnsubscribeText();
            if (Director != null) Director.KeyboardCaptured = false;
        }

        /// <summary>
        /// Each frame, in order: finish a pending capture release, keep the text subscription on
        /// the current keyboard, process edit keys, then process a mouse click.
        /// </summary>
        private void Update()
        {
            // Preferences are read and written by nearly everything below, so nothing runs until
            // they exist.
            if (Director == null || Director.Prefs == null) return;

            if (_releaseCaptureNextFrame)
            {
                Director.KeyboardCaptured = false;
                _releaseCaptureNextFrame = false;
            }

            // Called every frame so that a keyboard device that replaces Keyboard.current is
            // picked up.
            SubscribeText();
            HandleEditKeys();
            HandleMouse();
        }

        /// <summary>
        /// The keyboard whose onTextInput event is currently subscribed, or null; it guarantees at
        /// most one subscription at a time.
        /// </summary>
        private Keyboard _textSource;

        private void SubscribeText()
        {
            Keyboard kb = Keyboard.current;
            // Same device as last frame: the handler is already attached, and attaching again
            // would add the character twice.
            if (kb == _textSource) return;
            UnsubscribeText();
            if (kb != null)
            {
                kb.onTextInput += OnTextInput;
                _textSource = kb;
            }
        }

        private void UnsubscribeText()
        {
            if (_textSource != null) _textSource.onTextInput -= OnTextInput;
            _textSource = null;
        }

        private void OnTextInput(char c)
        {
            if (_editing == null || Director == null) return;
            // Backspace, Enter and Escape arrive here as control characters and are dropped;
            // HandleEditKeys handles them from key state instead.
            if (c < 32 || c == 127) return;   // no control characters in a name
            string name = CurrentEditName();
            // Names are capped at 12 characters; extra typed characters are ignored, not
            // truncated.
            if (name.Length >= 12) return;
            SetEditName(name + c);
        }

        private void HandleEditKeys()
        {
            if (_editing == null) return;
            Keyboard kb = Keyboard.current;
            if (kb == null) return;
            // Backspace removes one trailing character; an empty name stays empty.
            if (kb.backspaceKey.wasPressedThisFrame)
            {
                string name = CurrentEditName();
                if (name.Length > 0) SetEditName(name.Substring(0, name.Length - 1));
            }
            // Enter, numpad Enter and Escape all end editing and keep what was typed; Escape does
            // not restore the old name.
            if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame ||
                kb.escapeKey.wasPressedThisFrame)
                CommitName();
        }

        private string CurrentEditName()
        {
            // Any editing value other than "p1" reads player 2's name; callers only reach this
            // while editing is non-null.
            return _editing == "p1" ? Director.Prefs.p1_name : Director.Prefs.p2_name;
        }

        private void SetEditName(string value)
        {
            if (_editing == "p1") Director.Prefs.p1_name = value;
            else Director.Prefs.p2_name = value;
        }

        private void BeginEdit(string who)
        {
            // Switching directly from one field to the other commits the first. CommitName
            // schedules a capture release, and the following line cancels it, so the keyboard
            // stays captured across the switch.
            if (_editing != null && _editing != who) CommitName();
            _editing = who;
            Director.KeyboardCaptured = true;
            // Also cancels a release scheduled by a commit in the same frame, e.g. clicking a name
            // field right after pressing Enter.
            _releaseCaptureNextFrame = false;
        }

        /// <summary>
        /// Ends editing a name: the settings are applied and saved, and the keyboard capture is
        /// released on the next Update, so the key that ended editing is not a hotkey.
        /// </summary>
        private void CommitName()
        {
            _editing = null;
            // Names are written into the preferences on every keystroke; this is the point where
            // they are applied and saved.
            Apply();
            _releaseCaptureNextFrame = true;
        }

        private void Apply()
        {
            // ApplyPrefs runs before SavePrefs, so the saved state matches what was just applied.
            Director.ApplyPrefs();
            Director.SavePrefs();
        }

        // ---- input ----------------------------------------------------------

        private void HandleMouse()
        {
            Mouse mouse = Mouse.current;
            // Only the frame of a left-button press counts; holding or releasing the button does
            // nothing.
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame) return;

            // From here on every hit test works in 1920x1080 top-left design coordinates.
            Vector2 p = ToVirtual(mouse.position.ReadValue());

            // While settings are open, every click goes to the panel and the gear, play and screen
            // buttons underneath are ignored.
            if (Director.SettingsOpen)
            {
                HandleSettingsClick(p);
                return;
            }
            // The play button is tested only in the menu; its rectangle is recorded only while the
            // menu is drawn.
            if (Director.InMenu && Hit(KEY_PLAY, p))
            {
                Director.LeaveMenu();
                return;
            }
            if (Hit(KEY_SCREEN, p)) { CycleResolution(); return; }
            if (Hit(KEY_GEAR, p)) Director.SettingsOpen = true;
        }

        private bool Hit(string key, Vector2 p)
        {
            Rect r;
            // A key that was not drawn in the last OnGUI pass has no entry and never hits.
            return _rects.TryGetValue(key, out r) && r.Contains(p);
        }

        private void CycleResolution()
        {
            GameSettings s = Director.Prefs;
            // Steps to the next resolution id given by ScreenResolution.Next, applies and saves
            // it, then keeps the hint visible for 2.2 seconds of unscaled time, so it also counts
            // down while the game is paused.
            s.resolution = ScreenResolution.Next(s.resolution);
            Apply();
            _resHintUntil = Time.unscaledTime + 2.2f;
        }

        /// <summary>
        /// The one coordinate flip. Mouse.position is bottom-left origin; IMGUI
        /// and the 1920x1080 layout are top-left. Inverts the GUI.matrix
        /// transform (uniform scale + offset).
        /// </summary>
        private Vector2 ToVirtual(Vector2 screenPos)
        {
            float scale, offsetX, offsetYTop;
            Layout(out scale, out offsetX, out offsetYTop);
            // Example: a 2560x1080 window gives scale 1 and offsetX 320 with no shake; a mouse at
            // (1280, 1080) maps to x (1280-320)/1 = 960 and y (1080-1080-0)/1 = 0, the top centre
            // of the layout.
            return new Vector2(
                (screenPos.x - offsetX) / scale,
                (Screen.height - screenPos.y - offsetYTop) / scale);
        }

        private void Layout(out float scale, out float offsetX, out float offsetYTop)
        {
            // The smaller ratio wins so the whole 1920x1080 layout fits, with bars on the other
            // axis. Example: 1280x1024 gives min(0.667, 0.948) = 0.667, a 1280x720 area centred
            // with offsetYTop (1024-720)/2 = 152.
            scale = Mathf.Min(Screen.width / 1920f,
                              Screen.height / 1080f);
            // The shake offset is in design units and is scaled with everything else; ToVirtual
            // uses the same offsets, so clicks follow the shaken HUD.
            Vector2 shake = Director != null ? Director.ShakeOffsetPixels : Vector2.zero;
            offsetX = (Screen.width - 1920f * scale) * 0.5f + shake.x * scale;
            offsetYTop = (Screen.height - 1080f * scale) * 0.5f + shake.y * scale;
        }

        private void HandleSettingsClick(Vector2 p)
        {
            string key = null;
            foreach (KeyValuePair<string, Rect> kv in _rects)
            {
                // Skips the '~' keys so the gear, play and screen buttons drawn beneath the panel
                // cannot be hit through it.
                if (kv.Key[0] == '~') continue;   // toggle keys are handled elsewhere
                // The first rectangle containing the point wins.
                if (kv.Value.Contains(p)) { key = kv.Key; break; }
            }
            if (key == null)
            {
                // A click on empty space ends name editing.
                if (_editing != null) CommitName();
                return;
            }

            GameSettings s = Director.Prefs;
            switch (key)
            {
                case "back":
                    if (_editing != null) CommitName();
                    Director.SettingsOpen = false;
                    return;
                case TAB_GAME: case TAB_SCREEN: case TAB_SOUND: case TAB_PLAYERS:
                    _tab = key; return;

                // Input mode keys are stored as the preference value unchanged.
                case "auto": case "keyboard": case "gamepad": s.input_mode = key; Apply(); return;

                case "duo": case "ai": s.game_mode = key; Apply(); return;
                // The AI row uses the key "ai_auto" because "auto" already belongs to the
                // input-mode row; it is stored as "auto" here and mapped back to "ai_auto" when
                // drawn.
                case "ai_auto": s.ai_difficulty = "auto"; Apply(); return;
                case "easy": case "hard": case "medium": s.ai_difficulty = key; Apply(); return;

                case "arena_beach": case "arena_space": case "arena_arctic":
                    s.arena = key; Apply(); return;

                // Each on/off pair becomes a bool: true only for the "_on" key.
                case "arms_off": case "arms_on": s.arms = key == "arms_on"; Apply(); return;
                case "glow_off": case "glow_on": s.ball_glow = key == "glow_on"; Apply(); return;
                case "star_off": case "star_on": s.star_sound = key == "star_on"; Apply(); return;

                case "edit_p1": BeginEdit("p1"); return;
                case "edit_p2": BeginEdit("p2"); return;
            }

            if (key == "shake_strong" || key == "shake_medium" || key == "shake_weak" || key == "shake_off")
            {
                s.shake = key; Apply(); return;
            }
            // Volume and resolution keys are accepted only when SfxPlayer.IsValidPreset or
            // ScreenResolution.IsValid approves them.
            if (SfxPlayer.IsValidPreset(key)) { s.volume = key; Apply(); return; }
            if (ScreenResolution.IsValid(key)) { s.resolution = key; Apply(); return; }

            // "p1color_" is 8 characters, so "p1color_" followed by a colour id stores just the
            // id; DrawSwatches builds these keys from prefix + "_" + id.
            if (key.StartsWith("p1color_")) { s.p1_color = key.Substring(8); Apply(); return; }
            if (key.StartsWith("p2color_")) { s.p2_color = key.Substring(8); Apply(); return; }
        }

        // ---- drawing (IMGUI) ------------------------------------------------

        private void OnGUI()
        {
            // Without player 1 nothing is drawn and no rectangles are recorded.
            if (Director == null || Director.P1 == null) return;

            EnsureStyles();

            // The previous matrix is restored at the end so other IMGUI code is not drawn with
            // this scale.
            Matrix4x4 prev = GUI.matrix;
            float scale, offsetX, offsetYTop;
            Layout(out scale, out offsetX, out offsetYTop);
            // Draw calls below use design units; this matrix applies the same scale and offsets
            // that ToVirtual undoes.
            GUI.matrix = Matrix4x4.TRS(new Vector3(offsetX, offsetYTop, 0f),
                                       Quaternion.identity,
                                       new Vector3(scale, scale, 1f));
            // Starting from an empty table means a button that is hidden this pass, such as play
            // outside the menu, stops being clickable.
            _rects.Clear();

            if (Director.InSplash)
            {
                // The splash branch records no rectangles, so clicks during it find nothing to
                // hit.
                DrawSplash();
            }
            else
            {
                DrawStarHud();
                DrawGear();
                DrawScreenButton();
                // The star toast, menu or message, and the settings panel draw in that order, so
                // settings appear on top.
                if (Director.Toast != null) DrawStarToast(Director.Toast);

                if (Director.InMenu) DrawMenu();
                else if (Director.Paused) DrawMessage(new[] { "PAUSED", "Press P to resume" });
                else if (Director.GameOver)
                    DrawMessage(new[] { Director.WinnerMsg, "Enter / Start — заново" });

                if (Director.SettingsOpen) DrawSettings();
            }

            DrawVersion();
            GUI.matrix = prev;
        }

        // GUIStyle needs GUI.skin, which does not exist outside OnGUI — so
        // style construction is lazy.
        private GUIStyle _score, _splash, _title, _msg, _text, _hint;

        private void EnsureStyles()
        {
            // All six styles are built together, so checking one is enough.
            if (_score != null) return;
            _score = NewStyle(GameConfig.S(52), true);
            _splash = NewStyle(GameConfig.S(96), true);
            _msg = NewStyle(GameConfig.S(44), true);
            _title = NewStyle(GameConfig.S(40), true);
            _text = NewStyle(GameConfig.S(22), true);
            _hint = NewStyle(GameConfig.S(18), false);
        }

        private static GUIStyle NewStyle(int size, bool bold)
        {
            return new GUIStyle
            {
                font = GUI.skin.font,
                fontSize = size,
                fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                wordWrap = false,
                richText = false,
                clipping = TextClipping.Overflow,
            };
        }

        private static void Text(Rect r, string s, GUIStyle style, Color color, TextAnchor anchor)
        {
            // Styles are shared between calls, so alignment and colour are set on every call
            // rather than left from the previous one.
            style.alignment = anchor;
            style.normal.textColor = color;
            GUI.Label(r, s, style);
        }

        private static void Box(Rect r, Color fill, Color border, int borderWidth, int radius)
        {
            // The rounded texture is requested at the rectangle's rounded pixel size in design
            // units.
            GUI.DrawTexture(r, HudTextures.Rounded(Mathf.RoundToInt(r.width), Mathf.RoundToInt(r.height),
                                                   radius, fill, border, borderWidth));
        }

        private static void Overlay(Color color, float alpha)
        {
            Color c = color;
            c.a = alpha;
            // The rectangle covers the 1920x1080 design area only, so the bars outside it under
            // the matrix stay uncovered.
            GUI.DrawTexture(new Rect(0, 0, 1920f, 1080f), HudTextures.Solid(c));
        }

        private void DrawStarHud()
        {
            int size = GameConfig.S(40f);
            int started = GameConfig.S(34f);
            int gap = GameConfig.S(14f);
            int y = GameConfig.S(24f);
            // Stars are spaced by a quarter of their size, truncated to an integer.
            int starsGap = (int)(size * 0.25f);
            int starsW = 3 * size + 2 * starsGap;
            float blockW = started + gap + starsW;

            PlayerState[] panels = { Director.P1, Director.P2 };
            foreach (PlayerState panel in panels)
            {
                // The slime's own side picks the panel position.
                float center = panel.Slime.LeftBound < GameConfig.NET_X ? 480f : 1440f;
                float bx = center - blockW / 2f;
                // The colour dot is vertically centred against the taller stars.
                ColorDot(bx, y + (size - started) / 2f, started, panel.Slime.Color);
                StarRow(bx + started + gap, y, size, starsGap, 3, panel.Stars);
            }

            // The score reads left-to-right by side, so the left number always belongs to
            // whichever player is on the left.
            PlayerState leftP = Director.P1.Slime.LeftBound < GameConfig.NET_X ? Director.P1 : Director.P2;
            PlayerState rightP = leftP == Director.P1 ? Director.P2 : Director.P1;
            Text(new Rect(0, y, 1920f, size),
                 leftP.Balls + " : " + rightP.Balls, _score, Palette.SCORE_COLOR, TextAnchor.MiddleCenter);
        }

        private static void ColorDot(float x, float y, int outer, Color color)
        {
            // Ring thickness is a tenth of the diameter, at least 2. Example: outer 34 gives ring
            // round(3.4) = 3 and inner 34 - 6 = 28, an indigo rim around the player's colour.
            int ring = Mathf.Max(2, Mathf.RoundToInt(outer * 0.1f));
            int inner = Mathf.Max(1, outer - ring * 2);
            GUI.DrawTexture(new Rect(x, y, outer, outer), HudTextures.Disc(outer, Palette.INDIGO));
            GUI.DrawTexture(new Rect(x + ring, y + ring, inner, inner), HudTextures.Disc(inner, color));
        }

        private static void StarRow(float x, float y, int size, int gap, int total, int filled)
        {
            // The first `filled` stars are drawn filled; a count above total fills all, zero or
            // below fills none.
            for (int i = 0; i < total; i++)
            {
                GUI.DrawTexture(new Rect(x, y, size, size), HudTextures.Star(size, i < filled));
                x += size + gap;
            }
        }

        private void DrawGear()
        {
            int r = GameConfig.S(24);
            int toothLen = GameConfig.S(8);
            // The drawn square is two pixels wider on each side than the gear's diameter; the same
            // square is the click area.
            int d = r * 2 + 4;
            float cx = 1920 - GameConfig.S(50f);
            float cy = GameConfig.S(50f);
            Rect area = new Rect(cx - d / 2f, cy - d / 2f, d, d);
            GUI.DrawTexture(area, HudTextures.Gear(r, GameConfig.S(18), toothLen));
            _rects[KEY_GEAR] = area;
        }

        private void DrawScreenButton()
        {
            int w = GameConfig.S(44);
            int h = GameConfig.S(34);
            // The monitor icon sits S(52) to the left of the gear's centre, on the same row.
            float cx = 1920 - GameConfig.S(50f) - GameConfig.S(52f);
            float cy = GameConfig.S(50f);
            Rect area = new Rect(cx - w / 2f, cy - h / 2f, w, h);
            GUI.DrawTexture(area, HudTextures.Monitor(w, h));
            _rects[KEY_SCREEN] = area;

            // The click rectangle is already recorded, so the button works whether or not the hint
            // is showing.
            if (Time.unscaledTime > _resHintUntil) return;

            string id = Director.Prefs.resolution;
            // The label and the windowed/fullscreen wording come from ScreenResolution for the
            // currently stored id.
            string mode = ScreenResolution.WillBeWindowed(id) ? "окно" : "во весь экран";
            string hint = ScreenResolution.LabelOf(id) + " · " + mode;
            Text(new Rect(0, cy + h / 2f + GameConfig.S(10), 1920 - GameConfig.S(26), _hint.lineHeight),
                 hint, _hint, Palette.GOLD, TextAnchor.UpperRight);
        }

        private void DrawStarToast(StarToast toast)
        {
            int size = GameConfig.S(190);
            // The star is centred horizontally and raised S(60) above the vertical centre; the
            // name line and instruction line follow below it.
            float centerY = 540f - GameConfig.S(60f);
            Rect area = new Rect(960f - size / 2f, centerY - size / 2f, size, size);
            GUI.DrawTexture(area, HudTextures.Star(size, true));

            string label = toast.Name + " — звезда!";
            float lineH = _msg.lineHeight;
            float textY = area.yMax + GameConfig.S(14);
            Text(new Rect(0, textY, 1920f, lineH), label, _msg, Palette.INDIGO, TextAnchor.UpperCenter);
            Text(new Rect(0, textY + lineH + GameConfig.S(20), 1920f, _text.lineHeight),
                 "Нажми A на геймпаде или ПРОБЕЛ на клавиатуре", _text, Palette.INDIGO, TextAnchor.UpperCenter);
        }

        private void DrawSplash()
        {
            Overlay(Palette.INDIGO, 1f);
            Text(new Rect(0, 540f - _splash.lineHeight / 2f, 1920f, _splash.lineHeight),
                 "SLIMEBALL", _splash, Palette.GOLD, TextAnchor.MiddleCenter);
        }

        private void DrawVersion()
        {
            // Shown bottom-left on every screen, including the splash.
            string label = "v" + Application.version;
            float lineH = _hint.lineHeight;
            Text(new Rect(GameConfig.S(16), 1080f - lineH - GameConfig.S(12), 1920f, lineH),
                 label, _hint, Palette.GOLD, TextAnchor.UpperLeft);
        }

        private void DrawMessage(params string[] lines)
        {
            float lineH = _msg.lineHeight;
            // The block is centred vertically. Example: two lines of height 50 start at (1080 -
            // 100) / 2 = 490.
            float y = (1080f - lineH * lines.Length) / 2f;
            foreach (string line in lines)
            {
                Text(new Rect(0, y, 1920f, lineH), line, _msg, Palette.GOLD, TextAnchor.UpperCenter);
                y += lineH;
            }
        }

        private void DrawMenu()
        {
            // Partly transparent (alpha 180/255) so the game stays visible behind the menu.
            Overlay(Palette.INDIGO, 180f / 255f);
            Text(new Rect(0, 540f - GameConfig.S(180), 1920f, _title.lineHeight),
                 "SLIMEBALL", _title, Palette.GOLD, TextAnchor.UpperCenter);

            int w = GameConfig.S(280);
            int h = GameConfig.S(72);
            float centerY = 540f - GameConfig.S(80);
            Rect area = new Rect((1920 - w) / 2f, centerY, w, h);
            Box(area, Palette.GOLD, Palette.INDIGO, GameConfig.S(3), GameConfig.S(12));
            Text(area, "Играть", _msg, Palette.INDIGO, TextAnchor.MiddleCenter);
            _rects[KEY_PLAY] = area;

            Text(new Rect(0, area.yMax + GameConfig.S(14), 1920f, _text.lineHeight),
                 "A на геймпаде / ПРОБЕЛ на клавиатуре", _text, Palette.GOLD, TextAnchor.UpperCenter);

            // The controls list starts below the play hint with an extra S(50) gap.
            DrawControlsCheatSheet(area.yMax + _text.lineHeight + GameConfig.S(50));
        }

        private void DrawControlsCheatSheet(float y)
        {
            float lineH = _hint.lineHeight;
            Text(new Rect(0, y, 1920f, lineH), "УПРАВЛЕНИЕ", _hint, Palette.GOLD, TextAnchor.UpperCenter);
            y += lineH + GameConfig.S(10);
            string[] lines =
            {
                "Игрок 1 (слева):  A / D — двигаться,  W — прыжок",
                "Игрок 2 (справа):  ← / → — двигаться,  ↑ — прыжок",
                "Геймпад:  стик или крестовина, A — прыжок",
                "",
                "P — пауза · M — громкость · R — перезапуск · Esc — выход",
            };
            foreach (string line in lines)
            {
                Text(new Rect(0, y, 1920f, lineH), line, _hint, Palette.GOLD, TextAnchor.UpperCenter);
                y += lineH;
            }
        }

        private void DrawSettings()
        {
            GameSettings st = Director.Prefs;
            // Darker than the menu overlay (alpha 210/255).
            Overlay(Palette.INDIGO, 210f / 255f);

            int pw = GameConfig.S(680);
            int ph = GameConfig.S(560);
            Rect panel = new Rect((1920 - pw) / 2f, (1080 - ph) / 2f, pw, ph);
            Box(panel, Palette.CELADON, Palette.INDIGO, GameConfig.S(3), GameConfig.S(16));
            Text(new Rect(panel.x, panel.y + GameConfig.S(12), panel.width, _title.lineHeight),
                 "Настройки", _title, Palette.INDIGO, TextAnchor.UpperCenter);

            int btnW = GameConfig.S(160);
            int btnH = GameConfig.S(44);
            int halfBtnW = GameConfig.S(120);
            int rowLabelGap = GameConfig.S(20);
            int rowGap = GameConfig.S(16);
            float cx = panel.center.x;

            // Tabs
            int tabW = GameConfig.S(140);
            int tabH = GameConfig.S(38);
            int tabGap = GameConfig.S(8);
            float ty = panel.y + GameConfig.S(62);
            string[] tabKeys = { TAB_GAME, TAB_SCREEN, TAB_SOUND, TAB_PLAYERS };
            string[] tabLabels = { "Игра", "Экран", "Звук", "Игроки" };
            // Centres the whole tab strip: four widths plus three gaps, halved, to the left of the
            // panel centre.
            float tx = cx - (tabKeys.Length * tabW + (tabKeys.Length - 1) * tabGap) / 2f;
            for (int i = 0; i < tabKeys.Length; i++)
            {
                Rect r = new Rect(tx, ty, tabW, tabH);
                bool active = tabKeys[i] == _tab;
                Box(r, active ? Palette.SEAGRASS : Palette.GOLD, Palette.INDIGO, GameConfig.S(2), GameConfig.S(6));
                Text(r, tabLabels[i], _text, active ? Palette.GOLD : Palette.INDIGO, TextAnchor.MiddleCenter);
                // Tab rectangles are keyed by the tab constants, which HandleSettingsClick stores
                // straight into the selected tab.
                _rects[tabKeys[i]] = r;
                tx += tabW + tabGap;
            }

            float y = ty + tabH + GameConfig.S(24);

            if (_tab == TAB_GAME)
            {
                SectionLabel(panel, "Режим", y);
                ButtonRow(new[] {"duo", "ai"}, new[] {"Вдвоём", "ИИ"}, st.game_mode, y + rowLabelGap, btnW, btnH, cx);
                // Each section moves y down by the label gap, one button height and the row gap.
                y += rowLabelGap + btnH + rowGap;

                bool aiEnabled = st.game_mode == "ai";
                SectionLabel(panel, aiEnabled ? "Сложность ИИ" : "Сложность ИИ (только в режиме ИИ)", y);
                // Maps the stored "auto" back to the row's "ai_auto" key so the right button is
                // highlighted.
                string aiKey = st.ai_difficulty == "auto" ? "ai_auto" : st.ai_difficulty;
                ButtonRow(new[] {"ai_auto", "easy", "medium", "hard"},
                          new[] {"Авто", "Просто", "Средне", "Сложно"},
                          aiKey, y + rowLabelGap, GameConfig.S(130), btnH, cx, aiEnabled);
                y += rowLabelGap + btnH + rowGap;

                SectionLabel(panel, "Ввод", y);
                ButtonRow(new[] {"auto", "gamepad", "keyboard"}, new[] {"Авто", "Геймпад", "Клавиатура"},
                          st.input_mode, y + rowLabelGap, btnW, btnH, cx);
            }
            else if (_tab == TAB_SCREEN)
            {
                SectionLabel(panel, "Разрешение (окно фиксированное, мышью не тянется)", y);
                // Button ids and labels come from ScreenResolution, so the row has as many buttons
                // as it lists.
                ButtonRow(ScreenResolution.Ids, ScreenResolution.Labels,
                          st.resolution, y + rowLabelGap, GameConfig.S(140), btnH, cx);
                y += rowLabelGap + btnH + rowGap;

                SectionLabel(panel, "Арена", y);
                ButtonRow(new[] {"arena_beach", "arena_arctic", "arena_space"},
                          new[] {"Пляж", "Арктика", "Космос"},
                          st.arena, y + rowLabelGap, halfBtnW, btnH, cx);
                y += rowLabelGap + btnH + rowGap;

                SectionLabel(panel, "Тряска экрана", y);
                ButtonRow(new[] {"shake_strong", "shake_medium", "shake_weak", "shake_off"},
                          new[] {"Сильно", "Средне", "Слабо", "Выкл"},
                          st.shake, y + rowLabelGap, halfBtnW, btnH, cx);
                y += rowLabelGap + btnH + rowGap;

                SectionLabel(panel, "Свечение мяча", y);
                ButtonRow(new[] {"glow_on", "glow_off"}, new[] {"Вкл", "Выкл"},
                          st.ball_glow ? "glow_on" : "glow_off", y + rowLabelGap, btnW, btnH, cx);
            }
            else if (_tab == TAB_SOUND)
            {
                SectionLabel(panel, "Громкость (M — быстрое переключение)", y);
                ButtonRow(new[] {"vol_high", "vol_med", "vol_low", "vol_off"},
                          new[] {"Громко", "Средне", "Тихо", "Выкл"},
                          st.volume, y + rowLabelGap, halfBtnW, btnH, cx);
                y += rowLabelGap + btnH + rowGap;

                SectionLabel(panel, "Звук звезды", y);
                ButtonRow(new[] {"star_on", "star_off"}, new[] {"Вкл", "Выкл"},
                          st.star_sound ? "star_on" : "star_off", y + rowLabelGap, btnW, btnH, cx);
            }
            else // TAB_PLAYERS
            {
                SectionLabel(panel, "Слаймы с руками", y);
                ButtonRow(new[] {"arms_on", "arms_off"}, new[] {"Да", "Нет"},
                          st.arms ? "arms_on" : "arms_off", y + rowLabelGap, btnW, btnH, cx);
                y += rowLabelGap + btnH + rowGap;

                SectionLabel(panel, "Никнеймы", y);
                int fw = GameConfig.S(260);
                int fh = GameConfig.S(44);
                int fieldGap = GameConfig.S(28);
                float fy = y + rowLabelGap;
                // The two fields sit either side of the panel centre with fieldGap between them.
                DrawNameField("edit_p1", new Rect(cx - fw - fieldGap / 2f, fy, fw, fh), st.p1_name, _editing == "p1");
                DrawNameField("edit_p2", new Rect(cx + fieldGap / 2f, fy, fw, fh), st.p2_name, _editing == "p2");
                y += rowLabelGap + fh + rowGap;

                SectionLabel(panel, "Цвета игроков", y);
                DrawSwatches(cx, y + rowLabelGap);
            }

            // Back
            int bw = GameConfig.S(160);
            int bh = GameConfig.S(42);
            // Placed S(80) left of centre with width S(160), S(56) above the panel's bottom edge.
            Rect back = new Rect(cx - GameConfig.S(80), panel.yMax - GameConfig.S(56), bw, bh);
            Box(back, Palette.CERULEAN, Palette.INDIGO, GameConfig.S(2), GameConfig.S(8));
            Text(back, "Назад", _text, Palette.GOLD, TextAnchor.MiddleCenter);
            _rects["back"] = back;
        }

        private void SectionLabel(Rect panel, string text, float y)
        {
            Text(new Rect(panel.x + GameConfig.S(24), y, panel.width, _hint.lineHeight),
                 text, _hint, Palette.INDIGO, TextAnchor.UpperLeft);
        }

        private void ButtonRow(string[] keys, string[] labels, string current,
                               float y, int btnW, int btnH, float centerX, bool enabled = true)
        {
            int btnGap = GameConfig.S(20);
            // For n buttons of width w and gap g the row is n*w + (n-1)*g wide and starts half of
            // that left of centerX.
            int rowW = btnW * keys.Length + btnGap * (keys.Length - 1);
            float x = centerX - rowW / 2f;
            // Desaturated tone for the labels of a disabled row.
            Color disabledFill = new Color(
                (int)(Palette.INDIGO.r * 255f * 0.55f + 45f) / 255f,
                (int)(Palette.INDIGO.g * 255f * 0.55f + 45f) / 255f,
                (int)(Palette.INDIGO.b * 255f * 0.55f + 45f) / 255f, 1f);
            for (int i = 0; i < keys.Length; i++)
            {
                Rect r = new Rect(x, y, btnW, btnH);
                // When current matches no key, no button is highlighted.
                bool chosen = keys[i] == current;
                Color fill, border;
                // In a disabled row every button has gold fill and its label takes the desaturated
                // tone; the second colour chosen here is used for the label, and the box outline
                // stays indigo.
                if (!enabled) { fill = Palette.GOLD; border = disabledFill; }
                else if (chosen) { fill = Palette.SEAGRASS; border = Palette.INDIGO; }
                else { fill = Palette.GOLD; border = Palette.INDIGO; }
                Box(r, fill, Palette.INDIGO, GameConfig.S(2), GameConfig.S(12));
                Text(r, labels[i], _text, border, TextAnchor.MiddleCenter);
                // Disabled buttons are drawn but not recorded, which is what makes them
                // unclickable.
                if (enabled) _rects[keys[i]] = r;
                x += btnW + btnGap;
            }
        }

        private void DrawNameField(string key, Rect r, string name, bool editing)
        {
            Box(r, editing ? Palette.GOLD : Palette.CELADON, Palette.INDIGO, GameConfig.S(2), GameConfig.S(8));
            // While editing, the field turns gold and a trailing "|" marks the typing position.
            Text(r, editing ? name + "|" : name, _text, Palette.INDIGO, TextAnchor.MiddleCenter);
            _rects[key] = r;
        }

        private void DrawSwatches(float centerX, float y0)
        {
            int outer = GameConfig.S(18);
            int ring = GameConfig.S(14);
            int rowH = outer * 2 + GameConfig.S(6);
            // The row width used for centring is computed for five swatches of diameter outer*2
            // with spacing ring between them.
            int rowW = 5 * (outer * 2) + 4 * ring;

            var rows = new[]
            {
                (label: "P1", current: Director.Prefs.p1_color, prefix: "p1color"),
                (label: "P2", current: Director.Prefs.p2_color, prefix: "p2color"),
            };
            for (int r = 0; r < rows.Length; r++)
            {
                var (label, current, prefix) = rows[r];
                // The second row sits one row height plus S(6) below the first.
                float ry = y0 + r * (rowH + GameConfig.S(6));
                Text(new Rect(centerX - rowW / 2f - GameConfig.S(46) - GameConfig.S(60), ry, GameConfig.S(60), rowH),
                     label, _text, Palette.INDIGO, TextAnchor.MiddleRight);

                float scx = centerX - rowW / 2f + outer;
                foreach (Palette.CharacterColor color in Palette.CHARACTER_COLORS)
                {
                    float scy = ry + rowH / 2f;
                    // The selected colour gets a slightly larger indigo disc drawn first, which
                    // shows as a ring around its swatch.
                    if (color.Id == current)
                    {
                        int ringR = outer + GameConfig.S(3);
                        GUI.DrawTexture(new Rect(scx - ringR, scy - ringR, ringR * 2, ringR * 2),
                                        HudTextures.Disc(ringR * 2, Palette.INDIGO));
                    }
                    int dotR = outer * 2;
                    GUI.DrawTexture(new Rect(scx - dotR / 2f, scy - dotR / 2f, dotR, dotR),
                                    HudTextures.Disc(dotR, color.Rgb));
                    // The click area is the swatch square grown by S(3) on each side, matching the
                    // selection ring; keys take the form "p1color_" plus the colour id.
                    _rects[prefix + "_" + color.Id] = new Rect(scx - outer - GameConfig.S(3), scy - outer - GameConfig.S(3),
                                                               outer * 2 + GameConfig.S(6), outer * 2 + GameConfig.S(6));
                    scx += outer * 2 + ring;
                }
            }
        }
    }
}

using UnityEngine;
using UnityEngine.InputSystem;

namespace Volleyball.Game
{
    /// <summary>Всплывающее сообщение о звезде, полученной игроком за три мяча.</summary>
    public class StarToast
    {
        public string Name;
    }

    /// <summary>Раз за кадр выполняет шаг симуляции и синхронизирует представления.
    /// Хит-стоп, пауза и прочие остановки проверяются до шага.</summary>
    public class GameDirector : MonoBehaviour
    {
        // ---- Состояние симуляции ----
        public PlayerState P1 { get; private set; }
        public PlayerState P2 { get; private set; }
        public BallSim Ball { get; private set; }
        public bool Paused { get; private set; }
        public bool GameOver { get; private set; }
        public bool SettingsOpen { get; set; }
        public bool AwaitingContinue { get; private set; }
        public StarToast Toast { get; private set; }
        public GameSettings Prefs { get; private set; }

        // true, пока пользователь редактирует текстовое поле: горячие клавиши клавиатуры
        // тогда не срабатывают.
        public bool KeyboardCaptured { get; set; }

        // ---- ИИ, эффекты и камера ----
        private SlimeAI _ai;
        private ParticleField _particles;
        private ScreenShake _shake;
        private HitStop _hitStop;
        private SimHooks _hooks;
        private SwapAnim _swap;
        private CourtView _court;
        private SlimeView _view1;
        private SlimeView _view2;
        private BallView _ballView;
        private UnityEngine.Camera _camera;
        private Vector3 _cameraHome;

        // ---- Таймеры ----
        private int _serveSide;
        private float _serveTimerMs;
        private float _nowMs;

        // ---- Заставка ----
        private const float SPLASH_DURATION_MS = 2000f;
        private float _splashUntilMs;

        // ---- Смещение тряски в пикселях ----
        private Vector2 _shakePixels; // px

        public bool InSplash { get; private set; } = true;
        /// <summary>
        /// Setup leaves InMenu true; only LeaveMenu clears it, and no code shown sets it back.
        /// </summary>
        public bool InMenu { get; private set; } = true; // игра всегда начинается с меню

        public string WinnerMsg { get; private set; } = "";

        /// <summary>Текущее игровое время в миллисекундах.</summary>
        public int NowMs => (int)_nowMs;

        /// <summary>Смещение тряски в пикселях.</summary>
        public Vector2 ShakeOffsetPixels => _shakePixels;

        /// <summary>Выход из главного меню; вне меню ничего не делает.</summary>
        public void LeaveMenu()
        {
            if (!InMenu)
            {
                return;
            }

            InMenu = false;
            // The serve is held for 800 ms from the start of play, not from the load.
            _serveTimerMs = _nowMs + 800f;
        }

        // ---------------- Инициализация ----------------
        public void Setup(UnityEngine.Camera cam, CourtView court, SlimeView view1, SlimeView view2, BallView ballView, ParticleField particles)
        {
            _camera = cam;
            // The starting camera position is the base that every shake offset is added to, so
            // offsets never build up over frames.
            _cameraHome = cam.transform.position;
            _court = court;
            _view1 = view1;
            _view2 = view2;
            _ballView = ballView;
            _particles = particles;
            if (_particles != null)
            {
                // Частицы обновляются из Step, а не сами по себе.
                _particles.AutoUpdate = false;
            }
            _shake = new ScreenShake();
            _hitStop = new HitStop();
            _hooks = new SimHooks(_particles, _shake);
            _ai = new SlimeAI();

            PlayerState.MakePlayers(out var p1, out var p2);
            P1 = p1;
            P2 = p2;
            Ball = new BallSim();

            // Load already sanitises, and ApplyPrefs sanitises again, so values changed at run
            // time are checked as well.
            Prefs = GameSettings.Load();
            ApplyPrefs();

            // Прогрев звуков до начала игры.
            SfxPlayer.Warmup();

            _serveSide = 0;
            Serve(_serveSide);
            // The serve ball stays frozen for 800 ms after this moment.
            _serveTimerMs = _nowMs + 800f;

            SfxPlayer.Play("serve", 0.55f);

            // Заставка длится, пока звучит звук подачи, а если длина неизвестна — SPLASH_DURATION_MS.
            float clip = SfxPlayer.GetClipLength("serve");
            // A clip length in seconds becomes milliseconds, e.g. 1.4 s ends the splash 1400 ms
            // from now.
            _splashUntilMs = _nowMs + (clip > 0f ? clip * 1000f : SPLASH_DURATION_MS);
        }

        /// <summary>Применить настройки к игрокам, звуку, арене и экрану.</summary>
        public void ApplyPrefs()
        {
            // Sanitize runs first so the lookups below only ever receive known ids.
            Prefs.Sanitize();

            P1.Name = Prefs.p1_name;
            P2.Name = Prefs.p2_name;
            GameConfig.ArmsEnabled = Prefs.arms;
            GameConfig.BallGlowEnabled = Prefs.ball_glow;

            P1.Slime.Color = Palette.ColorById(Prefs.p1_color, Palette.P1_COLOR);
            P2.Slime.Color = Palette.ColorById(Prefs.p2_color, Palette.P2_COLOR);

            _view1.SetColor(P1.Slime.Color);
            _view2.SetColor(P2.Slime.Color);

            _shake.SetPreset(Prefs.shake);
            SfxPlayer.SetVolumePreset(Prefs.volume);
            _court.SetArena(ArenaData.FromId(Prefs.arena));

            // This can change the window mode, and Apply returns early when the resolution is
            // already set.
            ScreenResolution.Apply(Prefs.resolution);
        }

        public void SavePrefs() => Prefs.Save();

        // Один шаг за кадр; dt ограничен 0.05 с.
        private void Update()
        {
            // Update runs before Setup, so it is skipped until the players exist.
            if (P1 == null)
            {
                return;
            }

            // A long frame is capped at 50 ms so the ball cannot jump through the net or a slime
            // after a stall.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            _nowMs += dt * 1000f;

            HandleGlobalKeys();
            Step(dt);
            SyncViews();
        }

        // ---------------- Клавиши ----------------
        private void HandleGlobalKeys()
        {
            Keyboard kb = Keyboard.current;
            if (KeyboardCaptured)
            {
                // Setting the keyboard to null here blocks every keyboard hotkey below while a
                // text field has focus.
                kb = null;
            }

            // Заставка: пропускается по времени, любой клавишей, кликом или кнопкой продолжения.
            if (InSplash)
            {
                bool skip = _nowMs >= _splashUntilMs; // по длине звука
                if (!skip && kb != null && kb.anyKey.wasPressedThisFrame)
                {
                    skip = true;
                }
                Mouse ms1 = Mouse.current;
                if (!skip && ms1 != null && ms1.leftButton.wasPressedThisFrame)
                {
                    skip = true;
                }
                if (!skip && PlayerControls.ContinuePressedThisFrame())
                {
                    skip = true;
                }
                if (skip)
                {
                    InSplash = false;
                }
                return; // на заставке другие клавиши не работают
            }
            // Меню: пробел или кнопка продолжения начинают игру.
            if (InMenu)
            {
                // The keyboard path already checks KeyboardCaptured through kb, but
                // ContinuePressedThisFrame reads the space key on its own, so the capture check is
                // repeated.
                if ((kb != null && kb.spaceKey.wasPressedThisFrame) || (!KeyboardCaptured && PlayerControls.ContinuePressedThisFrame()))
                {
                    LeaveMenu();
                }
                return; // в меню другие клавиши не работают
            }

            if (kb != null)
            {
                if (kb.escapeKey.wasPressedThisFrame)
                {
                    // Esc закрывает настройки, а иначе выходит из игры.
                    if (SettingsOpen)
                    {
                        SettingsOpen = false;
                    }
                    else
                    {
                        Application.Quit();
                    }
                }
                if (kb.pKey.wasPressedThisFrame)
                {
                    Paused = !Paused;
                }
                if (kb.mKey.wasPressedThisFrame) // переключение громкости
                {
                    Prefs.volume = SfxPlayer.CycleVolumePreset();
                    SavePrefs();
                }
                if (kb.rKey.wasPressedThisFrame) // перезапуск матча
                {
                    RestartMatch();
                }
                // Enter после конца матча тоже перезапускает.
                if (GameOver && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame))
                {
                    RestartMatch();
                }
            }

            // Start и Back на геймпаде.
            if (PlayerControls.StartPressedThisFrame())
            {
                if (GameOver)
                {
                    RestartMatch();
                }
                else
                {
                    Paused = !Paused;
                }
            }
            if (PlayerControls.SelectPressedThisFrame())
            {
                RestartMatch();
            }

            // Продолжение после звезды: игроки меняются сторонами, подача переходит.
            if (AwaitingContinue && !KeyboardCaptured && PlayerControls.ContinuePressedThisFrame())
            {
                _swap = SwapAnim.Start(P1.Slime, P2.Slime);
                _serveSide = 1 - _serveSide;
                AwaitingContinue = false;
                Toast = null;
            }
        }

        private void Step(float dt)
        {
            // Hit-stop frames are consumed only while play would otherwise run, so a pause or swap
            // does not use up the freeze.
            if (_hitStop.IsActive && !Paused && !GameOver && !SettingsOpen && !AwaitingContinue && _swap == null)
            {
                _hitStop.Consume();
            }

            // Смена сторон; по её окончании — новая подача.
            if (_swap != null && !Paused && !SettingsOpen && _swap.Update(dt, P1.Slime, P2.Slime))
            {
                SwapAnim.SwapBounds(P1.Slime, P2.Slime);
                Serve(_serveSide);
                _serveTimerMs = _nowMs + 800f;
                _swap = null;
            }
            // The particles and the shake below keep running even when the simulation is stopped.
            if (!Paused && !GameOver && !SettingsOpen && !_hitStop.IsActive && !AwaitingContinue && _swap == null && !InMenu)
            {
                // Мяч подачи размораживается по истечении таймера.
                if (Ball.Frozen && _nowMs >= _serveTimerMs)
                {
                    Ball.Frozen = false;
                    // The velocity is cleared again so the ball always falls from rest after the
                    // serve delay.
                    Ball.Vx = 0f;
                    Ball.Vy = 0f;
                }

                // Ввод: первый игрок — всегда человек, второй — человек или ИИ.
                InputMode mode = PlayerControls.ModeFromId(Prefs.input_mode);
                PlayerControls.Read(0, mode, out float p1Move, out bool p1Jump);
                float p2Move;
                bool p2Jump;
                if (PlayerControls.GameModeFromId(Prefs.game_mode) == GameMode.Ai)
                {
                    _ai.Think(P2.Slime, Ball, ResolveAiDifficulty(), NowMs, out p2Move, out p2Jump);
                }
                else
                {
                    PlayerControls.Read(1, mode, out p2Move, out p2Jump);
                }

                // The two slimes move before the ball, so collisions are tested against this
                // frame's positions.
                P1.Slime.Update(dt, p1Move, p1Jump, _hooks);
                P2.Slime.Update(dt, p2Move, p2Jump, _hooks);
                Ball.Update(dt);

                // Walls and net come first, then each slime's body and then its arms; P1 is tested
                // before P2, which matters when the ball touches both.
                Collisions.ResolveBallWallsAndNet(Ball, _hooks);
                Collisions.ResolveBallSlime(Ball, P1.Slime, _hooks);
                Collisions.ResolveBallArms(Ball, P1.Slime, _hooks);
                Collisions.ResolveBallSlime(Ball, P2.Slime, _hooks);
                Collisions.ResolveBallArms(Ball, P2.Slime, _hooks);

                // Мяч коснулся пола — розыгрыш окончен.
                if (Ball.Y + GameConfig.BALL_R >= 1080f && !Ball.Frozen)
                {
                    AwardRally();
                }
            }
            if (_particles != null)
            {
                _particles.UpdateParticles(dt);
            }
            _shake.UpdateShake(dt);
            ApplyShakeToCamera();
        }

        /// <summary>Засчитывает мяч игроку, на чью сторону мяч не упал. Три мяча дают звезду
        /// и ожидание продолжения, три звезды — победу в матче.</summary>
        private void AwardRally()
        {
            bool ballRight = Ball.X >= GameConfig.NET_X;
            bool p1OnRight = P1.Slime.LeftBound >= GameConfig.NET_X;

            // The player whose side the ball did not land on gets the point; sides come from
            // bounds because players swap after each star.
            int winnerId = ballRight == p1OnRight ? 0 : 1;
            PlayerState winner = winnerId == 0 ? P1 : P2;
            PlayerState loser = winner == P1 ? P2 : P1;

            // The fields are named the other way round: the counter is kept on the variable named
            // loser, which is the player who won the point.
            loser.Balls++;
            SfxPlayer.Play("score", 0.75f);
            _hitStop.Request(4);
            // The next serve goes to the side where the ball landed.
            _serveSide = ballRight ? 1 : 0;

            if (loser.Balls < 3)
            {
                Serve(_serveSide);
                // Before three balls the point is served again at once; no toast appears and no
                // sides swap.
                _serveTimerMs = _nowMs + 800f;
                return;
            }

            // Три мяча — звезда; счёт мячей сбрасывается у обоих.
            loser.Balls = 0;
            winner.Balls = 0;
            loser.Stars++;

            if (loser.Stars >= 3)
            {
                // GameOver stops the simulation in Step until RestartMatch runs.
                GameOver = true;
                WinnerMsg = loser.Name + " выиграл!";
                SfxPlayer.Play("win", 0.55f);
                Toast = null;
                return;
            }

            if (Prefs.star_sound)
            {
                SfxPlayer.Play("star", 0.4f);
            }
            Toast = new StarToast { Name = loser.Name };
            AwaitingContinue = true;
        }

        /// <summary>В режиме auto сложность ИИ зависит от разницы звёзд: ИИ позади — Hard,
        /// разница не больше одной — Medium, иначе — Easy.</summary>
        private Difficulty ResolveAiDifficulty()
        {
            if (Prefs.ai_difficulty != "auto")
            {
                return Prefs.DifficultyValue;
            }

            // A negative diff means P1 has more stars than the computer player, so it is made
            // harder.
            int diff = P2.Stars - P1.Stars;
            if (diff < 0)
            {
                return Difficulty.Hard;
            }
            return diff <= 1 ? Difficulty.Medium : Difficulty.Easy;
        }

        /// <summary>Ставит замороженный мяч над стороной подающего.</summary>
        private void Serve(int side)
        {
            Ball.Frozen = true;
            // The ball is centred over a quarter of the 1920-pixel court, e.g. 480 for side 0 and
            // 1440 for side 1.
            Ball.X = 1920f * (side == 0 ? 0.25f : 0.75f);
            Ball.Y = GameConfig.S(140);
            Ball.Vx = 0f;
            Ball.Vy = 0f;
            // PrevX is set to X so the serve jump does not count as a move from the old position.
            Ball.PrevX = Ball.X;
        }

        public void RestartMatch()
        {
            // Stars, balls and a star toast waiting for continue are reset here; Paused and any
            // running swap are left as they are.
            P1.ResetScore();
            P2.ResetScore();
            GameOver = false;
            AwaitingContinue = false;
            Toast = null;
            _serveSide = 0;
            Serve(_serveSide);
            _serveTimerMs = _nowMs + 800f;
        }

        private void SyncViews()
        {
            _view1.Sync(P1.Slime);
            _view2.Sync(P2.Slime);
            _ballView.Sync(Ball);
        }

        /// <summary>Смещает камеру на тряску текущего кадра.</summary>
        private void ApplyShakeToCamera()
        {
            // The offset is stored so that ShakeOffsetPixels shows the same values the camera uses
            // this frame.
            _shakePixels = _shake.GetOffsetPixels();
            // Moving the camera by minus X and plus Y shifts the picture by plus X and minus Y.
            _camera.transform.position = _cameraHome + new Vector3(
                -PixelSpace.Len(_shakePixels.x),
                PixelSpace.Len(_shakePixels.y),
                0f);
        }

    }
}

/*
 * Exercises the game's numbered jobs end to end: each test builds a fresh game through
 * Harness.StartGame or Harness.StartPlay, which return the GameDirector. It then feeds Harness.Run
 * scripts of player commands (wait, press, down/up, click, pad, show) and asserts on two things:
 * the lines those commands print (sound, label, texture) and the director's live state.
 * FilledStars pulls HUD star positions out of a show dump, and RunUntil advances time in 0.05 s
 * steps until a state condition holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Volleyball.Game;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Jobs 1-9 of the game, each through Bootstrap and the player's commands.</summary>
    public class GameJobTests
    {
        /// <summary>
        /// Settings JSON passed to StartPlay or StartGame so both slimes take keyboard input;
        /// without it player 2 is the AI, as the AI test relies on.
        /// </summary>
        private const string Duo = "{\"game_mode\":\"duo\"}";

        // X of each filled HUD star.
        private static int[] FilledStars(string shown) =>
            Regex.Matches(shown, "texture star:60:True at (-?\\d+),").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        // Runs short waits until the condition holds (or about `seconds` pass); returns all printed.
        private static string RunUntil(Func<bool> done, float seconds)
        {
            // The loop runs at most seconds × 20 waits of 0.05 s, so 5 s allows up to 100 steps.
            // The condition is checked before each wait, so if it already holds, nothing runs and
            // the empty string is returned.
            string printed = "";
            for (int i = 0; i < seconds * 20 && !done(); i++) printed += Harness.Run("wait 0.05\n");
            return printed;
        }

        [Fact]
        public void StartShowsTheSplashWithTheServeSoundThenTheMenuAndAnInputSkipsIt()
        {
            // Sounds played while the game starts go to Player.Out, so only that call is captured
            // in a StringWriter, and Console.Out is put back right after it.
            var played = new StringWriter();
            Player.Out = played;
            GameDirector d = Harness.StartGame();
            Player.Out = Console.Out;
            Assert.Contains("sound serve", played.ToString());

            // At 0.05 s the splash is up: the title shows but the menu's Play label does not yet.
            string splash = Harness.Run("wait 0.05\nshow\n");
            Assert.Contains("label \"SLIMEBALL\"", splash);
            Assert.DoesNotContain("Играть", splash);
            Assert.Contains("Играть", Harness.Run("wait 1\nshow\n"));   // the splash ends by itself

            // One fresh game per kind of input: a key, a mouse click, and the gamepad's South
            // button after adding a pad.
            foreach (string skip in new[] { "press a", "click 100 100", "pad add\npad 0 press buttonSouth" })
            {
                d = Harness.StartGame();
                // The skip input comes 0.05 s in, so it lands while the splash is still showing.
                string shown = Harness.Run("wait 0.05\n" + skip + "\nshow\n");
                Assert.False(d.InSplash, skip);
                Assert.Contains("Играть", shown);
            }
        }

        [Fact]
        public void MenuShowsTitleButtonAndControlsAndSpaceAClickOrPadAStartsPlay()
        {
            foreach (string how in new[] { "space", "click", "pad" })
            {
                GameDirector d = Harness.StartGame();
                // After 0.5 s the splash has already given way to the menu, so the title and the
                // controls text can be checked.
                string menu = Harness.Run("wait 0.5\nshow\n");
                Assert.Contains("label \"SLIMEBALL\"", menu);
                Assert.Contains("УПРАВЛЕНИЕ", menu);
                Assert.Contains("W — прыжок", menu);
                // A click goes through Harness.Tap on the Play label, which returns its own
                // output; the key and pad ways run the input and then show.
                string play = how == "click" ? Harness.Tap("label \"Играть\"")
                    : Harness.Run((how == "space" ? "press space" : "pad add\npad 0 press buttonSouth") + "\nshow\n");
                Assert.False(d.InMenu, how);
                Assert.DoesNotContain("Играть", play);
                // The "0 : 0" score label is what marks that play has started.
                Assert.Contains("label \"0 : 0\"", play);
            }
        }

        [Fact]
        public void KeysMoveAndJumpBothSlimesInDuoAndNeitherCrossesTheNet()
        {
            GameDirector d = Harness.StartPlay(Duo);
            SlimeSim s1 = d.P1.Slime, s2 = d.P2.Slime;
            // Half the slime's width and half the net's width give the net faces that each slime's
            // edge must not pass.
            float half = GameConfig.SLIME_W / 2f, net = GameConfig.NET_WIDTH / 2f;

            float x1 = s1.X;
            Harness.Run("down a\nwait 0.2\nup a\n");
            Assert.True(s1.X < x1);
            // Holding D for 2 s is long enough to run player 1 into the net, so the bound check
            // below is made at the wall. The 0.01 allows for float error.
            Harness.Run("down d\nwait 2\nup d\n");
            Assert.True(s1.X > x1);
            Assert.True(s1.X + half <= GameConfig.NET_X - net + 0.01f, "P1 crossed the net");

            // A second W in the air does nothing: a jump only from the ground.
            string jump1 = Harness.Run("press w\npress w\n");
            Assert.Single(Regex.Matches(jump1, "sound jump"));
            Assert.False(s1.OnGround);
            // Simulation Y grows downward, so an airborne slime has Y below the ground foot line.
            Assert.True(s1.Y < GameConfig.GROUND_FOOT_Y);

            float x2 = s2.X;
            // Player 2 is driven by the arrow keys: it runs left into the net, then jumps with the
            // up arrow.
            string p2 = Harness.Run("down leftArrow\nwait 2\nup leftArrow\npress upArrow\n");
            Assert.True(s2.X < x2);
            Assert.True(s2.X - half >= GameConfig.NET_X + net - 0.01f, "P2 crossed the net");
            Assert.Contains("sound jump", p2);
            Assert.False(s2.OnGround);
        }

        [Fact]
        public void ServeHoldsTheBall800MsThenItBouncesOffTheSlime()
        {
            // StartGame rather than StartPlay, so the 800 ms serve hold is timed from the Space
            // press made after a long stay in the menu.
            GameDirector d = Harness.StartGame();
            // A player reads the menu for a while before pressing Space.
            Harness.Run("wait 2\npress space\nwait 0.6\n");
            // Read at 0.6 s, inside the 800 ms hold; it is asserted at the end so the bounce
            // checks still run.
            bool heldAfter600Ms = d.Ball.Frozen;
            Assert.Equal(480f, d.Ball.X);   // over player 1's side

            // Negative Vy means the ball is rising, since simulation Y points down.
            string printed = RunUntil(() => d.Ball.Vy < 0f, 3f);
            Assert.Contains("sound hit", printed);
            Assert.True(d.Ball.Vy < 0f, "the ball did not go up off the slime");
            // The largest Deform seen over six 0.02 s steps after the hit is kept, because the
            // stretch may peak between samples.
            float stretch = 0f;
            Transform view = GameObject.Find("Ball").transform;
            for (int i = 0; i < 6; i++)
            {
                Harness.Run("wait 0.02\n");
                stretch = Math.Max(stretch, d.Ball.Deform);
                // The stretch axis (the view's X) lies along the flight; world Y is the simulation's -Y.
                Vector3 axis = view.rotation * new Vector3(1f, 0f, 0f);
                float speed = (float)Math.Sqrt(d.Ball.Vx * d.Ball.Vx + d.Ball.Vy * d.Ball.Vy);
                // An unrotated view gives no axis to compare, so the check only runs once the view
                // is turned.
                if (view.rotation.z != 0f)
                    Assert.True(Math.Abs(axis.x * -d.Ball.Vy - axis.y * d.Ball.Vx) < 0.01f * speed, $"stretch axis {axis}, flight {d.Ball.Vx},{-d.Ball.Vy}");
            }
            Assert.True(stretch > 0.02f, "the hit did not stretch the ball");
            Assert.True(heldAfter600Ms, "the first serve was not held 800 ms after play began");
        }

        [Fact]
        public void BallOnTheFloorScoresForTheOtherSideAndIsServedWhereItFell()
        {
            // Holding the left arrow keeps player 2 against the net. Tapping A for 0.04 s moves
            // player 1 just enough that the serve leaves its dome rightward and lands behind
            // player 2.
            GameDirector d = Harness.StartPlay(Duo);
            // P1 steps a little left so its dome sends the serve over; P2 waits at the net.
            string printed = Harness.Run("down leftArrow\ndown a\nwait 0.04\nup a\n");
            // P1.Balls rising means the ball fell on player 2's side and the point went to player
            // 1.
            printed += RunUntil(() => d.P1.Balls > 0, 5f);
            Assert.Contains("sound score", printed);
            Assert.Equal(1, d.P1.Balls);
            Assert.Contains("label \"1 : 0\"", Harness.Run("wait 0.05\nshow\n"));
            Assert.True(d.Ball.Frozen);
            Assert.Equal(1440f, d.Ball.X);   // served on the right, where it fell
        }

        [Fact]
        public void ThirdPointGivesAStarToastWaitsForSpaceThenSlimesSwapSides()
        {
            // Player 1's stars are set straight on the director. Player 2 is set one point short,
            // so the next point is its third and gives a star.
            GameDirector d = Harness.StartPlay();
            d.P1.Stars = 2;   // two filled stars mark player 1's panel
            d.P2.Balls = 2;
            // Holding A keeps player 1 away from the serve, so player 2 wins the point.
            string shown = Harness.Run("down a\nwait 2.5\nup a\nshow\n");
            Assert.Equal(1, d.P2.Stars);
            Assert.Contains("label \"Игрок 2 — звезда!\"", shown);
            // Filled stars right of x 960 belong to player 2's panel and those left of it to
            // player 1's.
            Assert.Single(FilledStars(shown), x => x > 960);
            Assert.Equal(2, FilledStars(shown).Count(x => x < 960));

            // A second later the toast still waits for Space, and player 1 has not yet moved from
            // the left half.
            Harness.Run("wait 1\n");
            Assert.True(d.AwaitingContinue);
            Assert.True(d.P1.Slime.LeftBound < GameConfig.NET_X);

            // Space starts the swap hop; 0.3 s in, player 1 is off the ground.
            Harness.Run("press space\nwait 0.3\n");
            Assert.True(d.P1.Slime.Y < GameConfig.GROUND_FOOT_Y, "no hop");
            // After one more second the hop is over, the toast is gone, and each slime's bounds
            // and position are on the other half.
            shown = Harness.Run("wait 1\nshow\n");
            Assert.Null(d.Toast);
            Assert.DoesNotContain("звезда!", shown);
            Assert.True(d.P1.Slime.LeftBound >= GameConfig.NET_X && d.P1.Slime.X > GameConfig.NET_X);
            Assert.True(d.P2.Slime.X < GameConfig.NET_X);
            Assert.Equal(2, FilledStars(shown).Count(x => x > 960));   // player 1's stars moved right
        }

        [Fact]
        public void ThirdStarWinsEnterRestartsAndRRestartsAnyTime()
        {
            // Player 2 is at two stars and two points, so the next point it wins ends the game.
            GameDirector d = Harness.StartPlay();
            d.P2.Stars = 2;
            d.P2.Balls = 2;
            string shown = Harness.Run("down a\nwait 2.5\nup a\nshow\n");
            Assert.True(d.GameOver);
            Assert.Contains("sound win", shown);
            Assert.Contains("label \"Игрок 2 выиграл!\"", shown);
            Assert.Contains("label \"Enter / Start — заново\"", shown);

            // Enter restarts: stars are cleared, the score returns to 0:0 and the win label goes.
            shown = Harness.Run("press enter\nshow\n");
            Assert.False(d.GameOver);
            Assert.Equal(0, d.P2.Stars);
            Assert.Contains("label \"0 : 0\"", shown);
            Assert.DoesNotContain("выиграл", shown);

            // Holding A lets player 2 score once; R then resets the score to 0:0 mid-game.
            Harness.Run("down a\n");
            RunUntil(() => d.P2.Balls > 0, 5f);
            Assert.Contains("label \"0 : 1\"", Harness.Run("up a\nwait 0.05\nshow\n"));
            Assert.Contains("label \"0 : 0\"", Harness.Run("press r\nshow\n"));

            // R while the star toast waits for Space drops the toast and the wait.
            d.P2.Balls = 2;
            // With player 2 at two points again, time runs until its next point raises the star
            // toast that waits for Space.
            RunUntil(() => d.AwaitingContinue, 5f);
            Assert.DoesNotContain("звезда!", Harness.Run("press r\nshow\n"));
            Assert.False(d.AwaitingContinue);
        }

        [Fact]
        public void AiPlayer2ReachesABallSentToItsSideAndReturnsItOverTheNet()
        {
            GameDirector d = Harness.StartPlay();   // AI is the default
            // Player 2's starting X, used to tell whether the AI moved at least 20 units toward
            // the ball.
            float home = d.P2.Slime.X;
            Harness.Run("down a\nwait 0.04\nup a\n");   // P1's dome sends the serve right
            RunUntil(() => d.Ball.X > GameConfig.NET_X, 4f);
            Assert.True(d.Ball.X > GameConfig.NET_X, "the ball never reached player 2's side");

            bool moved = false;
            string printed = RunUntil(() =>
            {
                // The |= keeps moved true once any sample has seen the slime away from home, even
                // if it walks back later.
                moved |= Math.Abs(d.P2.Slime.X - home) > 20f;
                return d.Ball.X < GameConfig.NET_X;
            }, 4f);
            Assert.True(moved, "player 2 did not move");
            Assert.Contains("sound hit", printed);
            Assert.True(d.Ball.X < GameConfig.NET_X, "player 2 did not return the ball");
            // Player 1 lost no point, so the ball came back over the net rather than being scored.
            Assert.Equal(0, d.P1.Balls);
        }

        [Fact]
        public void PShowsPausedAndFreezesTheBallAndPResumes()
        {
            GameDirector d = Harness.StartPlay();
            string shown = Harness.Run("wait 1\npress p\nshow\n");
            Assert.True(d.Paused);
            Assert.Contains("label \"PAUSED\"", shown);
            // The ball's Y is taken while paused; 0.5 s of waiting must leave it exactly equal.
            float y = d.Ball.Y;
            Harness.Run("wait 0.5\n");
            Assert.Equal(y, d.Ball.Y);

            // A second P resumes, and 0.2 s of play moves the ball off that Y.
            shown = Harness.Run("press p\nwait 0.2\nshow\n");
            Assert.False(d.Paused);
            Assert.DoesNotContain("PAUSED", shown);
            Assert.NotEqual(y, d.Ball.Y);
        }
    }
}

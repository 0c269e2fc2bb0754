namespace Volleyball.Game
{
    /// <summary>Игрок: имя, слайм, мячи в текущей звезде и звёзды.</summary>
    public class PlayerState
    {
        public string Name;
        public SlimeSim Slime;
        public int Balls;
        public int Stars;

        public void ResetScore()
        {
            Balls = 0;
            Stars = 0;
        }

        /// <summary>Player 1 on the left half, player 2 on the right, each in the middle of it.</summary>
        public static void MakePlayers(out PlayerState p1, out PlayerState p2)
        {
            float netHalf = GameConfig.NET_WIDTH / 2f;
            p1 = new PlayerState
            {
                Name = GameConfig.DEFAULT_NAMES[0],
                Slime = new SlimeSim(480f, 0f, GameConfig.NET_X - netHalf, Palette.P1_COLOR),
            };
            p2 = new PlayerState
            {
                Name = GameConfig.DEFAULT_NAMES[1],
                Slime = new SlimeSim(1440f, GameConfig.NET_X + netHalf, 1920f, Palette.P2_COLOR),
            };
        }
    }
}

/*
 * Plain option sets for arena, difficulty, game mode, input mode and mesh style, numbered from
 * zero.
 */
namespace Volleyball.Game
{
    public enum Arena { Beach, Arctic, Space }

    public enum Difficulty { Easy, Medium, Hard }

    public enum GameMode { Duo, Ai }

    public enum InputMode { Auto, Keyboard, Gamepad }

    public enum MeshStyle { Solid, Backdrop, Flat, Additive }
}

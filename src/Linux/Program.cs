/*
 * Entry point that creates Tetris.Game1, runs it, then disposes it once Run returns.
 */
using System;

namespace Linux
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (var game = new Tetris.Game1())
                game.Run();
        }
    }
}

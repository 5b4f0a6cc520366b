using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static Tetris.Tests.Driver;

namespace Tetris.Tests
{
    public class GameTests
    {
        [Fact]
        public void StartsIdleWithContentLoadedAndLowerHalfFilled()
        {
            using var game = new Game1();
            Step(game, 1);

            Assert.Equal(Game1.GameState.GAMEOVER, game.gameState);
            Assert.Equal("Classic Teris Reborn", game.Window.Title);
            Assert.NotNull(Get<Model>(game, "frameObj"));
            Assert.NotNull(Get<SpriteFont>(game, "font"));
            var field = Get<int[][]>(game, "field");
            Assert.All(field.Take(10), row => Assert.All(row, cell => Assert.Equal(0, cell)));
            Assert.Contains(field.Skip(10).SelectMany(row => row), cell => cell > 0);
        }
    }
}

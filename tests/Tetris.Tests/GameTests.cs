/*
 * Runs the real Game1 through Driver and checks what each rule leaves behind. Each test builds a
 * game, steps frames with keys held, then checks public state, private fields read by reflection,
 * or pixels read back from the back buffer. Started gives a playing game with a piece in play.
 * Spawn forces a chosen figure by setting nextblock and clearing col to -1, so the next frame
 * spawns it. The field is indexed field[y][x], with 20 rows whose y grows downward to 19 and 10
 * columns; Cells returns (x, y) pairs in the piece's own order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared;
using Xunit;
using static Tetris.Tests.Driver;

namespace Tetris.Tests
{
    public class GameTests
    {
        [Fact]
        public void StartsIdleWithContentLoadedAndLowerHalfFilled()
        {
            // The using declaration disposes the game at the end of the test; one step runs
            // initialisation and content loading before anything is read.
            using var game = new Game1();
            Step(game, 1);

            // Before Enter is pressed the game reports GAMEOVER, while the upper ten rows of the
            // field are empty and at least one cell in the lower ten is filled.
            Assert.Equal(Game1.GameState.GAMEOVER, game.gameState);
            Assert.Equal("Classic Teris Reborn", game.Window.Title);
            Assert.NotNull(Get<Model>(game, "frameObj"));
            Assert.NotNull(Get<SpriteFont>(game, "font"));
            var field = Get<int[][]>(game, "field");
            Assert.All(field.Take(10), row => Assert.All(row, cell => Assert.Equal(0, cell)));
            Assert.Contains(field.Skip(10).SelectMany(row => row), cell => cell > 0);
        }

        [Fact]
        public void EnterStartsAGameWithAPieceAndAPreview()
        {
            // Started steps one idle frame, one with Enter held and one with it released, so a
            // piece has already spawned here.
            using var game = Started();

            Assert.Equal(Game1.GameState.PLAYING, game.gameState);
            Assert.All(Get<int[][]>(game, "field"), row => Assert.All(row, cell => Assert.Equal(0, cell)));
            // Score, level and lines are checked through the HUD text objects, so these asserts
            // also cover what is shown on screen.
            Assert.Equal(new[] { "0", "0", "0" }, new[] { Text(game, "scorePoints"), Text(game, "levelPoints"), Text(game, "linePoints") });
            // col is the colour index of the piece in play, 1 to 7; Driver treats -1 as no piece
            // in play.
            Assert.InRange(Get<int>(game, "col"), 1, 7);
            Assert.InRange(Get<int>(game, "nextblock"), 1, 7);
        }

        [Fact]
        public void LeftAndRightMoveOneColumnUntilAWall()
        {
            using var game = Started();
            var start = Cells(game);

            // A single frame with Left held moves every cell exactly one column.
            Step(game, 1, Keys.Left);
            Assert.Equal(start.Select(c => c.x - 1), Cells(game).Select(c => c.x));
            // Eight frames with no key release Left before the next press; the piece may fall
            // meanwhile, but only x is compared.
            Step(game, 8);
            // One frame of D moves the piece one column right, back to its starting columns.
            Step(game, 1, Keys.D);
            Assert.Equal(start.Select(c => c.x), Cells(game).Select(c => c.x));
            Step(game, 8);

            // Holding A for 60 frames keeps moving left, but the smallest x stops at 0, so the
            // wall holds the piece inside the field.
            Step(game, 60, Keys.A);
            Assert.Equal(0, Cells(game).Min(c => c.x));
        }

        [Fact]
        public void RotateTurnsAboutCellOneUnlessBlockedAndNeverTurnsTheSquare()
        {
            using var game = Started();
            // Figure 1 spawns upright in column 5, rows 1 to 4.
            Spawn(game, 1);
            Assert.Equal(new[] { (5, 1), (5, 2), (5, 3), (5, 4) }, Cells(game));

            // The turn is about the second cell, (5, 2): (5, 1) goes to (6, 2), (5, 3) to (4, 2)
            // and (5, 4) to (3, 2).
            Step(game, 1, Keys.Up);
            Assert.Equal(new[] { (6, 2), (5, 2), (4, 2), (3, 2) }, Cells(game));
            // Ten frames with no key release Up; the cells still match afterwards, so the piece
            // has not fallen during them.
            Step(game, 10);

            // The next turn would put a cell on (5, 0), which is filled: it is undone.
            Get<int[][]>(game, "field")[0][5] = 2;
            Step(game, 1, Keys.Up);
            Assert.Equal(new[] { (6, 2), (5, 2), (4, 2), (3, 2) }, Cells(game));
            // After the undone turn isRotating is false, so no turn stays pending for later
            // frames.
            Assert.False(Get<bool>(game, "isRotating"));

            // A turn blocked on the frame a piece spawns leaves it where it spawned.
            Get<int[][]>(game, "field")[0][5] = 0;
            // The blocker at (5, 0) is emptied and a cell at (3, 1) is filled, then col and
            // nextblock are set by hand, as Spawn does, so that Up is held on the frame of the
            // spawn itself.
            Get<int[][]>(game, "field")[1][3] = 2;
            Set(game, "nextblock", 1);
            Set(game, "col", -1);
            Step(game, 1, Keys.Up);
            Assert.Equal(new[] { (5, 1), (5, 2), (5, 3), (5, 4) }, Cells(game));

            // Figure 7 is the square: Up leaves its cells where they were and isRotating false.
            Spawn(game, 7);
            var square = Cells(game);
            Step(game, 1, Keys.Up);
            Assert.Equal(square, Cells(game));
            Assert.False(Get<bool>(game, "isRotating"));
        }

        [Fact]
        public void PiecesFallRestThenLockWithTheirColourAndThePreviewComesNext()
        {
            using var game = Started();
            var start = Cells(game);
            // After 70 frames with no key held, every cell is lower than where it started.
            Step(game, 70);
            Assert.All(Cells(game).Zip(start), pair => Assert.True(pair.First.y > pair.Second.y));

            int colour = Get<int>(game, "col");
            int next = Get<int>(game, "nextblock");
            var field = Get<int[][]>(game, "field");
            // Down is held until the lowest cell reaches row 19; the field is still all zero then,
            // so a piece is not written into it until it locks.
            while (Cells(game).Max(c => c.y) < 19)
                Step(game, 1, Keys.Down);
            var rested = Cells(game);
            Assert.All(field, row => Assert.All(row, cell => Assert.Equal(0, cell)));

            // Even with Down held, a piece resting on the floor takes 10 to 20 more frames to
            // lock; DropUntilLocked counts frames until col becomes -1.
            Assert.InRange(DropUntilLocked(game), 10, 20);
            // The locked cells hold the colour index that col had while the piece was in play.
            Assert.All(rested, c => Assert.Equal(colour, field[c.y][c.x]));
            Step(game, 1);
            // The frame after the lock spawns the preview piece, so col takes the old value of
            // nextblock.
            Assert.Equal(next, Get<int>(game, "col"));
        }

        [Fact]
        public void FullRowsClearAndScoreByLevel()
        {
            using var game = Started();
            var field = Get<int[][]>(game, "field");
            // Rows 16 to 19 are full except column 5, and one extra cell sits above them at (0,
            // 15).
            for (int y = 16; y < 20; y++)
                for (int x = 0; x < 10; x++)
                    field[y][x] = x == 5 ? 0 : 3;
            field[15][0] = 4;

            // The upright figure 1 drops into column 5 and completes all four rows at once; the
            // lone cell falls from row 15 to row 19 and the rows above are empty. At level 0 four
            // lines score 1200.
            Spawn(game, 1);
            DropUntilLocked(game);
            Assert.Equal(4, field[19][0]);
            Assert.All(field.Take(19), row => Assert.All(row, cell => Assert.Equal(0, cell)));
            Assert.Equal(new[] { "1200", "0", "4" }, new[] { Text(game, "scorePoints"), Text(game, "levelPoints"), Text(game, "linePoints") });

            // The 20th line raises the level before it is scored: 40 times level 2.
            Set(game, "PlayerLines", 19);
            // PlayerLines is set to 19 so that one more line makes 20. Row 19 already holds the
            // cell at column 0, and this fills it except column 5; the dropped piece completes
            // only that row. The level shown becomes 1 and the single line adds 80, giving 1200 +
            // 80 = 1280.
            for (int x = 1; x < 10; x++)
                field[19][x] = x == 5 ? 0 : 3;
            Spawn(game, 1);
            DropUntilLocked(game);
            Assert.Equal(new[] { "1280", "1", "20" }, new[] { Text(game, "scorePoints"), Text(game, "levelPoints"), Text(game, "linePoints") });
        }

        [Fact]
        public void ALineClearShowsTheTimeRisingUntilItIsDone()
        {
            using var game = Started();
            var field = Get<int[][]>(game, "field");
            // One row is completed by the dropped piece, which yields exactly one entry in the
            // animation list.
            for (int x = 0; x < 10; x++)
                field[19][x] = x == 5 ? 0 : 3;
            Spawn(game, 1);
            DropUntilLocked(game);
            var animation = Assert.Single(Get<List<Animation>>(game, "animation"));

            // After 5 frames both the world origin and the animation's world position are
            // projected to the screen; a smaller Y on screen means the animation has risen above
            // the origin.
            Step(game, 5);
            var camera = Get<Camera>(game, "camera");
            var viewport = game.GraphicsDevice.Viewport;
            var start = viewport.Project(Vector3.Zero, camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);
            var at = viewport.Project(Get<Vector3>(animation, "worldPosition"), camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);
            Assert.True(at.Y < start.Y);
            // The same frame is drawn once with the animation and once with isDone set, which
            // hides it and exposes the background; isDone is then restored so the animation goes
            // on.
            var drawn = Pixel(game, (int)at.X + 2, (int)at.Y + 2);
            Set(animation, "isDone", true);
            var behind = Pixel(game, (int)at.X + 2, (int)at.Y + 2);
            Set(animation, "isDone", false);
            float alpha = Get<float>(animation, "alpha");
            Assert.InRange(alpha, 0.5f, 0.95f);
            // The red channel must equal white blended over the background by alpha, within 2:
            // with alpha 0.8 and a background red of 0 that gives 204.
            Assert.Equal(255 * alpha + behind.R * (1 - alpha), drawn.R, 2.0);

            // After 30 more frames the animation is done and the pixel is no longer white.
            Step(game, 30);
            Assert.True(Get<bool>(animation, "isDone"));
            Assert.NotEqual(Color.White, Pixel(game, (int)at.X + 2, (int)at.Y + 2));
        }

        [Fact]
        public void GameEndsWhenANewPieceOverlapsTheField()
        {
            using var game = Started();
            var field = Get<int[][]>(game, "field");
            // Columns 4 and 5 are filled in rows 0 to 3, so the spawn area is occupied.
            for (int y = 0; y < 4; y++)
                field[y][4] = field[y][5] = 1;

            // Figure 3 overlaps those cells when it spawns, and the state is already GAMEOVER
            // after that one frame.
            Spawn(game, 3);
            Assert.Equal(Game1.GameState.GAMEOVER, game.gameState);
        }

        [Fact]
        public void PTogglesPauseOncePerPressAndLosingFocusPauses()
        {
            using var game = Started();
            // Five frames with P held end in PAUSED.
            Step(game, 5, Keys.P);
            Assert.Equal(Game1.GameState.PAUSED, game.gameState);
            var held = Cells(game);
            // Eighty frames with no key release P, and the cells do not move while the game is
            // paused.
            Step(game, 80);
            Assert.Equal(held, Cells(game));

            // This new press of P resumes the game.
            Step(game, 1, Keys.P);
            Assert.Equal(Game1.GameState.PLAYING, game.gameState);

            var platform = Get<object>(game, "Platform");
            // Setting the platform's IsActive to false pauses the game at once, with no frame
            // stepped.
            platform.GetType().GetProperty("IsActive").SetValue(platform, false);
            Assert.Equal(Game1.GameState.PAUSED, game.gameState);
        }

        [Fact]
        public void RRebindsRotateThenADifferentDropKey()
        {
            using var game = Started();
            // R starts rebinding. After Q and E are held together, then Q is pressed twice, the
            // game is still rebinding; E, a key other than Q, then ends it.
            Step(game, 1, Keys.R);
            Step(game, 1, Keys.Q, Keys.E);
            Step(game, 1, Keys.Q);
            Step(game, 1, Keys.Q);
            Assert.True(Get<bool>(game, "reconfigureKeys"));
            Step(game, 1, Keys.E);

            // Q ends up as the rotate key and E as the drop key.
            Assert.False(Get<bool>(game, "reconfigureKeys"));
            Assert.Equal(Keys.Q, Get<Keys>(game, "ROT"));
            Assert.Equal(Keys.E, Get<Keys>(game, "DWN"));
        }

        [Fact]
        public void EscapeExits()
        {
            using var game = new Game1();
            Step(game, 1);
            Step(game, 1, Keys.Escape);
            // On the idle game Escape sets the platform's _isExiting flag to 1.
            Assert.Equal(1, Get<int>(Get<object>(game, "Platform"), "_isExiting"));
        }

        [Fact]
        public void ResizingRebuildsTheReflectionTargetAndTheHud()
        {
            using var game = new Game1();
            Step(game, 1);

            // What SDL does when the user resizes the window.
            var setSize = (Delegate)typeof(Game).Assembly.GetType("Sdl+Window").GetField("SetSize").GetValue(null);
            // SDL's SetSize and the window's ClientResize are both called, and one frame then lets
            // the game react to the new 640 by 480 size.
            setSize.DynamicInvoke(game.Window.Handle, 640, 480);
            game.Window.GetType().GetMethod("ClientResize").Invoke(game.Window, new object[] { 640, 480 });
            Step(game, 1);
            var shown = Get<RenderTarget2D>(game, "reflectionMap");

            // Where a platform reports a minimised window as having no client area, the target is kept.
            Set(game.Window, "_width", 0);
            // With width and height at zero, OnClientSizeChanged is raised directly, and
            // reflectionMap is still the same object afterwards; the size is then restored.
            Set(game.Window, "_height", 0);
            typeof(GameWindow).GetMethod("OnClientSizeChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game.Window, null);
            Assert.Same(shown, Get<RenderTarget2D>(game, "reflectionMap"));
            Set(game.Window, "_width", 640);
            Set(game.Window, "_height", 480);

            var target = Get<RenderTarget2D>(game, "reflectionMap");
            // The render target matches the new size, and the press-to-play text is centred on x
            // 320, half of 640.
            Assert.Equal((640, 480), (target.Width, target.Height));
            var pressToPlay = Get<TextObject>(game, "pressToPlay");
            Assert.Equal(320, pressToPlay.X() + pressToPlay.Width() / 2, 0);
        }

        [Fact]
        public void PickingFindsWhereTheRayUnderTheMouseMeetsTheGround()
        {
            using var game = new Game1();
            Step(game, 1);
            var camera = Get<Camera>(game, "camera");
            var ground = new Vector3(2, 0, 3);
            // A point on the ground (y = 0) is projected with an identity world matrix;
            // GetPickedPosition must turn that screen point back into the same position, to two
            // decimals.
            var screen = game.GraphicsDevice.Viewport.Project(ground, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);

            var picked = game.GetPickedPosition(new Vector2(screen.X, screen.Y));
            Assert.Equal(ground.X, picked.X, 2);
            Assert.Equal(ground.Y, picked.Y, 2);
            Assert.Equal(ground.Z, picked.Z, 2);
        }
    }
}

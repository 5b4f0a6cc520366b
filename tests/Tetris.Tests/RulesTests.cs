/*
 * Tests smaller rules and helpers: compacting the field after rows clear, loading and drawing
 * bitmap fonts with FontLoader and FontRenderer, TextObject sizing, Camera's matrix stack and
 * Game1.Rotate. Tests that need a graphics device or content step a Game1 once first; the Camera
 * and Rotate tests run without one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared;
using Xunit;
using static Tetris.Tests.Driver;

namespace Tetris.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// The relative path is resolved against the current directory, and both the file and
        /// stream loaders read it.
        /// </summary>
        const string Description = "Content/bmfont.xml";

        [Fact]
        public void ClearedRowsAreCompactedAndOnlyTheRowsLeftAboveAreEmptied()
        {
            using var game = Started();
            var field = Get<int[][]>(game, "field");
            field[0][0] = 2;
            // After a frame, a lone cell in a row that is not full is left where it was.
            Step(game, 1);
            Assert.Equal(2, field[0][0]);

            field[1][0] = 6;
            for (int x = 0; x < 10; x++)
                field[18][x] = field[19][x] = 3;
            // Rows 18 and 19 are full. One frame clears them and moves the rows above down two:
            // the 2 goes from row 0 to row 2, the 6 from row 1 to row 3, and rows 0 and 1 become
            // empty.
            Step(game, 1);
            Assert.Equal(new[] { 0, 0, 2, 6 }, field.Take(4).Select(row => row[0]));
        }

        [Fact]
        public void FontDescriptionsLoadFromFileOrStreamAndMalformedXmlThrows()
        {
            var font = FontLoader.Load(Description);
            Assert.Equal("bmfont.png", font.Pages[0].File);
            var one = font.Chars.Single(c => c.ID == '1');
            // The glyph for '1' sits at (6, 0) in the page, is 6 by 10 pixels and advances the pen
            // by 8.
            Assert.Equal((6, 0, 6, 10, 8), (one.X, one.Y, one.Width, one.Height, one.XAdvance));
            using (var stream = File.OpenRead(Description))
                Assert.Equal(font.Chars.Count, FontRenderer.Load(stream).Chars.Count);

            var malformed = Path.GetTempFileName();
            File.WriteAllText(malformed, "<font><chars>");
            // Truncated XML throws InvalidOperationException from both the file loader and the
            // stream loader.
            Assert.Throws<InvalidOperationException>(() => FontLoader.Load(malformed));
            Assert.Throws<InvalidOperationException>(() => FontRenderer.Load(new MemoryStream(Encoding.UTF8.GetBytes("<font><chars>"))));
            File.Delete(malformed);
        }

        [Fact]
        public void RendererSkipsMissingGlyphsWithoutMovingThePenAndRefusesDuplicateIds()
        {
            using var game = new Game1();
            Step(game, 1);
            var font = FontLoader.Load(Description);
            var renderer = new FontRenderer(font, game.Content.Load<Texture2D>("bmfont"));

            var drawn = Render(game, batch => renderer.DrawText(batch, 0, 0, "11"));
            // Pixels are row-major, 32 to a row, so index 8 + 32 is (8, 1): the second '1' starts
            // there after the first one's advance of 8.
            Assert.Equal(Color.White, drawn[8 + 32]);
            // 'x' has no glyph, yet the output matches "11" pixel for pixel, so the pen did not
            // move for it.
            Assert.Equal(drawn, Render(game, batch => renderer.DrawText(batch, 0, 0, "1x1")));

            // Scaled twice, an offset of 1 starts the glyph 2 pixels on.
            font.Chars.First(c => c.ID == '1').XOffset = 1;
            // The last argument is the scale, which applies to the offset as well as to the glyph.
            var scaled = Render(game, batch => renderer.DrawText(batch, 0, 0, "1", 2));
            Assert.Equal((Color.Black, Color.White), (scaled[1], scaled[2]));

            font.Chars.Add(font.Chars[1]);
            // Adding chars[1] a second time gives two glyphs with one ID, and the constructor
            // throws ArgumentException; the texture is null here.
            Assert.Throws<ArgumentException>(() => new FontRenderer(font, null));
        }

        static Color[] Render(Game1 game, Action<SpriteBatch> draw)
        {
            // The 32 by 16 target is cleared to black, so any pixel a glyph does not cover stays
            // black.
            using var target = new RenderTarget2D(game.GraphicsDevice, 32, 16);
            using var batch = new SpriteBatch(game.GraphicsDevice);
            game.GraphicsDevice.SetRenderTarget(target);
            game.GraphicsDevice.Clear(Color.Black);
            batch.Begin();
            draw(batch);
            batch.End();
            // The back buffer is made the render target again before the pixels are read, so later
            // drawing by the game is not sent to this target.
            game.GraphicsDevice.SetRenderTarget(null);
            var pixels = new Color[32 * 16];
            target.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void TextSizeIsTheMeasuredSizeTimesTheScale()
        {
            using var game = new Game1();
            Step(game, 1);
            var font = game.Content.Load<SpriteFont>("Arcade_0");
            var text = new TextObject(font, "SCORE", 0, 0);

            // The scale is set before the text changes, and Width and Height still come out as the
            // new text's measured size times 1.5.
            text.SetScale(1.5f);
            text.SetText("LEVEL 10");
            var size = font.MeasureString("LEVEL 10") * 1.5f;
            Assert.Equal((size.X, size.Y), (text.Width(), text.Height()));
        }

        [Fact]
        public void CameraPopRestoresAndRotateOrScaleKeepOnlyTheTranslationThatTranslateAddsTo()
        {
            // Only the matrices are used, so the first two arguments are null.
            var camera = new Camera(null, null, Vector3.Zero, Vector3.One);
            camera.WorldMatrix = Matrix.CreateScale(3) * Matrix.CreateTranslation(1, 2, 3);
            camera.ViewMatrix = Matrix.CreateTranslation(4, 5, 6);
            camera.ProjectionMatrix = Matrix.CreateScale(7);
            var (world, view, projection) = (camera.WorldMatrix, camera.ViewMatrix, camera.ProjectionMatrix);

            // PushMatrix saves all three matrices. Translate adds (1, 1, 1) to the translation (1,
            // 2, 3), giving (2, 3, 4).
            camera.PushMatrix();
            camera.Translate(1, 1, 1);
            Assert.Equal(new Vector3(2, 3, 4), camera.WorldMatrix.Translation);
            camera.Rotate(0, 0, 90);
            // After Rotate, UnitX becomes the translation plus UnitY: the 90 degree turn about Z
            // remains, and the scale of 3 is gone.
            AssertNear(new Vector3(2, 4, 4), Vector3.Transform(Vector3.UnitX, camera.WorldMatrix));
            camera.Scale(2);
            // After Scale(2), UnitX becomes the translation plus (2, 0, 0): the rotation is gone
            // as well, and only the translation is kept.
            AssertNear(new Vector3(4, 3, 4), Vector3.Transform(Vector3.UnitX, camera.WorldMatrix));
            camera.ViewMatrix = camera.ProjectionMatrix = Matrix.Identity;

            // PopMatrix restores the world, view and projection matrices, including the view and
            // projection overwritten just above.
            camera.PopMatrix();
            Assert.Equal((world, view, projection), (camera.WorldMatrix, camera.ViewMatrix, camera.ProjectionMatrix));
        }

        [Fact]
        public void RotateTurnsAVectorAboutAnAxisAndOffsetsItByTheCentre()
        {
            // The arguments are the vector, the axis, the angle and the centre: UnitX turned about
            // Z gives UnitY, and a centre of 5 adds 5 to each axis, giving (5, 6, 5).
            AssertNear(new Vector3(5, 6, 5), Game1.Rotate(Vector3.UnitX, Vector3.UnitZ, MathHelper.PiOver2, new Vector3(5)));
            // UnitZ turned about X gives minus Y, and UnitX turned about Y gives minus Z.
            AssertNear(new Vector3(0, -1, 0), Game1.Rotate(Vector3.UnitZ, Vector3.UnitX, MathHelper.PiOver2, Vector3.Zero));
            AssertNear(new Vector3(0, 0, -1), Game1.Rotate(Vector3.UnitX, Vector3.UnitY, MathHelper.PiOver2, Vector3.Zero));
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // A tolerance of 1e-4 absorbs the float rounding of sine and cosine at a right angle.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }
    }
}

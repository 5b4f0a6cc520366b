/*
 * Fades out a clock reading that drifts upward in 3D space. Update moves the position up and
 * lowers alpha by 0.002 per elapsed millisecond, so the text is done after about 500 ms. Render
 * projects the position to the screen with the given matrices and draws the current time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tetris
{
    class Animation
    {
        Vector3 worldPosition = new Vector3(0, 0, 0);

        bool isDone = false;

        float animationStep = 0.002f;

        float alpha = 1;

        Shared.BmFont font;

        public Animation(Shared.BmFont font)
        {
            this.font = font;
        }

        public void Update(GameTime gameTime)
        {
            if (isDone)
                return;

            worldPosition += new Vector3(0, animationStep * gameTime.ElapsedGameTime.Milliseconds, 0);
            alpha -= animationStep * gameTime.ElapsedGameTime.Milliseconds;

            if (alpha < 0)
                isDone = true;
        }

        public void Render(SpriteBatch spriteBatch, GraphicsDevice gfx, Matrix projection, Matrix view, Matrix world)
        {
            if (isDone)
                return;

            Viewport viewport = gfx.Viewport;
            Vector3 src = viewport.Project(worldPosition, projection, view, world);
            Vector2 pos = new Vector2(src.X, src.Y);

            // The batch must not already be begun, because this method calls Begin and End itself.
            spriteBatch.Begin();
            font.draw(DateTime.Now.ToString("HH mm"), pos, spriteBatch, Color.White * alpha);
            spriteBatch.End();
        }
    }
}

/*
 * Draws a SpriteFont string at the object's position with a scale and color, and caches its scaled
 * size. Every change of text or scale remeasures through UpdateSize, so Width and Height stay in
 * step. Color does not affect the size.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Shared;

namespace Shared
{
    public class TextObject : GameObject
    {
        SpriteFont font;
        String text;

        float width, height;
        float scale = 1;
        Color color = Color.White;
        public TextObject(SpriteFont font, String text, float x, float y)
        {
            this.font = font;
            this.text = text;
            SetPosition(x, y);
            UpdateSize();
        }

        /// <summary>
        /// MeasureString gives the unscaled size, which is then multiplied by scale, so a 100 by 20
        /// string at scale 0.5 yields 50 by 10. MeasureString throws if the text holds a character
        /// the font lacks and the font has no default character.
        /// </summary>
        private void UpdateSize()
        {
            Vector2 size = font.MeasureString(text);
            width = size.X * scale;
            height = size.Y * scale;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public void SetText(String text)
        {
            this.text = text;
            UpdateSize();
        }

        public void SetScale(float scale)
        {
            this.scale = scale;
            UpdateSize();
        }

        public float GetScale()
        {
            return scale;
        }

        public void SetColor(Color color)
        {
            this.color = color;
        }

        public float Height()
        {
            return this.height;
        }
        public float Width()
        {
            return this.width;
        }

        public float X()
        {
            return this.pos.X;
        }
        public float Y()
        {
            return this.pos.Y;
        }

        protected override void Render(GameTime gameTime)
        {
            spriteBatch.DrawString(font,text,pos,color,0,Vector2.Zero,scale,SpriteEffects.None, 0f);
        }
    }
}

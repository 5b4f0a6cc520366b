/*
 * Base class for drawable objects. Initialize stores the graphics device, window and SpriteBatch
 * that subclasses draw with, and Draw forwards to the subclass's Render. Initialize must run
 * before Draw, since spriteBatch stays null until then. Update does nothing unless overridden.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Shared;

namespace Shared
{
    public abstract class GameObject : IGameObject
    {
        protected GraphicsDevice Graphics;
        protected GameWindow Window;
        protected SpriteBatch spriteBatch;
        protected Vector2 pos = Vector2.Zero;
        public void Draw(GameTime gameTime)
        {
            Render(gameTime);
        }

        public Vector2 GetPosition()
        {
            return pos;
        }

        public virtual void Initialize(GraphicsDevice gfx, GameWindow window, SpriteBatch sprite)
        {
            this.Graphics = gfx;
            this.Window = window;
            spriteBatch = sprite;
        }

        protected abstract void Render(GameTime gameTime);

        public void SetPosition(float x, float y)
        {
            pos = new Vector2(x, y);
        }

        public virtual void Update(GameTime gameTime)
        {
            
        }
    }
}

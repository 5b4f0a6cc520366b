/*
 * Wraps a bitmap font for 2D text. The constructor reads the glyph XML from a path under the
 * content root, loads the texture page through the content manager, and hands both to a
 * FontRenderer. Both draw overloads pass the work on to that renderer.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.IO;

namespace Shared
{
    public class BmFont
    {

        private string fontFilePath;
        private FontFile fontFile;
        private Texture2D fontTexture;
        private FontRenderer _fontRenderer;

        public BmFont(string xmlFile, string textureAsset, ContentManager c)
        {
            // The XML is opened as an ordinary file relative to the content root rather than
            // through the content pipeline, so it must exist on disk there.
            fontFilePath = Path.Combine(c.RootDirectory, xmlFile);
            fontFile = FontLoader.Load(fontFilePath);
            this.fontTexture = c.Load<Texture2D>(textureAsset);
            _fontRenderer = new FontRenderer(fontFile, this.fontTexture);
        }
        /// <summary>
        /// Positions are truncated to whole pixels, and text is drawn white unless tinted.
        /// </summary>
        public void draw(String message, Vector2 pos, SpriteBatch _spriteBatch, Color? tint = null)
        {
            _fontRenderer.DrawText(_spriteBatch, (int)pos.X, (int)pos.Y, message, tint);
        }

        /// <summary>
        /// Scaled text takes no tint and is always drawn white.
        /// </summary>
        public void draw(String message, Vector2 pos, SpriteBatch _spriteBatch, float scale)
        {
            _fontRenderer.DrawText(_spriteBatch, (int)pos.X, (int)pos.Y, message, scale);
        }
    }
}

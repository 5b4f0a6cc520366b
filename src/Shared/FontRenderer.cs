/*
 * Draws strings from a bitmap-font texture into the caller's SpriteBatch, so Begin must already
 * have been called. The constructor indexes every glyph of a FontFile by character. Each DrawText
 * overload walks the string and draws each known glyph's rectangle at the pen position plus its
 * offsets. It then advances the pen by XAdvance, and characters absent from the font are skipped
 * without moving the pen.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared
{
    public class FontRenderer
    {
        private Dictionary<char, FontChar> _characterMap;
        private FontFile _fontFile;
        private Texture2D _texture;

        /// <summary>
        /// A stream-based alternative to FontLoader.Load; the stream is not closed here.
        /// </summary>
        public static FontFile Load(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FontFile));
            return (FontFile)serializer.Deserialize(stream);
        }

        public FontRenderer(FontFile fontFile, Texture2D fontTexture)
        {
            _fontFile = fontFile;
            _texture = fontTexture;
            _characterMap = new Dictionary<char, FontChar>();
            foreach (var c in _fontFile.Chars)
            {
                // Dictionary.Add throws on a repeated ID.
                _characterMap.Add((char)c.ID, c);
            }
        }

        public void DrawText(SpriteBatch spriteBatch, int x, int y, string text, Color? tint = null)
        {
            int posx = x;
            int posy = y;
            // Only the x position advances, so a newline gets no line break and is drawn only if
            // the font has a glyph for it.
            foreach (char c in text)
            {
                FontChar fontChar;
                if (_characterMap.TryGetValue(c, out fontChar))
                {
                    Rectangle rect = new Rectangle(fontChar.X,fontChar.Y,fontChar.Width,fontChar.Height);
                    Vector2 pos = new Vector2(posx+fontChar.XOffset, posy+fontChar.YOffset);
                    Color color = tint ?? Color.White;
                    spriteBatch.Draw(_texture, pos, rect, color);//source, destination
                    posx += fontChar.XAdvance;
                }
            }
        }


        public void DrawText(SpriteBatch spriteBatch, int x, int y, string text, float scale)
        {
            int posx = x;
            int posy = y;
            foreach (char c in text)
            {
                FontChar fontChar;
                if (_characterMap.TryGetValue(c, out fontChar))
                {
                    Rectangle rect = new Rectangle(fontChar.X, fontChar.Y, fontChar.Width, fontChar.Height);
                    Vector2 pos = new Vector2(posx + fontChar.XOffset * scale, posy + fontChar.YOffset * scale);
                    Color color = Color.White;
                    spriteBatch.Draw(_texture, pos, rect, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);//source, destination
                    // The advance is scaled and then truncated, so XAdvance 9 at scale 1.5 gives
                    // 13 rather than 13.5. This error builds up across a long string.
                    posx += (int)(fontChar.XAdvance*scale);
                }
            }
        }

    }
}

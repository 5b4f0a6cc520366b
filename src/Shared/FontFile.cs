/*
 * Defines the object shape that XmlSerializer fills from a bitmap-font XML description: a font
 * root with info, common, pages, chars and kernings children. Glyph, page and kerning data come
 * from XML attributes. FontRenderer indexes Chars by ID to find each glyph's source rectangle,
 * offsets and advance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared
{
    [Serializable]
    [XmlRoot("font")]
    public class FontFile
    {
        [XmlElement("info")]
        public FontInfo Info { get; set; }
        [XmlElement("common")]
        public FontCommon Common { get; set; }
        [XmlArray("pages")]
        [XmlArrayItem("page")]
        public List<FontPage> Pages { get; set; }        
        [XmlArray("chars")]
        [XmlArrayItem("char")]
        public List<FontChar> Chars { get; set; }
        [XmlArray("kernings")]
        [XmlArrayItem("kerning")]        
        public List<FontKerning> Kernings { get; set; }
    }

    /// <summary>
    /// Info and Common map no attributes or elements, so they deserialize as empty objects whatever
    /// their element holds.
    /// </summary>
    [Serializable]
    public class FontInfo
    {
    }

    [Serializable]
    public class FontCommon
    {
    }

    [Serializable]
    public class FontPage
    {
        [XmlAttribute("id")]        
        public int ID { get; set; }
        [XmlAttribute("file")]        
        public string File { get; set; }
    }
    
    [Serializable]
    public class FontChar
    {
        /// <summary>
        /// ID is the character code. FontRenderer casts it to char as its lookup key, so two
        /// entries with the same ID make its constructor throw.
        /// </summary>
        [XmlAttribute("id")]
        public int ID { get; set; }
        /// <summary>
        /// X, Y, Width and Height give the glyph's source rectangle in the texture. The offsets
        /// shift where the glyph is drawn relative to the pen, and XAdvance moves the pen on.
        /// </summary>
        [XmlAttribute("x")]
        public int X { get; set; }
        [XmlAttribute("y")]
        public int Y { get; set; }
        [XmlAttribute("width")]
        public int Width { get; set; }
        [XmlAttribute("height")]
        public int Height { get; set; }
        [XmlAttribute("xoffset")]
        public int XOffset { get; set; }
        [XmlAttribute("yoffset")]
        public int YOffset { get; set; }
        [XmlAttribute("xadvance")]
        public int XAdvance { get; set; }
        [XmlAttribute("page")]
        public int Page { get; set; }
        [XmlAttribute("chnl")]
        public int Channel { get; set; }
    }

    [Serializable]
    public class FontKerning
    {
        [XmlAttribute("first")]
        public int First { get; set; }
        [XmlAttribute("second")]
        public int Second { get; set; }
        [XmlAttribute("amount")]
        public int Amount { get; set; }
    }
}

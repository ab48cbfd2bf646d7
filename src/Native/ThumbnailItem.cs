/*
 * Describes one entry of a native thumbnail list: its size, orientation, byte length and file
 * offset, plus a packed word that holds bits per pixel and color count. Values are read through
 * the pointer on each access.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_thumbnail_item_t = Interop.libraw_thumbnail_item_t;
    using System;

    public unsafe class ThumbnailItem
    {

        #region Instance Fields

        private libraw_thumbnail_item_t* m_thumbnail_item;

        #endregion
        internal ThumbnailItem(libraw_thumbnail_item_t* thumbnail_item)
        {
            this.m_thumbnail_item = thumbnail_item;
        }

        #region Properties

        public Int32 Width
        {
            get { return this.m_thumbnail_item->width; }
        }

        public Int32 Height
        {
            get { return this.m_thumbnail_item->height; }
        }

        public Flip Flip
        {
            get { return (Flip)this.m_thumbnail_item->flip; }
        }

        public Int32 ThumbnailLength
        {
            get { return (Int32)this.m_thumbnail_item->tlength; }
        }

        public Int32 BitsPerPixel
        {
            // The fifth Int32 of the struct packs both values. Its low 5 bits are the bits per
            // pixel and the remaining bits are the color count. A word of 108 gives 12 bits and 3
            // colors.
            get { return ((Int32*)this.m_thumbnail_item)[4] & 0x1F; }
        }

        public Int32 Colors
        {
            // Shifting as a UInt32 stops the sign bit from spreading, so the count is never
            // negative.
            get { return (Int32)((UInt32)((Int32*)this.m_thumbnail_item)[4] >> 5); }
        }

        public Int64 ThumbnailOffset
        {
            get { return this.m_thumbnail_item->thumb_offset; }
        }

        #endregion
    }
}

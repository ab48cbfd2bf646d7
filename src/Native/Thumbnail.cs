/*
 * Describes an extracted thumbnail held in a native LibRaw struct: its format, size and color
 * count, plus its bytes as either a raw address and length or a managed array. Every member reads
 * through the stored pointer on each call, so the native struct must outlive this object.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_thumbnail_t = Interop.libraw_thumbnail_t;
    using System;

    public unsafe class Thumbnail
    {

        #region Instance Fields

        private libraw_thumbnail_t* m_thumbnail;

        #endregion
        internal Thumbnail(libraw_thumbnail_t* thumbnail)
        {
            this.m_thumbnail = thumbnail;
        }

        #region Properties  

        public ThumbnailFormat Format
        {
            // The enum cast is unchecked, so unknown formats come back as numbers.
            get { return (ThumbnailFormat)this.m_thumbnail->tformat; }
        }

        public Int32 Width
        {
            get { return this.m_thumbnail->twidth; }
        }

        public Int32 Height
        {
            get { return this.m_thumbnail->theight; }
        }

        public Int32 Colors
        {
            get { return this.m_thumbnail->tcolors; }
        }

        public Byte[] GetThumbnail()
        {
            var thumbnail = this.m_thumbnail;
            // Copies tlength bytes from thumb, reading the length at the time of the call so that
            // it matches ThumbnailBufferLength.
            var result = NativeMethods.CopyToArray((Byte*)thumbnail->thumb, (Int32)thumbnail->tlength, false);
            GC.KeepAlive(this);
            return result;
        }

        public IntPtr ThumbnailBuffer
        {
            get
            {
                // Raw address of the same bytes that GetThumbnail copies.
                var result = new IntPtr(this.m_thumbnail->thumb);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 ThumbnailBufferLength
        {
            get { return (Int32)this.m_thumbnail->tlength; }
        }
        #endregion
    }
}

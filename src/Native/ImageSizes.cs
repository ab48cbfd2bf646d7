/*
 * Reports raw sensor, visible area and output dimensions from a native LibRaw image_sizes struct,
 * read through a pointer on each access. Besides the raw fields, it builds WPF geometry values:
 * sizes, the margins around the visible area on all four sides, and the visible area's rectangle
 * within the raw frame. The pointer must remain valid while this object is in use.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_image_sizes_t = Interop.libraw_image_sizes_t;
    using System;
    using System.Windows;

    public unsafe class ImageSizes
    {
        private libraw_image_sizes_t* m_image_sizes;

        internal ImageSizes(libraw_image_sizes_t* image_sizes)
        {
            this.m_image_sizes = image_sizes;
        }

        public Int32 RawHeight
        {
            get { return this.m_image_sizes->raw_height; }
        }

        public Int32 RawWidth
        {
            get { return this.m_image_sizes->raw_width; }
        }

        public Size RawSize
        {
            get
            {
                var sizes = this.m_image_sizes;
                // Size takes the width first and then the height.
                var result = new Size(sizes->raw_width, sizes->raw_height);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 Height
        {
            get { return this.m_image_sizes->height; }
        }

        public Int32 Width
        {
            get { return this.m_image_sizes->width; }
        }

        public Size Size
        {
            get
            {
                var sizes = this.m_image_sizes;
                var result = new Size(sizes->width, sizes->height);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 TopMargin
        {
            get { return this.m_image_sizes->top_margin; }
        }

        public Int32 LeftMargin
        {
            get { return this.m_image_sizes->left_margin; }
        }

        public Thickness Margin
        {
            get
            {
                var sizes = this.m_image_sizes;
                var left = sizes->left_margin;
                var top = sizes->top_margin;
                // The right and bottom margins are what remains of the raw frame after the left or
                // top margin and the visible size. A raw width of 6048, a width of 6000 and a left
                // margin of 40 give a right margin of 8.
                var result = new Thickness(left, top, sizes->raw_width - sizes->width - left, sizes->raw_height - sizes->height - top);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32Rect Rect
        {
            get
            {
                var sizes = this.m_image_sizes;
                // X and Y are the left and top margins, so the rectangle places the visible area
                // inside the raw frame.
                var result = new Int32Rect(sizes->left_margin, sizes->top_margin, sizes->width, sizes->height);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 OutputHeight
        {
            get { return this.m_image_sizes->output_height; }
        }

        public Int32 OutputWidth
        {
            get { return this.m_image_sizes->output_width; }
        }

        public Size OutputSize
        {
            get
            {
                var sizes = this.m_image_sizes;
                var result = new Size(sizes->output_width, sizes->output_height);
                GC.KeepAlive(this);
                return result;
            }
        }

        public UInt32 RawPitch
        {
            get { return this.m_image_sizes->raw_pitch; }
        }

        public Double PixelAspect
        {
            get { return this.m_image_sizes->pixel_aspect; }
        }

        public Flip Flip
        {
            // The enum cast is unchecked, so undefined values pass through as numbers.
            get { return (Flip)this.m_image_sizes->flip; }
        }

        /// <summary>
        /// Returns boxed Int32Rect values in a ValueType array, so callers must unbox each element.
        /// </summary>
        public ValueType[] RawInsetCrops
        {
            get
            {
                const Int32 count = 2;
                var crops = new ValueType[count];
                for (int i = 0; i < count; i++)
                {
                    var sizes = this.m_image_sizes;
                    // The crops are read as consecutive groups of four Int32 starting at the first
                    // crop's first field, so crop i begins i * 4 ints later. Its four values
                    // become x, y, width and height in that order.
                    var crop = &sizes->raw_inset_crops_0_cleft + i * 4;
                    crops[i] = new Int32Rect(crop[0], 
                                             crop[1],
                                             crop[2], 
                                             crop[3]);
                }
                GC.KeepAlive(this);
                return crops;
            }
        }
    }
}

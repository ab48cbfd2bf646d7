/*
 * Enumerates the collection's frames through a LazyFrameEnumerator built over this collection, a
 * new one per call.
 */
namespace GalsaFen.LibRawWrapper
{
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;

    public partial class LibRawFrameCollection
    {
        public IEnumerator<BitmapFrame> GetEnumerator()
        {
            return new LazyFrameEnumerator(this);
        }
    }
}

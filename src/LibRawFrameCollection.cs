/*
 * Exposes each raw shot of an opened image as a BitmapFrame, decoding a shot only when it is first
 * indexed and keeping the result in a per-collection array. All frames come from one shared
 * processor: decoding a shot selects it on the processor and then runs full processing, so frame
 * requests pass through that processor one after another. The enumerator walks indices through the
 * indexer, so enumeration decodes and caches frames the same way.
 */
namespace GalsaFen.LibRawWrapper
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using GalsaFen.LibRawWrapper.Native;

    public partial class LibRawFrameCollection : IReadOnlyCollection<BitmapFrame>
    {
        private LibRawProcessor _libraw;
        private BitmapFrame[] _frames;

        internal LibRawFrameCollection(LibRawProcessor libraw)
        {
            this._libraw = libraw;
            // The cache is sized once from the shot count at construction, while Count reads the
            // count live from the processor on every call.
            this._frames = new BitmapFrame[libraw.ImageParameters.RawCount];
        }

        public virtual int Count
        {
            get
            {
                return this._libraw.ImageParameters.RawCount;
            }
        }

        public BitmapFrame this[int index]
        {
            get
            {
                if (index >= 0 && index < this.Count)
                {
                    if (this._frames[index] == null)
                    {
                        this._frames[index] = this.GetFrame(index);
                    }
                    return this._frames[index];
                }
                throw new IndexOutOfRangeException();
            }
        }

        private BitmapFrame GetFrame(int index)
        {
            // ShotSelect has to be set before GetProcessedBitmap, since processing uses whichever
            // shot the shared processor currently has selected.
            this._libraw.RawParameters.ShotSelect = index;
            return BitmapFrame.Create(this._libraw.GetProcessedBitmap());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal struct LazyFrameEnumerator : IEnumerator<BitmapFrame>
        {
            private int _index;
            private LibRawFrameCollection _collection;

            public LazyFrameEnumerator(LibRawFrameCollection collection)
            {
                this._collection = collection;
                this._index = -1;
            }

            public BitmapFrame Current
            {
                get
                {
                    if (this._index >= 0 && this._index < this._collection.Count)
                    {
                        return this._collection[this._index];
                    }
                    throw new InvalidOperationException();
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public void Reset()
            {
                this._index = -1;
            }

            /// <summary>
            /// With Count 2, the index goes from -1 to 0 (true), then 1 (true), then 2 (false).
            /// After that the guard returns false without moving, so Current keeps throwing.
            /// </summary>
            public bool MoveNext()
            {
                if (this._index >= this._collection.Count)
                {
                    return false;
                }
                this._index = this._index + 1;
                return this._index < this._collection.Count;
            }

            public void Dispose()
            {
            }
        }
    }
}

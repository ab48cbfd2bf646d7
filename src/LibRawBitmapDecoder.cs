/*
 * Decodes a camera raw image into WPF bitmaps by opening it with a LibRawProcessor, from a stream
 * or a local file path, and then applying output settings derived from the create and cache
 * options. Open has to run before Initialize, because Initialize reads the camera make and model
 * from the opened image. The processor stays open afterwards: Thumbnail decodes the embedded
 * preview on first use and caches it, and Frames hands the same processor to a collection that
 * decodes raw shots on demand.
 */
namespace GalsaFen.LibRawWrapper
{
    using System;
    using System.IO;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using GalsaFen.LibRawWrapper.Native;

    public class LibRawBitmapDecoder : DispatcherObject
    {
        private LibRawProcessor _libraw;
        private BitmapSource _thumbnail;
        private LibRawCodecInfo _codecInfo;

        public LibRawBitmapDecoder(Stream stream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOptions)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            this._libraw = new LibRawProcessor();
            this._libraw.Open(stream);
            this.Initialize(createOptions, cacheOptions);
        }

        public LibRawBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOptions)
        {
            if (bitmapUri == null)
            {
                throw new ArgumentNullException("bitmapUri");
            }
            // Non-file Uris are rejected before any processor is created; LocalPath turns a file
            // Uri into a path that Open accepts.
            if (!bitmapUri.IsFile)
            {
                throw new NotSupportedException("Only file based Uris are currently supported.");
            }
            this._libraw = new LibRawProcessor();
            this._libraw.Open(bitmapUri.LocalPath);
            this.Initialize(createOptions, cacheOptions);
        }

        private void Initialize(BitmapCreateOptions createOptions, BitmapCacheOption cacheOptions)
        {
            // Only Default and None reach the settings below; OnLoad, OnDemand or any other value
            // falls through the switch to the NotSupportedException.
            switch (cacheOptions)
            {
                case BitmapCacheOption.Default:
                case BitmapCacheOption.None:
                    this._codecInfo = new LibRawCodecInfo(this._libraw.ImageParameters.Make, this._libraw.ImageParameters.Model, LibRawProcessor.Version);
                    // Default output is 8 bits a sample. PreservePixelFormat raises it to 16.
                    // IgnoreColorProfile replaces the gamma with 1,1 and turns off auto scaling,
                    // so these later settings override the earlier ones.
                    this._libraw.OutputParameters.NoAutoBrightness = true;
                    this._libraw.OutputParameters.OutputBitsPerPixel = 8;
                    this._libraw.OutputParameters.SetGamma(2.4, 12.92);
                    if ((createOptions & BitmapCreateOptions.PreservePixelFormat) != 0)
                    {
                        this._libraw.OutputParameters.OutputBitsPerPixel = 16;
                    }
                    if ((createOptions & BitmapCreateOptions.IgnoreColorProfile) != 0)
                    {
                        this._libraw.OutputParameters.SetGamma(1d, 1d);
                        this._libraw.OutputParameters.NoAutoScale = true;
                    }
                    return;
            }
            throw new NotSupportedException("Caching is not supported.");
        }

        public BitmapSource Thumbnail
        {
            get
            {
                // VerifyAccess throws unless it is called on the thread that owns this object's
                // dispatcher.
                this.VerifyAccess();
                // A null result, which the processor returns for an unknown thumbnail format, is
                // not cached, so each later access asks the processor again.
                if (this._thumbnail == null)
                {
                    this._thumbnail = this._libraw.GetThumbnailBitmap();
                }
                return this._thumbnail;
            }
        }

        public BitmapCodecInfo CodecInfo
        {
            get
            {
                this.VerifyAccess();
                return this._codecInfo;
            }
        }

        public LibRawFrameCollection Frames
        {
            get
            {
                // Every access builds a new collection with an empty frame cache, so frames
                // decoded through one collection are not reused by the next.
                return new LibRawFrameCollection(this._libraw);
            }
        }
    }
}

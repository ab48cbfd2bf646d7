/*
 * Checks that metadata read at open time comes through the wrapper's typed views with the values
 * written into the generated test DNG. The tests cover camera identity and sizes, lens and capture
 * data, colour tables and thumbnails. They also check the null or empty values reported when data
 * is absent. Each test makes and disposes its own processor, and most open a freshly written file
 * by path.
 */
namespace GalsaFen.LibRawWrapper.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using GalsaFen.LibRawWrapper.Native;
    using Xunit;

    public class MetadataTests
    {
        [Fact]
        public void OpenByPathReadsImageParametersAndSizes()
        {
            using (var libraw = new LibRawProcessor())
            {
                libraw.Open(TestDng.Write());
                var image = libraw.ImageParameters;
                Assert.Equal(TestDng.Make, image.Make);
                Assert.Equal(TestDng.Model, image.Model);
                // For this file the normalized make and model equal the raw strings.
                Assert.Equal(TestDng.Make, image.NormalizedMake);
                Assert.Equal(TestDng.Model, image.NormalizedModel);
                Assert.Equal(CameraMaker.Canon, image.CameraMaker);
                Assert.Equal("Writer 1.0", image.Software);
                Assert.Equal(1, image.RawCount);
                // The wrapper reports the DNG version as a four-part Version.
                Assert.Equal(new Version(1, 4, 0, 0), image.DngVersion);
                Assert.Equal(3, image.Colors);
                Assert.Equal(0xB4B4B4B4u, image.Filters);
                Assert.Equal(ColorDescription.RGBG, image.ColorDescription);
                // Trailing NUL bytes are trimmed before comparing with the XMP text.
                Assert.Equal(TestDng.Xmp, Encoding.ASCII.GetString(image.GetXmpData()).TrimEnd('\0'));
                var sizes = libraw.Sizes;
                Assert.Equal(new Size(TestDng.Width, TestDng.Height), sizes.RawSize);
                // The rectangle spans the whole raw frame, so this file has no margins.
                Assert.Equal(new Int32Rect(0, 0, TestDng.Width, TestDng.Height), sizes.Rect);
                Assert.Equal(new Size(TestDng.Width, TestDng.Height), sizes.OutputSize);
                Assert.Equal(1d, sizes.PixelAspect);
                Assert.Equal(Flip.None, sizes.Flip);
                // Two entries, one per raw_inset_crops slot of the native sizes block.
                Assert.Equal(2, sizes.RawInsetCrops.Length);
            }
        }

        [Fact]
        public void OpenByStreamReadsTheSameFile()
        {
            using (var libraw = new LibRawProcessor())
            {
                // A MemoryStream opens the same bytes as the path and yields the same 16-bit
                // single-channel raw buffer after Unpack.
                libraw.Open(new MemoryStream(TestDng.Create()));
                Assert.Equal(TestDng.Model, libraw.ImageParameters.Model);
                Assert.Equal(TestDng.Width, libraw.Sizes.Width);
                libraw.Unpack();
                Assert.Equal(RawDataFormat.Short1, libraw.RawData.BufferFormat);
            }
        }

        [Fact]
        public void CaptureDataComesFromExifAndGps()
        {
            using (var libraw = new LibRawProcessor())
            {
                libraw.Open(TestDng.Write());
                var lens = libraw.Lens;
                Assert.Equal(24f, lens.MinimumFocalLength);
                Assert.Equal(70f, lens.MaximumFocalLength);
                // Apertures are compared to three decimal places because they are stored as
                // floats.
                Assert.Equal(2.8f, lens.MaximumApertureAtMinimumFocalLength, 3);
                Assert.Equal(4f, lens.MaximumApertureAtMaximumFocalLength, 3);
                Assert.Equal("Lensmaker", lens.LensMake);
                Assert.Equal("Zoom 24-70", lens.Lens);
                Assert.Equal("LENS456", lens.LensSerial);
                var other = libraw.Other;
                Assert.Equal(400f, other.IsoSpeed);
                // 1250 ticks of 100 ns make 125 µs, a 1/8000 s exposure.
                Assert.Equal(TimeSpan.FromTicks(1250), other.Shutter);
                Assert.Equal(2.8f, other.Aperture, 3);
                Assert.Equal(50f, other.FocalLength);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), other.Timestamp);
                Assert.Equal("A test scene", other.Description);
                Assert.Equal("Ann Artist", other.Artist);
                // The first raw GPS word reads 51, the same as the parsed latitude degrees.
                Assert.Equal(51, other.GetGpsData()[0]);
                var gps = other.ParsedGps;
                Assert.Equal(new[] { 51f, 30f, 15f }, new[] { gps.LatitudeDegrees, gps.LatitudeMinutes, gps.LatitudeSeconds });
                Assert.Equal(new[] { 0f, 7f, 30f }, new[] { gps.LongitudeDegrees, gps.LongitudeMinutes, gps.LongitudeSeconds });
                // Latitude ref N, longitude ref W and status A, joined into one string.
                Assert.Equal("NWA", new string(new[] { gps.LatitudeRef, gps.LongitudeRef, gps.Status }));
                Assert.Equal(120f, gps.Altitude);
                // Altitude stays a positive 120 while IsBelowSeaLevel carries the sign separately.
                Assert.True(gps.IsBelowSeaLevel);
                Assert.Equal(new TimeSpan(12, 34, 56), gps.Timestamp);
                Assert.Equal("BODY123", libraw.ShootingInfo.BodySerial);
                Assert.Equal(-1, libraw.ShootingInfo.ImageStabilization);
            }
        }

        [Fact]
        public void ColorDataReadsTheEngineTables()
        {
            using (var libraw = new LibRawProcessor())
            {
                libraw.Open(TestDng.Write());
                var color = libraw.Color;
                var curve = color.GetCurve();
                // 65536 entries, one for each 16-bit value; entry 1000 holding 1000 shows an
                // identity curve.
                Assert.Equal(65536, curve.Length);
                Assert.Equal(1000, curve[1000]);
                Assert.Equal(64, color.Black);
                Assert.Equal(4095, color.Maximum);
                // Four multipliers; the fourth is 0 for this three-colour file.
                Assert.Equal(new[] { 2f, 1f, 1.5f, 0f }, color.CameraWhiteBalance);
                Assert.Equal(2.2149f, color.DaylightWhiteBalance[0], 3);
                Assert.Equal(1.7098f, color.CameraTosRgb[0, 0], 3);
                Assert.Equal(-0.7393f, color.CameraTosRgb[0, 1], 3);
                Assert.Equal(new[] { 0, 0, 0, 0 }, color.GetPerChannelBlackCorrection().Correction);
                // With no per-channel black data, the correction is all zeros and the block is 0
                // by 0.
                Assert.Equal(new int[0, 0], color.GetPerChannelBlackCorrection().Block);
                Assert.Equal(4, color.GetBlackStatistics().Length);
                // The 64 native white values come back as rows of 8.
                Assert.Equal(8, color.WhiteBlock.GetLength(1));
                Assert.Equal("Canon EOS Test", color.UniqueCameraModel);
                Assert.Equal(TestDng.Profile, color.GetProfile());
                Assert.Equal(16, color.RawBitsPerPixel);
                Assert.Equal(ExifColorSpace.SRgb, color.ColorSpace);
                Assert.Empty(color.GetWhiteBalanceCoefficients());
                Assert.Empty(color.GetColorTemperatureCoefficients());
                // ExifLightSource.None is 0xFFFF, past the table's 256 rows.
                Assert.Throws<IndexOutOfRangeException>(() => color.GetWhiteBalanceCoefficient(ExifLightSource.None));
            }
        }

        [Fact]
        public void ThumbnailIsUnpackedWithTheFileBytes()
        {
            string path = TestDng.Write();
            using (var libraw = new LibRawProcessor())
            {
                libraw.Open(path);
                var item = Assert.Single(libraw.ThumbnailItems);
                Assert.Equal(new[] { TestDng.ThumbWidth, TestDng.ThumbHeight, 8, 3 }, new[] { item.Width, item.Height, item.BitsPerPixel, item.Colors });
                // The item's offset and length select exactly the thumbnail bytes within the file
                // on disk.
                Assert.Equal(TestDng.Thumbnail(), File.ReadAllBytes(path).Skip((int)item.ThumbnailOffset).Take(item.ThumbnailLength));
                libraw.UnpackThumbnail();
                // Unpacking the thumbnail sets the ThumbnailLoad bit in the progress word.
                Assert.True((libraw.Progress & Progress.ThumbnailLoad) != 0);
                var thumbnail = libraw.Thumbnail;
                Assert.Equal(ThumbnailFormat.Bitmap, thumbnail.Format);
                Assert.Equal(new[] { TestDng.ThumbWidth, TestDng.ThumbHeight, 3 }, new[] { thumbnail.Width, thumbnail.Height, thumbnail.Colors });
                Assert.Equal(TestDng.Thumbnail(), thumbnail.GetThumbnail());
                // The file holds one thumbnail, so index 1 is out of range.
                Assert.Throws<IndexOutOfRangeException>(() => libraw.UnpackThumbnail(1));
                libraw.Recycle();
                libraw.Open(path);
                libraw.UnpackThumbnail(0);
                // The thumbnail object taken before Recycle still returns the expected bytes after
                // reopening and unpacking index 0.
                Assert.Equal(TestDng.Thumbnail(), thumbnail.GetThumbnail());
            }
        }

        [Fact]
        public void AbsentDataReadsAsNullOrEmpty()
        {
            using (var libraw = new LibRawProcessor())
            {
                // Before any Open, optional data reads as null and the buffer format as None,
                // without throwing.
                Assert.Null(libraw.ImageParameters.DngVersion);
                Assert.Null(libraw.ImageParameters.GetXmpData());
                Assert.Null(libraw.Color.GetProfile());
                Assert.Null(libraw.Other.ParsedGps);
                Assert.Equal(RawDataFormat.None, libraw.RawData.BufferFormat);
                libraw.Open(TestDng.Write(thumbnail: false));
                Assert.Empty(libraw.ThumbnailItems);
                // With no thumbnail in the file, UnpackThumbnail completes and leaves the format
                // Unknown.
                libraw.UnpackThumbnail();
                Assert.Equal(ThumbnailFormat.Unknown, libraw.Thumbnail.Format);
            }
        }
    }
}

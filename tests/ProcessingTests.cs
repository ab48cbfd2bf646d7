/*
 * Drives the processor through unpacking and processing of the generated test DNG. The tests check
 * settings, progress events, the mapping of engine errors to exceptions, recycling and decoder
 * data. Helpers open a processor on a fresh file and copy the processed image into a 16-bit
 * buffer, and each test disposes its own processor.
 */
namespace GalsaFen.LibRawWrapper.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using GalsaFen.LibRawWrapper.Native;
    using Xunit;

    public unsafe class ProcessingTests
    {
        /// <summary>
        /// The caller owns the returned processor and must dispose it.
        /// </summary>
        private static LibRawProcessor Open()
        {
            var libraw = new LibRawProcessor();
            libraw.Open(TestDng.Write());
            return libraw;
        }

        /// <summary>
        /// Copies three 16-bit samples per pixel, so the stride is width * 6 bytes; bgr 1 asks for
        /// blue first and 0 for red first.
        /// </summary>
        private static ushort[] CopyImage(LibRawProcessor libraw, int width, int height, int bgr)
        {
            var pixels = new ushort[width * height * 3];
            fixed (ushort* scan0 = pixels)
            {
                libraw.CopyMemoryImage(scan0, width * 6, bgr);
            }
            return pixels;
        }

        [Fact]
        public void UnpackLoadsTheRawPixels()
        {
            using (var libraw = Open())
            {
                libraw.Unpack();
                Assert.True((libraw.Progress & Progress.LoadRaw) != 0);
                Assert.Equal(RawDataFormat.Short1, libraw.RawData.BufferFormat);
                var pixels = (ushort*)libraw.RawData.Buffer;
                // RawPitch is in bytes, so halving it gives the row length in 16-bit samples;
                // pixel (5, 7) sits at row 7, column 5.
                int pitch = (int)libraw.Sizes.RawPitch / 2;
                Assert.Equal(TestDng.Pixel(5, 7), pixels[7 * pitch + 5]);
                Assert.Equal(0, libraw.ErrorCount);
                Assert.False(libraw.IsFloatingPoint || libraw.HasFloatingPointData || libraw.IsSraw || libraw.IsNikonSraw);
                Assert.Equal(0, libraw.SrawMidpoint);
                Assert.Equal(-1, libraw.AdjustToRawInsetCrop(1));
                libraw.OutputParameters.HalfSize = true;
                libraw.AdjustSizesInfo();
                // AdjustSizesInfo recomputes output sizes from the current settings without
                // processing, so HalfSize halves the width at once.
                Assert.Equal(TestDng.Width / 2, libraw.Sizes.OutputWidth);
            }
        }

        [Fact]
        public void SettingsReachTheEngine()
        {
            using (var libraw = Open())
            {
                libraw.RawParameters.ShotSelect = 1;
                // The file holds one image, so shot 1 fails at Unpack; resetting to 0 lets the
                // next Unpack succeed.
                Assert.Throws<IndexOutOfRangeException>(() => libraw.Unpack());
                libraw.RawParameters.ShotSelect = 0;
                libraw.Unpack();
                // SubtractBlack throws before DcrawProcess has run and succeeds at the end, after
                // it.
                Assert.Throws<InvalidOperationException>(() => libraw.SubtractBlack());
                libraw.OutputParameters.HalfSize = true;
                libraw.OutputParameters.UserFlip = Flip.Rotate90Clockwise;
                libraw.OutputParameters.OutputBitsPerPixel = 16;
                libraw.OutputParameters.BadPixelsFilename = "missing.txt";
                libraw.DcrawProcess();
                // A missing bad-pixel file is reported as a warning, not thrown.
                Assert.Equal(Warnings.NoBadPixelMap, libraw.Warnings);
                // Rotate90Clockwise (6) swaps the axes and HalfSize halves them, so the copied
                // image is Height/2 wide and Width/2 high, while Sizes.OutputWidth still reports
                // the unrotated Width/2.
                int width = TestDng.Height / 2, height = TestDng.Width / 2;
                Assert.Equal(height, libraw.Sizes.OutputWidth);
                var rgb = CopyImage(libraw, width, height, 0);
                var bgr = CopyImage(libraw, width, height, 1);
                // With 16 bits per sample, at least one value exceeds the 8-bit range.
                Assert.Contains(rgb, value => value > 255);
                // The first pixel's samples come back reversed when bgr is 1.
                Assert.Equal(new[] { rgb[0], rgb[1], rgb[2] }, new[] { bgr[2], bgr[1], bgr[0] });
                libraw.OutputParameters.SetGammaToLinear();
                libraw.DcrawProcess();
                // Switching to linear gamma and processing again changes the pixels.
                Assert.NotEqual(rgb, CopyImage(libraw, width, height, 0));
                libraw.SubtractBlack();
            }
        }

        [Fact]
        public void ProgressReportsStagesAndCancels()
        {
            using (var libraw = Open())
            {
                var reports = new List<string>();
                LibRawProgressEventHandler handler = (sender, e) =>
                {
                    Assert.Same(libraw, sender);
                    reports.Add(e.Stage + " " + e.Iteration + "/" + e.Expected + " " + e.Description);
                };
                libraw.ProgressChanged += handler;
                libraw.Unpack();
                libraw.DcrawProcess();
                // Each report reads as the stage, then iteration/expected, then the description.
                Assert.Contains("ScaleColors 0/2 Scaling colors", reports);
                Assert.Contains("ConvertRgb 1/2 Converting to RGB", reports);
                Assert.True((libraw.Progress & (Progress.ScaleColors | Progress.ConvertRgb)) == (Progress.ScaleColors | Progress.ConvertRgb));
                // Raising with a null sender still reaches the handler with the processor as
                // sender, as the handler's Assert.Same requires.
                libraw.raise_ProgressChanged(null, new LibRawProgressEventArgs(Progress.Flip, 0, 1));
                Assert.StartsWith("Flip 0/1", reports.Last());
                libraw.ProgressChanged -= handler;
                reports.Clear();
                libraw.DcrawProcess();
                // After the handler is removed, a further run adds no reports.
                Assert.Empty(reports);
                libraw.ProgressChanged += (sender, e) => e.Cancel = true;
                // A handler that sets Cancel makes DcrawProcess throw OperationCanceledException.
                Assert.Throws<OperationCanceledException>(() => libraw.DcrawProcess());
            }
        }

        [Fact]
        public void EngineFacts()
        {
            // Version and VersionString must agree, and the camera list must contain DNG and no
            // null entries.
            Assert.Equal(new Version(0, 20, 2), LibRawProcessor.Version);
            Assert.StartsWith("0.20.2", LibRawProcessor.VersionString);
            var cameras = LibRawProcessor.GetSupportedCameras();
            Assert.Contains("Adobe Digital Negative (DNG)", cameras);
            Assert.DoesNotContain(null, cameras);
        }

        [Fact]
        public void EngineErrorsBecomeExceptions()
        {
            using (var libraw = new LibRawProcessor())
            {
                // Calls that need an opened file throw InvalidOperationException on a fresh
                // processor.
                Assert.Throws<InvalidOperationException>(() => libraw.Unpack());
                Assert.Throws<InvalidOperationException>(() => libraw.GetDecoderInfo());
                // 4096 zero bytes are not a recognised format and give NotSupportedException; a
                // missing path gives IOException.
                Assert.Throws<NotSupportedException>(() => libraw.Open(new MemoryStream(new byte[4096])));
                Assert.Throws<IOException>(() => libraw.Open(Path.Combine(Path.GetTempPath(), "missing.dng")));
                libraw.Open(TestDng.Write(thumbnail: false));
                libraw.UnpackThumbnail();
                libraw.Dispose();
                // A second Dispose is allowed, and the using block then disposes a third time.
                libraw.Dispose();
                // After disposal the native call fails and surfaces as Win32Exception.
                Assert.Throws<Win32Exception>(() => libraw.Unpack());
            }
        }

        [Fact]
        public void RecycleLetsTheProcessorOpenAnotherFile()
        {
            using (var libraw = new LibRawProcessor())
            {
                libraw.Open(new MemoryStream(TestDng.Create()));
                // After RecycleStream the parsed metadata stays readable, yet Unpack then fails.
                libraw.RecycleStream();
                Assert.Equal(TestDng.Model, libraw.ImageParameters.Model);
                Assert.Throws<InvalidOperationException>(() => libraw.Unpack());
                libraw.Recycle();
                // Recycle clears metadata to empty strings and resets the progress word to Start,
                // after which another file opens normally.
                Assert.Equal("", libraw.ImageParameters.Model);
                Assert.Equal(Progress.Start, libraw.Progress);
                libraw.Open(TestDng.Write(thumbnail: false));
                Assert.Empty(libraw.ThumbnailItems);
                libraw.Unpack();
            }
        }

        [Fact]
        public void DecoderInfoNamesTheDecoder()
        {
            using (var libraw = Open())
            {
                var decoder = libraw.GetDecoderInfo();
                Assert.Equal("packed_dng_load_raw()", decoder.Name);
                // The DNG decoder reports its name and the AdobeCopyPixel flag.
                Assert.True(decoder.Flags.HasFlag(DecoderFlags.AdobeCopyPixel));
            }
        }

        [Fact]
        public void OutputParametersMapTheEngineSentinels()
        {
            using (var libraw = Open())
            {
                var output = libraw.OutputParameters;
                // The engine's values for unset options read back as null.
                Assert.Null(output.UserFlip);
                Assert.Null(output.UserQuality);
                Assert.Null(output.UserBlackLevel);
                Assert.Null(output.UserBlackCorrection);
                Assert.Null(output.UserSaturation);
                Assert.Null(output.UserMultipliers);
                Assert.Equal(new[] { 0.45, 4.5 }, output.Gamma.Take(2));
                output.UserBlackLevel = 5;
                output.HighlightRebuildFactor = 7;
                output.OutputProfileFilename = "out.icc";
                libraw.AdjustSizesInfo();
                // Values set before AdjustSizesInfo survive it, and a rebuild factor of 7 reads
                // back as HighlightMode.Rebuild.
                Assert.Equal(5, output.UserBlackLevel);
                Assert.Equal(HighlightMode.Rebuild, output.HighlightMode);
                Assert.Equal("out.icc", output.OutputProfileFilename);
                output.OutputProfileFilename = null;
                // Setting the file name to null reads back as null.
                Assert.Null(output.OutputProfileFilename);
            }
        }
    }
}

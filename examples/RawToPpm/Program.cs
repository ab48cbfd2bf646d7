/*
 * Opens the raw file named by the first argument and prints the camera, size and capture data read
 * at open time. It then unpacks and processes the image and copies the result into a managed
 * buffer of 8-bit RGB triples. That buffer follows a binary PPM header in the file named by the
 * second argument. Open must come before the metadata reads, and Unpack and DcrawProcess must both
 * run before the image is copied.
 */
namespace GalsaFen.LibRawWrapper.Example
{
    using System;
    using System.IO;
    using System.Text;
    using GalsaFen.LibRawWrapper.Native;

    /// <summary>
    /// Prints a raw file's camera, size and capture data, processes it and writes the image as a
    /// binary PPM: RawToPpm.exe photo.dng photo.ppm
    /// </summary>
    internal static class Program
    {
        private static unsafe int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RawToPpm.exe <raw file> <output.ppm>");
                // Exit code 2 marks a usage error, apart from the 0 of a completed run.
                return 2;
            }
            using (var libraw = new LibRawProcessor())
            {
                libraw.Open(args[0]);
                var other = libraw.Other;
                Console.WriteLine("Camera:   {0} {1}", libraw.ImageParameters.Make, libraw.ImageParameters.Model);
                Console.WriteLine("Size:     {0} x {1}", libraw.Sizes.Width, libraw.Sizes.Height);
                Console.WriteLine("Lens:     {0}", libraw.Lens.Lens);
                Console.WriteLine("ISO:      {0}", other.IsoSpeed);
                Console.WriteLine("Shutter:  {0} s", other.Shutter.TotalSeconds);
                Console.WriteLine("Aperture: f/{0}", other.Aperture);
                Console.WriteLine("Focal:    {0} mm", other.FocalLength);
                Console.WriteLine("Taken:    {0:yyyy-MM-dd HH:mm:ss}", other.Timestamp);

                libraw.Unpack();
                libraw.DcrawProcess();
                // Both sizes are read after DcrawProcess, since settings such as half size change
                // them.
                int width = libraw.Sizes.OutputWidth, height = libraw.Sizes.OutputHeight;
                // A flip that transposes the image swaps the output's width and height.
                if (((int)libraw.Sizes.Flip & 4) != 0)
                {
                    (width, height) = (height, width);
                }
                // Three bytes per pixel with no row padding, so a 6000 x 4000 output takes
                // 72,000,000 bytes.
                var pixels = new byte[width * height * 3];
                fixed (byte* scan0 = pixels)
                {
                    // The stride is width * 3 bytes, and the last argument 0 keeps R, G, B order,
                    // which is the order P6 samples take.
                    libraw.CopyMemoryImage(scan0, width * 3, 0);
                }
                using (var ppm = File.Create(args[1]))
                {
                    // P6, the width and height, and a maximum of 255 tell a reader to expect one
                    // byte per sample.
                    var header = Encoding.ASCII.GetBytes(string.Format("P6\n{0} {1}\n255\n", width, height));
                    ppm.Write(header, 0, header.Length);
                    ppm.Write(pixels, 0, pixels.Length);
                }
                Console.WriteLine("Wrote {0}: {1} x {2}", args[1], width, height);
            }
            return 0;
        }
    }
}

/*
 * Builds a minimal little-endian TIFF/DNG image in memory, with known pixel values and metadata,
 * so tests can compare what a reader returns against these constants. Create writes the raw pixel
 * data first, then the Exif and GPS directories, then, optionally, the thumbnail pixels with the
 * raw directory as a sub-IFD, and finally the main directory. Each directory gets its offset from
 * WriteIfd and is referenced through a LONG pointer entry. The header's first-IFD offset is
 * patched last, because the main directory is written at the end of the stream.
 */
namespace GalsaFen.LibRawWrapper.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Writes a small DNG: an RGGB mosaic of 16-bit pixels with capture data, GPS, XMP and,
    /// optionally, an 8-bit RGB thumbnail as the main image.
    /// </summary>
    internal static class TestDng
    {
        public const int Width = 32, Height = 24, ThumbWidth = 16, ThumbHeight = 12;
        public const string Make = "Canon", Model = "EOS Test", Xmp = "<x:xmpmeta xmlns:x='adobe:ns:meta/'/>";
        public static readonly byte[] Profile = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Deterministic test pattern that keeps every sample between 64 and 4063. For example,
        /// (0,0) gives 64 and (1,0) gives 64+97=161.
        /// </summary>
        public static ushort Pixel(int x, int y) => (ushort)(64 + (x * 97 + y * 31) % 4000);

        /// <summary>
        /// Interleaved RGB bytes (576 of them) whose values wrap modulo 256. For example, byte 40
        /// is (byte)280=24.
        /// </summary>
        public static byte[] Thumbnail() => Enumerable.Range(0, ThumbWidth * ThumbHeight * 3).Select(i => (byte)(i * 7)).ToArray();

        public static string Write(bool thumbnail = true)
        {
            // Each call creates a new uniquely named temp file, and nothing here deletes it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dng");
            File.WriteAllBytes(path, Create(thumbnail));
            return path;
        }

        public static byte[] Create(bool thumbnail = true)
        {
            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            // Writes "II" for little-endian, then the magic number 42, then a zero placeholder at
            // offset 4 for the first-IFD pointer.
            w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 0, 0, 0, 0 });

            var raw = new List<Entry>
            {
                Long(254, 0), Long(256, Width), Long(257, Height), Short(258, 16), Short(259, 1),
                Short(262, 32803), Short(277, 1), Long(278, Height), Short(284, 1),
                Short(33421, 2, 2), Bytes(33422, 1, 0, 1, 1, 2), Long(50717, 4095), Long(50714, 64),
                Long(50719, 2, 2), Long(50720, 28, 20),
            };
            // With the 8-byte header already written, the 1536-byte strip lands at offset 8,
            // stored row by row as little-endian ushorts.
            long rawPixels = Blob(w, Enumerable.Range(0, Width * Height)
                .SelectMany(i => BitConverter.GetBytes(Pixel(i % Width, i / Width))).ToArray());
            raw.Add(Long(273, (uint)rawPixels));
            raw.Add(Long(279, Width * Height * 2));

            var exif = new List<Entry>
            {
                Rational(33434, 1, 8000), Rational(33437, 28, 10), Short(34855, 400),
                Ascii(36867, "2024:05:06 07:08:09"), Rational(37378, 3, 1), Rational(37386, 50, 1),
                Short(40961, 1), Ascii(42033, "BODY123"),
                Rational(42034, 24, 1, 70, 1, 28, 10, 40, 10), Ascii(42035, "Lensmaker"),
                Ascii(42036, "Zoom 24-70"), Ascii(42037, "LENS456"),
            };
            var gps = new List<Entry>
            {
                Bytes(0, 1, 2, 2, 0, 0), Ascii(1, "N"), Rational(2, 51, 1, 30, 1, 15, 1),
                Ascii(3, "W"), Rational(4, 0, 1, 7, 1, 30, 1), Bytes(5, 1, 1), Rational(6, 120, 1),
                Rational(7, 12, 1, 34, 1, 56, 1), Ascii(9, "A"),
            };
            var main = new List<Entry>
            {
                Ascii(271, Make), Ascii(272, Model), Short(274, 1), Ascii(305, "Writer 1.0"),
                Ascii(306, "2024:05:06 07:08:09"), Ascii(315, "Ann Artist"), Ascii(270, "A test scene"),
                Bytes(700, 1, Encoding.ASCII.GetBytes(Xmp)), Bytes(34675, 7, Profile),
                Bytes(50706, 1, 1, 4, 0, 0), Ascii(50708, "Canon EOS Test"),
                SRational(50721, 8, 10, -2, 10, -1, 10, -3, 10, 11, 10, 2, 10, -1, 10, 2, 10, 6, 10),
                Short(50778, 21), Rational(50728, 1, 2, 1, 1, 2, 3), Rational(50727, 1, 1, 1, 1, 1, 1),
                Long(34665, (uint)WriteIfd(w, exif)), Long(34853, (uint)WriteIfd(w, gps)),
            };
            // With a thumbnail, IFD0 describes the 8-bit RGB image and points to the raw directory
            // through tag 330. Without one, the raw tags merge directly into IFD0.
            if (thumbnail)
            {
                long thumbPixels = Blob(w, Thumbnail());
                main.AddRange(new[]
                {
                    Long(254, 1), Long(256, ThumbWidth), Long(257, ThumbHeight), Short(258, 8, 8, 8),
                    Short(259, 1), Short(262, 2), Short(277, 3), Long(278, ThumbHeight), Short(284, 1),
                    Long(273, (uint)thumbPixels), Long(279, ThumbWidth * ThumbHeight * 3),
                    Long(330, (uint)WriteIfd(w, raw)),
                });
            }
            else
            {
                main.AddRange(raw);
            }
            // Written last so that all sub-directories and blobs already have known offsets.
            long first = WriteIfd(w, main);
            // Seeks back to overwrite the header placeholder. ToArray returns the whole buffer
            // whatever the position is.
            file.Position = 4;
            w.Write((uint)first);
            return file.ToArray();
        }

        private struct Entry
        {
            public ushort Tag, Type;
            public int Count;
            public byte[] Value;
        }

        private static Entry NewEntry(ushort tag, ushort type, int count, byte[] value) =>
            new Entry { Tag = tag, Type = type, Count = count, Value = value };

        /// <summary>
        /// The count includes the terminating NUL. For example, "N" is stored as 2 bytes and fits
        /// inline.
        /// </summary>
        private static Entry Ascii(ushort tag, string value) => NewEntry(tag, 2, value.Length + 1, Encoding.ASCII.GetBytes(value + "\0"));

        private static Entry Bytes(ushort tag, ushort type, params byte[] value) => NewEntry(tag, type, value.Length, value);

        private static Entry Short(ushort tag, params ushort[] value) => NewEntry(tag, 3, value.Length, value.SelectMany(BitConverter.GetBytes).ToArray());

        private static Entry Long(ushort tag, params uint[] value) => NewEntry(tag, 4, value.Length, value.SelectMany(BitConverter.GetBytes).ToArray());

        /// <summary>
        /// Count is the number of numerator/denominator pairs, so 3 pairs give 24 bytes, which
        /// always go to a blob.
        /// </summary>
        private static Entry Rational(ushort tag, params uint[] value) => NewEntry(tag, 5, value.Length / 2, value.SelectMany(BitConverter.GetBytes).ToArray());

        private static Entry SRational(ushort tag, params int[] value) => NewEntry(tag, 10, value.Length / 2, value.SelectMany(BitConverter.GetBytes).ToArray());

        /// <summary>
        /// Appends at the current stream end and pads to an even length, so that later offsets stay
        /// word-aligned. For example, a 15-byte string takes 16 bytes.
        /// </summary>
        private static long Blob(BinaryWriter w, byte[] bytes)
        {
            long offset = w.BaseStream.Position;
            w.Write(bytes);
            if (w.BaseStream.Position % 2 != 0)
            {
                w.Write((byte)0);
            }
            return offset;
        }

        /// <summary>
        /// Writes the values that don't fit in an entry, then the directory; returns its offset.
        /// </summary>
        private static long WriteIfd(BinaryWriter w, List<Entry> entries)
        {
            // Sorts entries by tag, because TIFF readers expect ascending tag order within a
            // directory.
            entries = entries.OrderBy(e => e.Tag).ToList();
            // Values longer than 4 bytes are written out as blobs and replaced by their offset.
            // Shorter ones are zero-padded to 4 bytes inline. ToList forces these writes before
            // the directory offset is taken, so the directory follows its data.
            var values = entries.Select(e => e.Value.Length > 4 ? BitConverter.GetBytes((uint)Blob(w, e.Value)) : e.Value.Concat(new byte[4 - e.Value.Length]).ToArray()).ToList();
            long offset = w.BaseStream.Position;
            w.Write((ushort)entries.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                w.Write(entries[i].Tag);
                w.Write(entries[i].Type);
                // Count is an int, so it occupies the 4-byte count field.
                w.Write(entries[i].Count);
                w.Write(values[i]);
            }
            // A zero next-IFD offset ends the chain, so each directory stands alone.
            w.Write(0u);
            return offset;
        }
    }
}

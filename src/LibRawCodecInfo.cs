/*
 * Describes the raw decoder to WPF imaging as a BitmapCodecInfo. The camera make, model and engine
 * version come from the constructor, and every other property returns a fixed value. The decoder
 * builds one instance per image from the opened image's parameters, so the device properties
 * describe that one file rather than every camera the engine supports.
 */
namespace GalsaFen.LibRawWrapper
{
    using System;
    using System.Windows.Media.Imaging;

    internal class LibRawCodecInfo : BitmapCodecInfo
    {
        private string _deviceManufacturer;
        private string _deviceModels;
        private Version _librawVersion;

        internal LibRawCodecInfo(string deviceManufacturer, string deviceModels, Version version)
        {
            this._deviceManufacturer = deviceManufacturer;
            this._deviceModels = deviceModels;
            this._librawVersion = version;
        }

        public override string Author
        {
            get
            {
                return "LibRaw LLC (info@libraw.org)";
            }
        }
        public override Guid ContainerFormat
        {
            get
            {
                // A new Guid is parsed from the same literal on each call, so repeated reads
                // compare equal.
                return new Guid("{c1fc85cb-d64f-478b-a4ec-69adc9ee1392}");
            }
        }
        public override string DeviceManufacturer
        {
            get
            {
                return this._deviceManufacturer;
            }
        }
        public override string DeviceModels
        {
            get
            {
                return this._deviceModels;
            }
        }
        public override string FileExtensions
        {
            get
            {
                // The list is comma separated with leading dots; MimeTypes lists the same 17
                // formats in the same order, each with the image/ prefix.
                return ".ARW,.CR2,.CRW,.ERF,.KDC,.MRW,.NEF,.NRW,.ORF,.PEF,.RAF,.RAW,.RW2,.RWL,.SR2,.SRW,.DNG";
            }
        }
        public override string FriendlyName
        {
            get
            {
                return "LibRaw Decoder";
            }
        }
        public override string MimeTypes
        {
            get
            {
                return "image/ARW,image/CR2,image/CRW,image/ERF,image/KDC,image/MRW,image/NEF,image/NRW,image/ORF,image/PEF,image/RAF,image/RAW,image/RW2,image/RWL,image/SR2,image/SRW,image/DNG";
            }
        }
        public override Version SpecificationVersion
        {
            get
            {
                return new Version(1, 0);
            }
        }
        public override bool SupportsAnimation
        {
            get
            {
                return false;
            }
        }
        public override bool SupportsLossless
        {
            get
            {
                return true;
            }
        }
        public override bool SupportsMultipleFrames
        {
            get
            {
                // Matches the frame collection, which exposes one frame for each raw shot counted
                // in the image parameters.
                return true;
            }
        }
        public override Version Version
        {
            get
            {
                // This is the engine version passed in by the decoder from
                // LibRawProcessor.Version, separate from the fixed SpecificationVersion.
                return this._librawVersion;
            }
        }
    }
}

// Replacement for fo-dicom 4 (not served by the registry here): tags and the VR of pixel data.
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Enums;

namespace Dicom
{
    public sealed class DicomTag
    {
        internal readonly uint Number;

        internal DicomTag(uint number)
        {
            Number = number;
        }

        public static readonly DicomTag ReferencedSOPInstanceUID = new DicomTag(0x00081155);
        public static readonly DicomTag FrameOfReferenceUID = new DicomTag(0x00200052);
        public static readonly DicomTag ReferencedFrameOfReferenceSequence = new DicomTag(0x30060010);
        public static readonly DicomTag StructureSetROISequence = new DicomTag(0x30060020);
        public static readonly DicomTag ReferencedFrameOfReferenceUID = new DicomTag(0x30060024);
        public static readonly DicomTag ReferencedRTPlanSequence = new DicomTag(0x300C0002);

        // "gggg,eeee", with or without the parentheses.
        public static DicomTag Parse(string s)
        {
            return new DicomTag(Tag.ParseNumber(s.Trim('(', ')').Replace(",", "")));
        }

        // Two tags with the same numbers are equal.
        public override bool Equals(object obj)
        {
            return obj is DicomTag other && other.Number == Number;
        }

        public override int GetHashCode()
        {
            return (int)Number;
        }

        public override string ToString()
        {
            return string.Format("({0:X4},{1:X4})", Number >> 16, Number & 0xFFFF);
        }
    }

    public sealed class DicomVR
    {
        internal readonly VR VR;

        private DicomVR(VR vr)
        {
            VR = vr;
        }

        /// <summary>
        /// Only OB is defined in this stub, unlike fo-dicom, whose DicomVR has a static field for
        /// every VR.
        /// </summary>
        public static readonly DicomVR OB = new DicomVR(VR.OB);
    }
}

// Replacement for Evil DICOM and fo-dicom 4 (not served by the registry here): the one reader of
// Part 10 files for both.
using System;
using System.IO;
using System.Text;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Enums;
using EvilDICOM.Core.Helpers;
using EvilDICOM.Core.Interfaces;

namespace EvilDICOM.Core.IO.Reading
{
    internal class DICOMFileReader
    {
        internal const uint Item = 0xFFFEE000, ItemDelimitation = 0xFFFEE00D, SequenceDelimitation = 0xFFFEE0DD;
        internal const uint UndefinedLength = 0xFFFFFFFF;

        private readonly byte[] bytes;
        private int position;
        // The file meta is always explicit VR; the dataset follows its transfer syntax.
        private bool explicitVR = true;
        private Encoding encoding = CharacterSet.Of(null);

        private DICOMFileReader(byte[] bytes)
        {
            this.bytes = bytes;
        }

        // stop, when given, ends the reading before the first top-level element it is true for.
        internal static DICOMObject Read(string path, Func<uint, bool> stop)
        {
            var reader = new DICOMFileReader(File.ReadAllBytes(path));
            // A file without the 128-byte preamble and DICM is rejected here, while fo-dicom can
            // also open a dataset that has no preamble.
            if (reader.bytes.Length < 132 || Encoding.ASCII.GetString(reader.bytes, 128, 4) != "DICM")
            {
                throw new InvalidDataException(path + " is not a DICOM file: no DICM after the 128-byte preamble.");
            }
            reader.position = 132;
            var dcm = new DICOMObject();
            reader.ReadElements(dcm, reader.bytes.Length, tag => tag >> 16 != 0x0002);
            var syntax = dcm.Get(TagHelper.TransferSyntaxUID.Number);
            // Only the choice of explicit or implicit VR follows the transfer syntax; tags,
            // lengths and numbers are always read through BitConverter, while fo-dicom and Evil
            // DICOM also read big endian transfer syntaxes.
            reader.explicitVR = TransferSyntax.IsExplicitVR(syntax == null ? null : ElementFactory.TextOf(syntax));
            reader.ReadElements(dcm, reader.bytes.Length, stop);
            return dcm;
        }

        // Reads elements into dcm up to end, or up to an item delimitation, which is consumed.
        private void ReadElements(DICOMObject dcm, int end, Func<uint, bool> stop)
        {
            while (position < end)
            {
                uint tag = PeekTag();
                if (stop != null && stop(tag)) return;
                if (tag == ItemDelimitation)
                {
                    position += 8;
                    return;
                }
                dcm.Elements.Add(ReadElement());
            }
        }

        private IDICOMElement ReadElement()
        {
            var tag = new Tag(ReadTag());
            VR vr;
            uint length;
            if (explicitVR)
            {
                vr = (VR)Enum.Parse(typeof(VR), Encoding.ASCII.GetString(Take(2)));
                if (VRInfo.HasLongLength(vr))
                {
                    Take(2);
                    length = ReadUInt32();
                }
                else length = BitConverter.ToUInt16(Take(2), 0);
            }
            else
            {
                vr = DICOMDictionary.VROf(tag.Number);
                length = ReadUInt32();
                // An unknown element is a sequence when its length is undefined or it starts with an item.
                if (vr == VR.UN && (length == UndefinedLength || (length != 0 && PeekTag() == Item))) vr = VR.SQ;
            }

            if (vr == VR.SQ) return ReadSequence(tag, length);
            if (length == UndefinedLength) return ReadEncapsulated(tag, vr);
            byte[] value = Take(length);
            if (!VRInfo.IsText(vr)) return new BinaryElement(tag, vr, value);
            // Trailing spaces and NULs are padding.
            string text = encoding.GetString(value).TrimEnd(' ', '\0');
            if (tag.Number == TagHelper.SpecificCharacterSet.Number) encoding = CharacterSet.Of(text);
            return ElementFactory.FromText(tag, vr, text);
        }

        private Sequence ReadSequence(Tag tag, uint length)
        {
            var sequence = new Sequence { Tag = tag };
            int end = length == UndefinedLength ? bytes.Length : position + (int)length;
            while (position < end)
            {
                uint itemTag = ReadTag();
                uint itemLength = ReadUInt32();
                if (itemTag == SequenceDelimitation) break;
                if (itemTag != Item) throw new InvalidDataException("An item was expected in sequence " + tag.Number.ToString("X8") + ".");
                var item = new DICOMObject();
                ReadElements(item, itemLength == UndefinedLength ? bytes.Length : position + (int)itemLength, null);
                sequence.Data.Add(item);
            }
            return sequence;
        }

        // Encapsulated pixel data: its items (offset table and fragments) are kept as they are.
        private BinaryElement ReadEncapsulated(Tag tag, VR vr)
        {
            // The offset table and the fragments stay one byte array, headers included, whereas
            // fo-dicom keeps encapsulated pixel data as a fragment sequence with a separate offset
            // table and fragments.
            int start = position;
            while (true)
            {
                uint itemTag = ReadTag();
                uint itemLength = ReadUInt32();
                if (itemTag == SequenceDelimitation) break;
                if (itemTag != Item) throw new InvalidDataException("A fragment was expected in " + tag.Number.ToString("X8") + ".");
                Take(itemLength);
            }
            var items = new byte[position - 8 - start];
            Array.Copy(bytes, start, items, 0, items.Length);
            return new BinaryElement(tag, vr, items) { Encapsulated = true };
        }

        private uint PeekTag()
        {
            uint tag = ReadTag();
            position -= 4;
            return tag;
        }

        private uint ReadTag()
        {
            byte[] tag = Take(4);
            return (uint)BitConverter.ToUInt16(tag, 0) << 16 | BitConverter.ToUInt16(tag, 2);
        }

        private uint ReadUInt32()
        {
            return BitConverter.ToUInt32(Take(4), 0);
        }

        private byte[] Take(uint count)
        {
            if (count > bytes.Length - position) throw new InvalidDataException("The file ends inside an element.");
            var taken = new byte[count];
            Array.Copy(bytes, position, taken, 0, (int)count);
            position += (int)count;
            return taken;
        }
    }
}

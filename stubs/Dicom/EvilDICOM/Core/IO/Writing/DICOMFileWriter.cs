// Replacement for Evil DICOM and fo-dicom 4 (not served by the registry here): the one writer of
// Part 10 files for both.
using System;
using System.IO;
using System.Linq;
using System.Text;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Enums;
using EvilDICOM.Core.Helpers;
using EvilDICOM.Core.Interfaces;
using static EvilDICOM.Core.IO.Reading.DICOMFileReader;

namespace EvilDICOM.Core.IO.Writing
{
    internal static class DICOMFileWriter
    {
        // Preamble, DICM, the file meta with its group length, then the dataset in the transfer
        // syntax it was read in (explicit VR little endian for a new object).
        internal static void Write(string path, DICOMObject dcm)
        {
            // The file meta names the dataset's SOP class and instance.
            CopyUID(dcm, TagHelper.SOPClassUID, TagHelper.MediaStorageSOPClassUID);
            CopyUID(dcm, TagHelper.SOPInstanceUID, TagHelper.MediaStorageSOPInstanceUID);
            if (dcm.Get(TagHelper.TransferSyntaxUID.Number) == null)
            {
                dcm.ReplaceOrAdd(ElementFactory.FromText(TagHelper.TransferSyntaxUID, VR.UI, TransferSyntax.ExplicitVRLittleEndian));
            }
            // Only the VR form follows the transfer syntax; tags, lengths and values are always
            // written through BinaryWriter's little-endian order, while fo-dicom and Evil DICOM
            // write big endian transfer syntaxes in big endian.
            bool explicitVR = TransferSyntax.IsExplicitVR(ElementFactory.TextOf(dcm.Get(TagHelper.TransferSyntaxUID.Number)));
            Encoding encoding = dcm.TextEncoding;

            var meta = new MemoryStream();
            using (var metaWriter = new BinaryWriter(meta))
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                foreach (var element in dcm.Elements.Where(e => e.Tag.Number >> 16 == 0x0002 && e.Tag.Number != TagHelper.FileMetaInformationGroupLength.Number))
                {
                    WriteElement(metaWriter, element, true, encoding);
                }
                metaWriter.Flush();
                writer.Write(new byte[128]);
                writer.Write(Encoding.ASCII.GetBytes("DICM"));
                WriteElement(writer, new BinaryElement(TagHelper.FileMetaInformationGroupLength, VR.UL, BitConverter.GetBytes((uint)meta.Length)), true, encoding);
                meta.WriteTo(writer.BaseStream);
                foreach (var element in dcm.Elements.Where(e => e.Tag.Number >> 16 != 0x0002))
                {
                    WriteElement(writer, element, explicitVR, encoding);
                }
            }
        }

        private static void CopyUID(DICOMObject dcm, Tag from, Tag to)
        {
            var uid = dcm.Get(from.Number);
            if (uid != null) dcm.ReplaceOrAdd(ElementFactory.FromText(to, VR.UI, ElementFactory.TextOf(uid)));
        }

        private static void WriteElement(BinaryWriter writer, IDICOMElement element, bool explicitVR, Encoding encoding)
        {
            VR vr = ((IElement)element).VR;
            WriteTag(writer, element.Tag.Number);
            var sequence = element as Sequence;
            var binary = element as BinaryElement;
            // Sequences and items are written with undefined length and delimiters.
            if (sequence != null)
            {
                WriteHeader(writer, vr, UndefinedLength, explicitVR);
                foreach (var item in sequence.Data)
                {
                    WriteTag(writer, Item);
                    writer.Write(UndefinedLength);
                    foreach (var nested in item.Elements) WriteElement(writer, nested, explicitVR, encoding);
                    WriteTag(writer, ItemDelimitation);
                    writer.Write(0u);
                }
                WriteTag(writer, SequenceDelimitation);
                writer.Write(0u);
            }
            else if (binary != null && binary.Encapsulated)
            {
                WriteHeader(writer, vr, UndefinedLength, explicitVR);
                writer.Write(binary.Data);
                WriteTag(writer, SequenceDelimitation);
                writer.Write(0u);
            }
            else
            {
                byte[] value = binary != null ? binary.Data : encoding.GetBytes(ElementFactory.TextOf(element));
                // Values have even length: UI and binary values are padded with NUL, text with a space.
                bool padded = value.Length % 2 == 1;
                WriteHeader(writer, vr, (uint)value.Length + (padded ? 1u : 0u), explicitVR);
                writer.Write(value);
                if (padded) writer.Write(vr == VR.UI || binary != null ? (byte)0 : (byte)' ');
            }
        }

        private static void WriteHeader(BinaryWriter writer, VR vr, uint length, bool explicitVR)
        {
            if (!explicitVR)
            {
                writer.Write(length);
                return;
            }
            writer.Write(Encoding.ASCII.GetBytes(vr.ToString()));
            if (VRInfo.HasLongLength(vr))
            {
                writer.Write((ushort)0);
                writer.Write(length);
            }
            else writer.Write((ushort)length);
        }

        private static void WriteTag(BinaryWriter writer, uint tag)
        {
            writer.Write((ushort)(tag >> 16));
            writer.Write((ushort)tag);
        }
    }
}

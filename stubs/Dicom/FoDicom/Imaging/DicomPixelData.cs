// Replacement for fo-dicom 4 (not served by the registry here): the frames of native pixel data.
using System;
using System.Collections.Generic;
using Dicom.IO.Buffer;
using EvilDICOM.Core;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Helpers;

namespace Dicom.Imaging
{
    public class DicomPixelData
    {
        private readonly DICOMObject dcm;

        private DicomPixelData(DICOMObject dcm)
        {
            this.dcm = dcm;
        }

        public static DicomPixelData Create(DicomDataset dataset)
        {
            return new DicomPixelData(dataset.Object);
        }

        // Number of Frames (0028,0008), 1 when the dataset has none.
        public int NumberOfFrames
        {
            get
            {
                var frames = dcm.Get(TagHelper.NumberOfFrames.Number);
                return frames == null ? 1 : int.Parse(ElementFactory.TextOf(frames));
            }
        }

        // Frame n of native pixel data: Rows x Columns x SamplesPerPixel x BitsAllocated/8 bytes,
        // starting at n times that size.
        public IByteBuffer GetFrame(int frame)
        {
            var pixels = dcm.Get(TagHelper.PixelData.Number) as BinaryElement;
            if (pixels == null) throw new KeyNotFoundException("The dataset holds no pixel data.");
            if (pixels.Encapsulated) throw new NotSupportedException("Only native (uncompressed) pixel data is read by frame.");
            var samples = dcm.Get(TagHelper.SamplesPerPixel.Number);
            int size = Number(TagHelper.Rows) * Number(TagHelper.Columns) * (samples == null ? 1 : Number(TagHelper.SamplesPerPixel)) * Number(TagHelper.BitsAllocated) / 8;
            if (frame < 0 || (long)(frame + 1) * size > pixels.Data.Length) throw new ArgumentOutOfRangeException(nameof(frame), "The pixel data holds no frame " + frame + ".");
            var data = new byte[size];
            Array.Copy(pixels.Data, (long)frame * size, data, 0, size);
            return new MemoryByteBuffer(data);
        }

        // A US value.
        private int Number(Tag tag)
        {
            var element = dcm.Get(tag.Number) as BinaryElement;
            if (element == null) throw new KeyNotFoundException("Tag " + tag.Number.ToString("X8") + " is missing or not a number.");
            return BitConverter.ToUInt16(element.Data, 0);
        }
    }
}

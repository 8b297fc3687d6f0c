// Replacement for fo-dicom 4 (not served by the registry here): a view on Evil DICOM's DICOMObject.
using System.Collections.Generic;
using System.Linq;
using Dicom.IO.Buffer;
using EvilDICOM.Core;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Helpers;
using EvilDICOM.Core.Interfaces;

namespace Dicom
{
    public class DicomDataset
    {
        internal readonly DICOMObject Object;

        internal DicomDataset(DICOMObject dcm)
        {
            Object = dcm;
        }

        // The text of this dataset's own element, padding removed, several values joined by '\'.
        public string GetString(DicomTag tag)
        {
            return ElementFactory.TextOf(Get(tag));
        }

        public IEnumerable<DicomDataset> GetSequence(DicomTag tag)
        {
            return ((Sequence)Get(tag)).Data.Select(item => new DicomDataset(item)).ToList();
        }

        // The element takes the VR that the dictionary gives its tag.
        public void AddOrUpdate(DicomTag tag, string value)
        {
            Object.ReplaceOrAdd(ElementFactory.FromText(new Tag(tag.Number), DICOMDictionary.VROf(tag.Number), value));
        }

        public void AddOrUpdatePixelData(DicomVR vr, IByteBuffer buffer)
        {
            Object.ReplaceOrAdd(new BinaryElement(TagHelper.PixelData, vr.VR, buffer.Data));
        }

        private IDICOMElement Get(DicomTag tag)
        {
            var element = Object.Get(tag.Number);
            if (element == null) throw new KeyNotFoundException("Tag " + tag + " is not in the dataset.");
            return element;
        }
    }
}

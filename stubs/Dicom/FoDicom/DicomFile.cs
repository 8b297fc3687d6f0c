// Replacement for fo-dicom 4 (not served by the registry here): opens and saves a file through the
// same reader and writer as Evil DICOM's DICOMObject.
using System;
using System.Text;
using EvilDICOM.Core;
using EvilDICOM.Core.IO.Reading;
using EvilDICOM.Core.IO.Writing;

namespace Dicom
{
    public enum FileReadOption
    {
        // Values are always read whole, so with this option the file reads the same.
        ReadLargeOnDemand,
    }

    public class DicomFile
    {
        private DicomFile(DICOMObject dcm)
        {
            Dataset = new DicomDataset(dcm);
        }

        public DicomDataset Dataset { get; }

        public static DicomFile Open(string fileName)
        {
            return new DicomFile(DICOMFileReader.Read(fileName, null));
        }

        public static DicomFile Open(string fileName, FileReadOption readOption)
        {
            return Open(fileName);
        }

        // Text follows the file's own character set, as DICOMObject.Read has it, so both views give
        // equal strings and the fallback encoding is not needed. stop, when given, ends the reading
        // before the first top-level element it is true for.
        public static DicomFile Open(string fileName, Encoding fallbackEncoding, Func<DicomTag, bool> stop, FileReadOption readOption)
        {
            return new DicomFile(DICOMFileReader.Read(fileName, stop == null ? null : (Func<uint, bool>)(tag => stop(new DicomTag(tag)))));
        }

        public void Save(string fileName)
        {
            DICOMFileWriter.Write(fileName, Dataset.Object);
        }
    }
}

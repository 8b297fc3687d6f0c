// Replacement for Evil DICOM (not served by the registry here): named tags with their standard
// numbers; the public ones are those that the window names.
using EvilDICOM.Core.Element;

namespace EvilDICOM.Core.Helpers
{
    /// <summary>
    /// These tags are built once as fields, and several are internal, whereas Evil DICOM's
    /// TagHelper makes every named tag public, so code outside this assembly reaches only the
    /// public ones.
    /// </summary>
    public static class TagHelper
    {
        internal static readonly Tag FileMetaInformationGroupLength = new Tag("00020000");
        internal static readonly Tag MediaStorageSOPClassUID = new Tag("00020002");
        internal static readonly Tag MediaStorageSOPInstanceUID = new Tag("00020003");
        internal static readonly Tag TransferSyntaxUID = new Tag("00020010");
        internal static readonly Tag SpecificCharacterSet = new Tag("00080005");
        public static readonly Tag InstanceCreationDate = new Tag("00080012");
        internal static readonly Tag SOPClassUID = new Tag("00080016");
        public static readonly Tag SOPInstanceUID = new Tag("00080018");
        public static readonly Tag StudyDate = new Tag("00080020");
        public static readonly Tag SeriesDate = new Tag("00080021");
        public static readonly Tag AcquisitionDate = new Tag("00080022");
        public static readonly Tag ContentDate = new Tag("00080023");
        public static readonly Tag Modality = new Tag("00080060");
        public static readonly Tag InstitutionName = new Tag("00080080");
        public static readonly Tag StationName = new Tag("00081010");
        public static readonly Tag InstitutionalDepartmentName = new Tag("00081040");
        public static readonly Tag ManufacturerModelName = new Tag("00081090");
        public static readonly Tag ReferencedSOPClassUID = new Tag("00081150");
        public static readonly Tag ReferencedSOPInstanceUID = new Tag("00081155");
        public static readonly Tag PatientName = new Tag("00100010");
        public static readonly Tag PatientID = new Tag("00100020");
        public static readonly Tag PatientBirthDate = new Tag("00100030");
        public static readonly Tag PatientAddress = new Tag("00101040");
        public static readonly Tag DeviceSerialNumber = new Tag("00181000");
        public static readonly Tag StudyInstanceUID = new Tag("0020000D");
        internal static readonly Tag StudyID = new Tag("00200010");
        public static readonly Tag FrameOfReferenceUID = new Tag("00200052");
        internal static readonly Tag SamplesPerPixel = new Tag("00280002");
        internal static readonly Tag NumberOfFrames = new Tag("00280008");
        internal static readonly Tag Rows = new Tag("00280010");
        internal static readonly Tag Columns = new Tag("00280011");
        internal static readonly Tag BitsAllocated = new Tag("00280100");
        public static readonly Tag CreationDate = new Tag("21000040");
        public static readonly Tag DoseSummationType = new Tag("3004000A");
        public static readonly Tag ReferencedFrameOfReferenceUID = new Tag("30060024");
        public static readonly Tag RTPlanLabel = new Tag("300A0002");
        public static readonly Tag RTPlanDescription = new Tag("300A0004");
        public static readonly Tag TreatmentMachineName = new Tag("300A00B2");
        public static readonly Tag ReferencedRTPlanSequence = new Tag("300C0002");
        public static readonly Tag ReferencedStructureSetSequence = new Tag("300C0060");
        internal static readonly Tag PixelData = new Tag("7FE00010");
    }
}

/*
 * Checks reading of the RT set and of hand-built files, both through the fo-dicom-style DicomFile
 * stub and through Evil DICOM's DICOMObject. Single top-level elements are read with GetString,
 * referenced UIDs through the items of GetSequence, and nested elements through FindFirst and
 * FindAll. Both readers must throw on files they cannot read, and the dataset must throw on absent
 * elements rather than give null.
 */
using System.Text;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Helpers;
using Xunit;
using DICOMObject = EvilDICOM.Core.DICOMObject;

namespace Dicom.Tests;

// Reading as the window reads: one tag by fo-dicom, references through sequences, and Evil
// DICOM's search of the whole object.
public sealed class ReadingTests : IDisposable
{
    private readonly RtSet set = new();

    public void Dispose() => set.Dispose();

    // The window's DumpSingleDicomTag.
    private static string Dump(string file, string tag) =>
        DicomFile.Open(file, Encoding.UTF8, null, FileReadOption.ReadLargeOnDemand).Dataset.GetString(DicomTag.Parse(tag));

    [Fact]
    public void Modality_is_read_from_explicit_and_implicit_VR_files()
    {
        // The plan is explicit VR and the structure set implicit VR, so both layouts are covered.
        // The umlaut name checks that ISO_IR 100 text in the implicit file decodes to the expected
        // string.
        Assert.Equal("RTPLAN", Dump(set.PlanFile, "0008,0060"));
        Assert.Equal("RTSTRUCT", Dump(set.StructureSetFile, "0008,0060"));
        Assert.Equal("RTSTRUCT", DICOMObject.Read(set.StructureSetFile).FindFirst(TagHelper.Modality).DData.ToString());
        Assert.Equal("Müller^Jürgen", Dump(set.StructureSetFile, "0010,0010"));
    }

    [Fact]
    public void Reading_throws_for_files_that_are_not_DICOM_or_cannot_be_read_and_for_missing_elements()
    {
        var text = Path.Combine(set.Folder, "notes.txt");
        File.WriteAllText(text, new string('x', 200));
        // 200 bytes of x are longer than the 132-byte preamble and prefix, but hold no DICM
        // marker.
        Assert.ThrowsAny<Exception>(() => DicomFile.Open(text, FileReadOption.ReadLargeOnDemand));
        Assert.ThrowsAny<Exception>(() => DICOMObject.Read(text));

        // The variable names this syntax big endian, and opening it must fail specifically with
        // NotSupportedException.
        var bigEndian = new DicomBytes("1.2.840.10008.1.2.2").Text("00080060", "CS", "CT").Save(Path.Combine(set.Folder, "be.dcm"));
        Assert.Throws<NotSupportedException>(() => DicomFile.Open(bigEndian));

        var truncated = Path.Combine(set.Folder, "cut.dcm");
        var bytes = File.ReadAllBytes(set.PlanFile);
        // Dropping the last five bytes leaves the plan's final value shorter than its declared
        // length.
        File.WriteAllBytes(truncated, bytes[..^5]);
        Assert.ThrowsAny<Exception>(() => DICOMObject.Read(truncated));

        // The plan has no 0008,1090 and no 300C,0002, so GetString and GetSequence must throw for
        // absent elements.
        Assert.ThrowsAny<Exception>(() => Dump(set.PlanFile, "0008,1090"));
        Assert.ThrowsAny<Exception>(() => DicomFile.Open(set.PlanFile).Dataset.GetSequence(DicomTag.ReferencedRTPlanSequence));
    }

    [Fact]
    public void Dose_references_its_plan_and_plan_its_structure_set_through_GetSequence()
    {
        var dose = DicomFile.Open(set.DoseFile).Dataset;
        // The dose's single 300C,0002 item holds the plan's original SOP Instance UID.
        Assert.Equal(RtSet.Plan, dose.GetSequence(DicomTag.ReferencedRTPlanSequence).First().GetString(DicomTag.ReferencedSOPInstanceUID));

        var plan = DicomFile.Open(set.PlanFile, FileReadOption.ReadLargeOnDemand).Dataset;
        // Single also checks that the plan's 300C,0060 holds exactly one item.
        Assert.Equal(RtSet.StructureSet, plan.GetSequence(DicomTag.Parse("300C,0060")).Single().GetString(DicomTag.ReferencedSOPInstanceUID));
        // GetString reads this dataset's own element, not one in nested items.
        Assert.ThrowsAny<Exception>(() => plan.GetString(DicomTag.ReferencedSOPInstanceUID));

        // This sequence has undefined length in an implicit VR file, so reading it depends on the
        // item and sequence delimiters.
        var frames = DicomFile.Open(set.StructureSetFile).Dataset.GetSequence(DicomTag.ReferencedFrameOfReferenceSequence);
        Assert.Equal(RtSet.Frame, frames.Single().GetString(DicomTag.FrameOfReferenceUID));
    }

    [Fact]
    public void FindFirst_and_FindAll_reach_nested_items()
    {
        var structureSet = DICOMObject.Read(set.StructureSetFile);
        // A structure set holds its frame of reference only in a nested item.
        Assert.Equal(RtSet.Frame, structureSet.FindFirst("00200052").DData.ToString());
        // Each of the two ROI items in 3006,0020 carries the frame UID, so FindAll must find two,
        // one per item.
        var rois = structureSet.FindAll(TagHelper.ReferencedFrameOfReferenceUID);
        Assert.Equal(2, rois.Count);
        Assert.All(rois, roi => Assert.Equal(RtSet.Frame, ((UniqueIdentifier)roi).DData));

        var plan = DICOMObject.Read(set.PlanFile);
        // The machine name exists only inside the 300A,00B0 item and must come back as a
        // ShortString. RTPlanDescription and 300A,0016 are absent, which gives null and an empty
        // list.
        Assert.IsType<ShortString>(plan.FindFirst(TagHelper.TreatmentMachineName));
        Assert.Equal("LinacA", plan.FindFirst(TagHelper.TreatmentMachineName).DData);
        Assert.Null(plan.FindFirst(TagHelper.RTPlanDescription));
        Assert.Empty(plan.FindAll("300A0016"));
    }
}

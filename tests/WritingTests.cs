/*
 * Edits, writes and reads back files of the RT set and small hand-built images, checking the
 * result with both readers. Evil DICOM objects are changed through ReplaceOrAdd, Remove and DData,
 * and fo-dicom-style datasets through AddOrUpdate and AddOrUpdatePixelData. Every edited file is
 * then saved and reopened, so each assertion sees stored bytes. The pixel tests build their own
 * images with DicomBytes and read frames through the DicomPixelData stub, which handles native
 * data only.
 */
using Dicom.Imaging;
using Dicom.IO.Buffer;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Helpers;
using Xunit;
using DICOMObject = EvilDICOM.Core.DICOMObject;

namespace Dicom.Tests;

// Editing and writing as the window does: dummy plans, the CyberKnife conversion, kept dates and
// structure-set frames, and cleared image pixels.
public sealed class WritingTests : IDisposable
{
    private readonly RtSet set = new();

    public void Dispose() => set.Dispose();

    [Fact]
    public void Edited_object_is_written_and_read_back()
    {
        var plan = DICOMObject.Read(set.PlanFile);
        // ReplaceOrAdd adds RTPlanDescription, which the plan lacks. Removing 300C,0060 a second
        // time must not throw once it is already gone.
        plan.ReplaceOrAdd(new ShortText { Tag = TagHelper.RTPlanDescription, DData = "Dummy-Plan for RD-File: RD" });
        plan.Remove("300C0060");
        plan.Remove("300C0060");
        // A new Referenced RT Plan item is built from a bare DICOMObject and put in place with
        // ReplaceOrAdd.
        var reference = new DICOMObject();
        reference.Add(new UniqueIdentifier { Tag = TagHelper.ReferencedSOPInstanceUID, DData = "1.2.3.7" });
        reference.Add(new UniqueIdentifier { Tag = TagHelper.ReferencedSOPClassUID, DData = RtSet.PlanClass });
        var sequence = new Sequence { Tag = TagHelper.ReferencedRTPlanSequence };
        sequence.SetData([reference]);
        plan.ReplaceOrAdd(sequence);
        // A date element takes a DateTime and is stored as YYYYMMDD, as the 20210304 read through
        // the stub shows.
        plan.FindFirst(TagHelper.StudyDate).DData = new DateTime(2021, 3, 4);
        plan.FindFirst("00080018").DData = "1.2.3.999";
        plan.FindFirst(TagHelper.TreatmentMachineName).DData = "Linac B";
        var written = Path.Combine(set.Folder, "RP_Dummy.dcm");
        plan.Write(written);

        var read = DICOMObject.Read(written);
        Assert.Equal("Dummy-Plan for RD-File: RD", read.FindFirst(TagHelper.RTPlanDescription).DData);
        Assert.Null(read.FindFirst(TagHelper.ReferencedStructureSetSequence));
        Assert.Equal(new DateTime(2021, 3, 4), read.FindFirst(TagHelper.StudyDate).DData);
        Assert.Equal("20210304", DicomFile.Open(written).Dataset.GetString(DicomTag.Parse("0008,0020")));
        Assert.Equal("Linac B", read.FindFirst(TagHelper.TreatmentMachineName).DData);
        // The file meta follows the changed SOP Instance UID.
        Assert.Equal("1.2.3.999", read.FindFirst("00020003").DData);
        Assert.Equal("1.2.3.999", read.FindFirst(TagHelper.SOPInstanceUID).DData);
        var item = DicomFile.Open(written).Dataset.GetSequence(DicomTag.ReferencedRTPlanSequence).Single();
        Assert.Equal("1.2.3.7", item.GetString(DicomTag.ReferencedSOPInstanceUID));
        // ISO_IR 100 umlauts keep their single bytes.
        Assert.Equal("Müller^Jürgen", read.FindFirst(TagHelper.PatientName).DData);
        // 0xFC is ü in ISO 8859-1; finding that byte shows the name kept its single-byte encoding.
        var bytes = File.ReadAllBytes(written);
        Assert.Contains((byte)0xFC, bytes);
        // Odd values are padded: a UID with NUL, other text with a space.
        Assert.True(bytes.AsSpan().IndexOf("1.2.3.999\0"u8) > 0);
        Assert.True(bytes.AsSpan().IndexOf("Linac B "u8) > 0);
    }

    [Fact]
    public void File_written_unchanged_reads_back_the_same_in_its_transfer_syntax()
    {
        // Evil DICOM writes the structure set once, then the stub reads that copy and saves it
        // again. Byte-equal files show that this round trip changes nothing, and the asserts after
        // it confirm the implicit syntax, the private creator and both ROI items, in order.
        var first = Path.Combine(set.Folder, "first.dcm");
        var second = Path.Combine(set.Folder, "second.dcm");
        DICOMObject.Read(set.StructureSetFile).Write(first);
        DicomFile.Open(first).Save(second);

        Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(second));
        var dataset = DicomFile.Open(second).Dataset;
        Assert.Equal(DicomBytes.Implicit, dataset.GetString(DicomTag.Parse("0002,0010")));
        Assert.Equal("20240105", dataset.GetString(DicomTag.Parse("0008,0012")));
        Assert.Equal("ACME", dataset.GetString(DicomTag.Parse("0009,0010")));
        Assert.Equal(["1", "2"], dataset.GetSequence(DicomTag.StructureSetROISequence).Select(roi => roi.GetString(DicomTag.Parse("3006,0022"))));
    }

    [Fact]
    public void Structure_set_frames_are_updated_through_AddOrUpdate()
    {
        // AddOrUpdate replaces the existing frame UID in each ROI item. The read-back must find
        // exactly two values, each still a UniqueIdentifier.
        var file = DicomFile.Open(set.StructureSetFile);
        foreach (var roi in file.Dataset.GetSequence(DicomTag.StructureSetROISequence))
        {
            roi.AddOrUpdate(DicomTag.ReferencedFrameOfReferenceUID, "1.2.3.55");
        }
        file.Save(Path.Combine(set.Folder, "out.dcm"));

        var rois = DICOMObject.Read(Path.Combine(set.Folder, "out.dcm")).FindAll(TagHelper.ReferencedFrameOfReferenceUID);
        Assert.Equal(["1.2.3.55", "1.2.3.55"], rois.Select(roi => Assert.IsType<UniqueIdentifier>(roi).DData));
    }

    // Two frames of 2 x 3 pixels of 16 bits.
    private static byte[] Pixels => Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();

    /// <summary>
    /// Builds a 2-row, 3-column image with 2 frames and 16 bits allocated. It has no Samples per
    /// Pixel, so GetFrame counts one sample: 2 x 3 x 1 x 16/8 = 12 bytes per frame, and the 24
    /// bytes of Pixels hold exactly two frames. Every call writes to the same CT.dcm.
    /// </summary>
    private string Image(string syntax) => new DicomBytes(syntax)
        .Text("00080060", "CS", "CT")
        .US("00280010", 2)
        .US("00280011", 3)
        .Text("00280008", "IS", "2")
        .US("00280100", 16)
        .Element("7FE00010", "OW", Pixels)
        .Save(Path.Combine(set.Folder, "CT.dcm"));

    [Fact]
    public void Pixel_frame_is_read_and_zeroed_pixels_are_saved()
    {
        var image = DicomFile.Open(Image(DicomBytes.Implicit));
        var pixelData = DicomPixelData.Create(image.Dataset);
        // Frame 1 starts at 1 x 12 and holds the values 13 to 24. Frame 2 would end at byte 36,
        // past the 24 bytes, so it throws.
        Assert.Equal(Pixels[12..], pixelData.GetFrame(1).Data);
        Assert.Throws<ArgumentOutOfRangeException>(() => pixelData.GetFrame(2));

        var original = pixelData.GetFrame(0).Data;
        // The replacement is all zeros of the full size (12 x 2 = 24 bytes), given as OB although
        // the file wrote OW. Both frames of the saved file must read back as zero, and other
        // elements such as Modality must survive.
        image.Dataset.AddOrUpdatePixelData(DicomVR.OB, new MemoryByteBuffer(new byte[original.Length * pixelData.NumberOfFrames]));
        var cleared = Path.Combine(set.Folder, "CT_cleared.dcm");
        image.Save(cleared);

        var clearedPixels = DicomPixelData.Create(DicomFile.Open(cleared).Dataset);
        Assert.Equal(new byte[12], clearedPixels.GetFrame(0).Data);
        Assert.Equal(new byte[12], clearedPixels.GetFrame(1).Data);
        Assert.Equal("CT", DicomFile.Open(cleared).Dataset.GetString(DicomTag.Parse("0008,0060")));
    }

    [Fact]
    public void Encapsulated_pixel_data_is_kept_as_it_is_and_has_no_native_frames()
    {
        // The pixel data is encapsulated: undefined length, an empty offset-table item, one 4-byte
        // fragment, then a sequence delimiter.
        var file = new DicomBytes(DicomBytes.Jpeg)
            .US("00280010", 1).US("00280011", 2).US("00280100", 16)
            .Element("7FE00010", "OB", [], 0xFFFFFFFF)
            .Tag("FFFEE000").Write(new byte[4])
            .Tag("FFFEE000").Write([4, 0, 0, 0, 0xFF, 0xD8, 0xFF, 0xD9])
            .Tag("FFFEE0DD").Write(new byte[4])
            .Save(Path.Combine(set.Folder, "jpeg.dcm"));
        var rewritten = Path.Combine(set.Folder, "jpeg2.dcm");
        DICOMObject.Read(file).Write(rewritten);

        // The last 40 bytes are exactly the pixel element: a 12-byte explicit OB header, an 8-byte
        // empty item, a 12-byte fragment item and an 8-byte delimiter. Their equality shows the
        // fragments were written back unchanged.
        Assert.Equal(File.ReadAllBytes(file)[^40..], File.ReadAllBytes(rewritten)[^40..]);
        var image = DicomFile.Open(rewritten);
        // GetFrame checks for encapsulated data before it computes any frame size, so it throws
        // NotSupportedException here.
        Assert.Throws<NotSupportedException>(() => DicomPixelData.Create(image.Dataset).GetFrame(0));
    }
}

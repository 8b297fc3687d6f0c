/*
 * Tests Evil DICOM's anonymization on the three-file RT set. One queue is built from all the file
 * paths, then each file is read, anonymized, written to an anon folder and read back. The first
 * test checks that the plan, dose and structure set still reference each other after their UIDs
 * change. It also checks that the new UIDs are valid and that names, study IDs, private elements
 * and dates are handled. The other two tests check that a UID first met during anonymizing maps
 * the same way everywhere, and that switched-off settings leave their elements as written.
 */
using System.Text.RegularExpressions;
using EvilDICOM.Anonymization;
using EvilDICOM.Anonymization.Settings;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Helpers;
using Xunit;
using DICOMObject = EvilDICOM.Core.DICOMObject;

namespace Dicom.Tests;

// Start's anonymization: one queue for the whole set, each file changed and written.
public sealed class AnonymizationTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own RtSet with freshly
    /// written files in its own temporary folder, which Dispose deletes.
    /// </summary>
    private readonly RtSet set = new();

    public void Dispose() => set.Dispose();

    /// <summary>
    /// A non-DICOM text file is added to the paths given to BuildQueue, and BuildQueue must get
    /// past it for the test to run; only the RT files are anonymized. Results are keyed by file
    /// name without extension (RP, RD, RS). Each result is read back from the written file, so the
    /// asserts see what was stored, not the in-memory object.
    /// </summary>
    private Dictionary<string, DICOMObject> AnonymizeSet(AnonymizationSettings settings)
    {
        var notDicom = Path.Combine(set.Folder, "notes.txt");
        File.WriteAllText(notDicom, "not DICOM");
        var queue = AnonymizationQueue.BuildQueue(settings, [.. set.Files, notDicom]);
        var output = Directory.CreateDirectory(Path.Combine(set.Folder, "anon")).FullName;
        var result = new Dictionary<string, DICOMObject>();
        foreach (var file in set.Files)
        {
            var dcm = DICOMObject.Read(file);
            queue.Anonymize(dcm);
            var written = Path.Combine(output, Path.GetFileName(file));
            dcm.Write(written);
            result[Path.GetFileNameWithoutExtension(file)] = DICOMObject.Read(written);
        }
        return result;
    }

    /// <summary>
    /// Gives null when the element is missing or has no value, so tests can assert absence; the
    /// second overload takes the tag as eight hex digits.
    /// </summary>
    private static string Text(DICOMObject dcm, Tag tag) => dcm.FindFirst(tag)?.DData?.ToString();

    private static string Text(DICOMObject dcm, string tag) => dcm.FindFirst(tag)?.DData?.ToString();

    [Fact]
    public void Set_is_anonymized_with_its_references_kept()
    {
        var settings = AnonymizationSettings.Default;
        // The surname given here shows up as Doe^Anonymized in the patient name asserted below.
        settings.LastName = "Doe";
        var files = AnonymizeSet(settings);
        var (plan, dose, structureSet) = (files["RP"], files["RD"], files["RS"]);

        // The anonymized plan's own UIDs become the expected values. The dose must reference the
        // new plan UID, the plan must reference the new structure-set UID, and every frame of
        // reference in the dose and the structure set, nested ones included, must equal the plan's
        // new frame UID.
        var planUID = Text(plan, TagHelper.SOPInstanceUID);
        var structureSetUID = Text(structureSet, TagHelper.SOPInstanceUID);
        var frameUID = Text(plan, TagHelper.FrameOfReferenceUID);
        Assert.Equal(planUID, Text(dose, TagHelper.ReferencedSOPInstanceUID));
        Assert.Equal(structureSetUID, Text(plan, TagHelper.ReferencedSOPInstanceUID));
        Assert.Equal(frameUID, Text(dose, TagHelper.FrameOfReferenceUID));
        Assert.All(structureSet.FindAll("00200052").Concat(structureSet.FindAll(TagHelper.ReferencedFrameOfReferenceUID)),
            frame => Assert.Equal(frameUID, frame.DData));
        Assert.Equal(Text(plan, TagHelper.StudyInstanceUID), Text(structureSet, TagHelper.StudyInstanceUID));
        // 0002,0003 in the file meta must follow the new SOP Instance UID.
        Assert.Equal(planUID, Text(plan, "00020003"));

        // Every SOP Instance, Study Instance and Referenced SOP Instance UID in all three files,
        // nested ones included, must differ from every original UID and still be a valid UID:
        // digit groups separated by dots, at most 64 characters.
        string[] originals = [RtSet.Plan, RtSet.Dose, RtSet.StructureSet, RtSet.Study, RtSet.Frame];
        foreach (var uid in new[] { plan, dose, structureSet }.SelectMany(dcm => dcm.FindAll("00080018").Concat(dcm.FindAll("0020000D")).Concat(dcm.FindAll("00081155"))))
        {
            var value = uid.DData.ToString();
            Assert.DoesNotContain(value, originals);
            Assert.Matches(new Regex(@"^[0-9]+(\.[0-9]+)*$"), value);
            Assert.True(value.Length <= 64);
        }
        // DICOM-defined UIDs stay.
        Assert.Equal(RtSet.PlanClass, Text(dose, TagHelper.ReferencedSOPClassUID));
        // 0002,0010 is the transfer syntax in the file meta; the structure set was written
        // implicit VR and must still be.
        Assert.Equal(DicomBytes.Implicit, Text(structureSet, "00020010"));

        // Patient name and 0008,0090 are replaced. The study ID gets a new value that is equal
        // across the files. The private 0009,1001 at top level and the 0019,1001 inside the ROI
        // items must both be gone.
        Assert.Equal("Doe^Anonymized", Text(plan, TagHelper.PatientName));
        Assert.Equal("Anonymized", Text(plan, "00080090"));
        var studyID = Text(plan, "00200010");
        Assert.NotEqual("S1", studyID);
        Assert.Equal(studyID, Text(structureSet, "00200010"));
        Assert.Null(structureSet.FindFirst("00091001"));
        Assert.Null(structureSet.FindFirst("00191001"));
        // Dates are emptied but stay, so the window can write back those it read.
        Assert.NotNull(plan.FindFirst(TagHelper.StudyDate));
        Assert.Null(plan.FindFirst(TagHelper.StudyDate).DData);
        Assert.Null(structureSet.FindFirst(TagHelper.PatientBirthDate).DData);
    }

    [Fact]
    public void UIDs_met_only_when_anonymizing_get_one_new_value()
    {
        var queue = AnonymizationQueue.BuildQueue(AnonymizationSettings.Default, set.Files);
        var first = new DICOMObject();
        first.Add(new UniqueIdentifier { Tag = TagHelper.SOPInstanceUID, DData = "1.2.3.4" });
        var second = new DICOMObject();
        second.Add(new UniqueIdentifier { Tag = TagHelper.ReferencedSOPInstanceUID, DData = "1.2.3.4" });
        queue.Anonymize(first);
        queue.Anonymize(second);

        Assert.NotEqual("1.2.3.4", Text(first, TagHelper.SOPInstanceUID));
        Assert.Equal(Text(first, TagHelper.SOPInstanceUID), Text(second, TagHelper.ReferencedSOPInstanceUID));
    }

    [Fact]
    public void Switches_off_leave_their_parts_untouched()
    {
        // Each switch turned off must leave its part exactly as RtSet wrote it, including the
        // Latin-1 patient name and both private elements, at top level and nested.
        var settings = AnonymizationSettings.Default;
        settings.DoAnonymizeUIDs = false;
        settings.DoAnonymizeNames = false;
        settings.DoAnonymizeStudyIDs = false;
        settings.DoRemovePrivateTags = false;
        var structureSet = AnonymizeSet(settings)["RS"];

        Assert.Equal(RtSet.StructureSet, Text(structureSet, TagHelper.SOPInstanceUID));
        Assert.Equal(RtSet.Frame, Text(structureSet, TagHelper.ReferencedFrameOfReferenceUID));
        Assert.Equal("Müller^Jürgen", Text(structureSet, TagHelper.PatientName));
        Assert.Equal("Doctor^Who", Text(structureSet, "00080090"));
        Assert.Equal("S1", Text(structureSet, "00200010"));
        Assert.NotNull(structureSet.FindFirst("00091001"));
        Assert.NotNull(structureSet.FindFirst("00191001"));
    }
}

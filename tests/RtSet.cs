/*
 * Writes three linked RT files into a new temporary folder on construction and deletes the folder
 * on Dispose. Patient gives every file the same header elements, so the files share patient,
 * study, dates and study ID. Each file then adds its own elements and its reference: the dose to
 * the plan, the plan to the structure set, and all three to one frame of reference. The constants
 * are the original UIDs that the tests compare against after anonymizing or editing.
 */
namespace Dicom.Tests;

/// <summary>
/// A plan, a dose referencing it and a structure set that the plan references, with the UIDs,
/// names, dates and private elements that anonymization changes. The structure set is implicit VR
/// with undefined lengths, the plan and the dose explicit VR with defined lengths.
/// </summary>
internal sealed class RtSet : IDisposable
{
    /// <summary>
    /// The two class UIDs are DICOM storage classes and must survive anonymization; the instance,
    /// study and frame UIDs are sample values that must not.
    /// </summary>
    public const string PlanClass = "1.2.840.10008.5.1.4.1.1.481.5";
    public const string StructureSetClass = "1.2.840.10008.5.1.4.1.1.481.3";
    public const string Plan = "1.2.826.0.1.3680043.2.1.200", Dose = "1.2.826.0.1.3680043.2.1.300";
    public const string StructureSet = "1.2.826.0.1.3680043.2.1.100", Study = "1.2.826.0.1.3680043.2.1.1";
    public const string Frame = "1.2.826.0.1.3680043.2.1.9";

    /// <summary>
    /// Each RtSet gets its own temporary subdirectory, so tests never share files.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    public readonly string PlanFile, DoseFile, StructureSetFile;

    public RtSet()
    {
        // The structure set is implicit VR with undefined-length sequences. 0009,0010 is a private
        // creator and 0009,1001 an element in its private block; the DoRemovePrivateTags switch
        // decides whether they are kept.
        StructureSetFile = Patient(new DicomBytes(DicomBytes.Implicit), StructureSetClass, StructureSet, "RTSTRUCT")
            .Text("00090010", "LO", "ACME")
            .Text("00091001", "LO", "private")
            .Sequence("30060010", true, new DicomBytes(DicomBytes.Implicit).Text("00200052", "UI", Frame))
            .Sequence("30060020", true, Roi("1"), Roi("2"))
            .Save(Path.Combine(Folder, "RS.dcm"));
        // Plan and dose are explicit VR with defined-length sequences. Both hold the frame UID at
        // top level, and the plan holds its machine name only inside a 300A,00B0 item.
        PlanFile = Patient(new DicomBytes(DicomBytes.Explicit), PlanClass, Plan, "RTPLAN")
            .Text("00200052", "UI", Frame)
            .Text("300A0002", "SH", "Plan 1")
            .Sequence("300A00B0", false, new DicomBytes(DicomBytes.Explicit).Text("300A00B2", "SH", "LinacA"))
            .Sequence("300C0060", false, Reference(StructureSetClass, StructureSet))
            .Save(Path.Combine(Folder, "RP.dcm"));
        DoseFile = Patient(new DicomBytes(DicomBytes.Explicit), "1.2.840.10008.5.1.4.1.1.481.2", Dose, "RTDOSE")
            .Text("00200052", "UI", Frame)
            .Text("3004000A", "CS", "PLAN")
            .Sequence("300C0002", false, Reference(PlanClass, Plan))
            .Save(Path.Combine(Folder, "RD.dcm"));
    }

    /// <summary>
    /// Plan, dose, structure set: the order in which BuildQueue and the anonymization loop receive
    /// them.
    /// </summary>
    public string[] Files => [PlanFile, DoseFile, StructureSetFile];

    /// <summary>
    /// ISO_IR 100 declares Latin-1, the encoding that DicomBytes.Text uses, so the umlauts in the
    /// patient name are single bytes in every file.
    /// </summary>
    private static DicomBytes Patient(DicomBytes file, string sopClass, string sop, string modality) => file
        .Text("00080005", "CS", "ISO_IR 100")
        .Text("00080012", "DA", "20240105")
        .Text("00080016", "UI", sopClass)
        .Text("00080018", "UI", sop)
        .Text("00080020", "DA", "20240102")
        .Text("00080060", "CS", modality)
        .Text("00080090", "PN", "Doctor^Who")
        .Text("00100010", "PN", "Müller^Jürgen")
        .Text("00100020", "LO", "PID-1")
        .Text("00100030", "DA", "19700101")
        .Text("0020000D", "UI", Study)
        .Text("00200010", "SH", "S1");

    /// <summary>
    /// Each ROI item is implicit VR, holds the frame UID, and carries a private 0019,1001 with no
    /// creator element in that group.
    /// </summary>
    private static DicomBytes Roi(string number) => new DicomBytes(DicomBytes.Implicit)
        .Text("00191001", "LO", "nested private")
        .Text("30060022", "IS", number)
        .Text("30060024", "UI", Frame);

    private static DicomBytes Reference(string sopClass, string sop) => new DicomBytes(DicomBytes.Explicit)
        .Text("00081150", "UI", sopClass)
        .Text("00081155", "UI", sop);

    /// <summary>
    /// The recursive delete also removes the anon folder and any other files the tests added.
    /// </summary>
    public void Dispose() => Directory.Delete(Folder, true);
}

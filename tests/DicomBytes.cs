/*
 * Builds a DICOM Part 10 file in memory, element by element, for a given transfer syntax. The file
 * is a 128-byte preamble, DICM, a file meta holding only the transfer syntax element, then the
 * body. Calls chain and each one appends to body in call order, so elements appear exactly in the
 * order they are added; nothing sorts them. Sequence nests other builders by copying their bytes,
 * and Tag and Write let a test add raw bytes such as encapsulated items.
 */
using System.Text;

namespace Dicom.Tests;

/// <summary>
/// Writes Part 10 files byte by byte, so the reader is tried on files it did not write itself.
/// </summary>
internal sealed class DicomBytes(string transferSyntax)
{
    public const string Implicit = "1.2.840.10008.1.2";
    public const string Explicit = "1.2.840.10008.1.2.1";
    public const string Jpeg = "1.2.840.10008.1.2.4.70";
    private const uint Undefined = 0xFFFFFFFF;

    private readonly MemoryStream body = new();
    /// <summary>
    /// Every syntax other than implicit VR is written with explicit VRs, including the JPEG and
    /// big-endian ones used by the tests.
    /// </summary>
    private bool ExplicitVR => transferSyntax != Implicit;

    // Text in ISO 8859-1, padded to even length.
    public DicomBytes Text(string tag, string vr, string value)
    {
        var bytes = Encoding.Latin1.GetBytes(value);
        // A UID is padded with NUL and every other VR with a space. For example, "private" (7
        // bytes) becomes 8 bytes ending in a space, while "ACME" stays 4.
        if (bytes.Length % 2 == 1) bytes = [.. bytes, vr == "UI" ? (byte)0 : (byte)' '];
        return Element(tag, vr, bytes);
    }

    public DicomBytes US(string tag, ushort value) => Element(tag, "US", BitConverter.GetBytes(value));

    /// <summary>
    /// When length is given, it replaces the real size in the header; this is how 0xFFFFFFFF is
    /// written with an empty value, with the items added afterwards through Write. Implicit VR
    /// writes a 4-byte length and no VR. Explicit VR writes OB, OW, SQ, UN and UT with two reserved
    /// zero bytes and a 4-byte length, and every other VR with a 2-byte length.
    /// </summary>
    public DicomBytes Element(string tag, string vr, byte[] value, uint? length = null)
    {
        Tag(tag);
        uint size = length ?? (uint)value.Length;
        if (!ExplicitVR) Write(BitConverter.GetBytes(size));
        else if (vr is "OB" or "OW" or "SQ" or "UN" or "UT")
        {
            Write([.. Encoding.ASCII.GetBytes(vr), 0, 0, .. BitConverter.GetBytes(size)]);
        }
        else Write([.. Encoding.ASCII.GetBytes(vr), .. BitConverter.GetBytes((ushort)size)]);
        Write(value);
        return this;
    }

    // A sequence of items of defined length, or of undefined length with delimiters.
    public DicomBytes Sequence(string tag, bool undefinedLength, params DicomBytes[] items)
    {
        // Items go into a separate builder so that a defined sequence length can be taken from
        // their total size. With undefinedLength, each item gets 0xFFFFFFFF and an item delimiter,
        // and the sequence ends with a sequence delimiter; otherwise each item carries its own
        // byte count.
        var content = new DicomBytes(transferSyntax);
        foreach (var item in items)
        {
            var bytes = item.body.ToArray();
            content.Tag("FFFEE000").Write(BitConverter.GetBytes(undefinedLength ? Undefined : (uint)bytes.Length)).Write(bytes);
            if (undefinedLength) content.Tag("FFFEE00D").Write(new byte[4]);
        }
        if (undefinedLength) content.Tag("FFFEE0DD").Write(new byte[4]);
        return Element(tag, "SQ", content.body.ToArray(), undefinedLength ? Undefined : null);
    }

    public DicomBytes Item() => new(transferSyntax);

    public string Save(string path)
    {
        // The meta is always explicit VR, whatever the syntax of the body.
        var meta = new DicomBytes(Explicit).Text("00020010", "UI", transferSyntax);
        File.WriteAllBytes(path, [.. new byte[128], .. "DICM"u8, .. meta.body.ToArray(), .. body.ToArray()]);
        return path;
    }

    public DicomBytes Tag(string tag)
    {
        // The group is written first and then the element, as 16 bits each; "00080060" gives group
        // 0x0008 and element 0x0060.
        var number = Convert.ToUInt32(tag, 16);
        return Write([.. BitConverter.GetBytes((ushort)(number >> 16)), .. BitConverter.GetBytes((ushort)number)]);
    }

    public DicomBytes Write(byte[] bytes)
    {
        body.Write(bytes);
        return this;
    }
}

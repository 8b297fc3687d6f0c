// Replacement for Evil DICOM (not served by the registry here): the value representations.
namespace EvilDICOM.Core.Enums
{
    internal enum VR
    {
        AE, AS, AT, CS, DA, DS, DT, FD, FL, IS, LO, LT, OB, OD, OF, OL, OV, OW, PN,
        SH, SL, SQ, SS, ST, SV, TM, UC, UI, UL, UN, UR, US, UT, UV
    }

    internal static class VRInfo
    {
        // In explicit VR these have a reserved word and a 4-byte length, the others a 2-byte length.
        internal static bool HasLongLength(VR vr)
        {
            switch (vr)
            {
                case VR.OB: case VR.OD: case VR.OF: case VR.OL: case VR.OV: case VR.OW: case VR.SQ:
                case VR.SV: case VR.UC: case VR.UN: case VR.UR: case VR.UT: case VR.UV:
                    return true;
                default:
                    return false;
            }
        }

        internal static bool IsText(VR vr)
        {
            switch (vr)
            {
                case VR.AE: case VR.AS: case VR.CS: case VR.DA: case VR.DS: case VR.DT: case VR.IS:
                case VR.LO: case VR.LT: case VR.PN: case VR.SH: case VR.ST: case VR.TM: case VR.UC:
                case VR.UI: case VR.UR: case VR.UT:
                    return true;
                default:
                    return false;
            }
        }
    }
}

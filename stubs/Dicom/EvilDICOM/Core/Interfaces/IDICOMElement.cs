// Replacement for Evil DICOM (not served by the registry here): what every element offers.
using EvilDICOM.Core.Element;

namespace EvilDICOM.Core.Interfaces
{
    public interface IDICOMElement
    {
        Tag Tag { get; set; }

        object DData { get; set; }
    }
}

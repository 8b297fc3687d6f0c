// Replacement for Evil DICOM (not served by the registry here): the element model that fo-dicom's
// DicomDataset shares.
using EvilDICOM.Core.Enums;
using EvilDICOM.Core.Interfaces;

namespace EvilDICOM.Core.Element
{
    internal interface IElement : IDICOMElement
    {
        VR VR { get; }
    }

    public abstract class AbstractElement<T> : IElement
    {
        internal readonly VR VR;
        internal T Data;

        internal AbstractElement(VR vr)
        {
            VR = vr;
        }

        public Tag Tag { get; set; }

        public virtual object DData
        {
            get { return Data; }
            set { Data = (T)value; }
        }

        VR IElement.VR => VR;
    }
}

// Replacement for Evil DICOM (not served by the registry here): the element classes by VR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvilDICOM.Core.Enums;
using EvilDICOM.Core.Interfaces;

namespace EvilDICOM.Core.Element
{
    public class UniqueIdentifier : AbstractElement<string>
    {
        public UniqueIdentifier() : base(VR.UI) { }
    }

    public class ShortString : AbstractElement<string>
    {
        public ShortString() : base(VR.SH) { }
    }

    public class LongString : AbstractElement<string>
    {
        public LongString() : base(VR.LO) { }
    }

    public class ShortText : AbstractElement<string>
    {
        public ShortText() : base(VR.ST) { }
    }

    /// <summary>The text VRs without a class of their own (AE AS CS DS DT IS LT PN TM UC UR UT).</summary>
    internal class StringElement : AbstractElement<string>
    {
        internal StringElement(VR vr) : base(vr) { }
    }

    /// <summary>
    /// A date (DA): DData is the date, or null when the value is empty or not yyyyMMdd. The text
    /// read is kept, so an unchanged value is written back as it was.
    /// </summary>
    internal class Date : AbstractElement<DateTime?>
    {
        internal string Text;

        internal Date(Tag tag, string text) : base(VR.DA)
        {
            Tag = tag;
            Text = text;
            DateTime date;
            if (DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) Data = date;
        }

        public override object DData
        {
            get { return Data; }
            set
            {
                Data = (DateTime?)value;
                Text = Data?.ToString("yyyyMMdd", CultureInfo.InvariantCulture) ?? "";
            }
        }
    }

    /// <summary>Numbers and other binary values, kept as their bytes.</summary>
    internal class BinaryElement : AbstractElement<byte[]>
    {
        // Encapsulated (compressed) pixel data: the items as read, written back with undefined length.
        internal bool Encapsulated;

        internal BinaryElement(Tag tag, VR vr, byte[] data) : base(vr)
        {
            Tag = tag;
            Data = data;
        }
    }

    public class Sequence : AbstractElement<List<DICOMObject>>
    {
        public Sequence() : base(VR.SQ)
        {
            Data = new List<DICOMObject>();
        }

        public void SetData(DICOMObject[] items)
        {
            Data = items.ToList();
        }
    }

    internal static class ElementFactory
    {
        // The element class that a text VR takes, holding the text given.
        internal static IDICOMElement FromText(Tag tag, VR vr, string text)
        {
            if (!VRInfo.IsText(vr)) throw new NotSupportedException("VR " + vr + " of tag " + tag.Number.ToString("X8") + " is not text.");
            if (vr == VR.DA) return new Date(tag, text);
            AbstractElement<string> element;
            switch (vr)
            {
                case VR.UI: element = new UniqueIdentifier(); break;
                case VR.SH: element = new ShortString(); break;
                case VR.LO: element = new LongString(); break;
                case VR.ST: element = new ShortText(); break;
                default: element = new StringElement(vr); break;
            }
            element.Tag = tag;
            element.Data = text;
            return element;
        }

        // The value of a text element as it is written, several values joined by '\'.
        internal static string TextOf(IDICOMElement element)
        {
            var date = element as Date;
            if (date != null) return date.Text;
            var text = element as AbstractElement<string>;
            if (text == null) throw new InvalidCastException("Tag " + element.Tag.Number.ToString("X8") + " does not hold text.");
            return text.Data ?? "";
        }
    }
}

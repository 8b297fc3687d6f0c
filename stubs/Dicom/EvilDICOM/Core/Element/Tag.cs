// Replacement for Evil DICOM (not served by the registry here): a tag, group and element number.
using System;
using System.Globalization;

namespace EvilDICOM.Core.Element
{
    public class Tag
    {
        internal readonly uint Number;

        internal Tag(uint number)
        {
            Number = number;
        }

        // Eight hex digits, group then element, such as "300A0013".
        internal Tag(string hex) : this(ParseNumber(hex))
        {
        }

        internal static uint ParseNumber(string hex)
        {
            if (hex.Length != 8) throw new FormatException("A tag has eight hex digits: " + hex);
            return uint.Parse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }
    }
}

// Replacement for Evil DICOM (not served by the registry here): anonymizes a set of files with one
// mapping of UIDs and study IDs, so the files still reference one another.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using EvilDICOM.Anonymization.Settings;
using EvilDICOM.Core;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Enums;
using EvilDICOM.Core.Helpers;

namespace EvilDICOM.Anonymization
{
    public class AnonymizationQueue
    {
        // UIDs with this root are defined by DICOM (classes, transfer syntaxes) and stay.
        private const string DICOMRoot = "1.2.840.10008.";

        private readonly AnonymizationSettings settings;
        private readonly Dictionary<string, string> uids = new Dictionary<string, string>();
        private readonly Dictionary<string, string> studyIDs = new Dictionary<string, string>();

        private AnonymizationQueue(AnonymizationSettings settings)
        {
            this.settings = settings;
        }

        // Reads every file first, skipping those that cannot be read, and fixes a new value for
        // each UID and study ID met.
        public static AnonymizationQueue BuildQueue(AnonymizationSettings settings, IEnumerable<string> files)
        {
            var queue = new AnonymizationQueue(settings);
            foreach (var file in files)
            {
                DICOMObject dcm;
                try
                {
                    dcm = DICOMObject.Read(file);
                }
                catch
                {
                    continue;
                }
                foreach (var element in dcm.Descendants())
                {
                    if (element is UniqueIdentifier uid) queue.NewUIDs(uid.Data);
                    else if (element.Tag.Number == TagHelper.StudyID.Number) queue.NewStudyID(ElementFactory.TextOf(element));
                }
            }
            return queue;
        }

        // Changes dcm in place, in nested items too; a value the queue did not meet is added to
        // its mapping. Dates are emptied but kept, since the window writes back those it read.
        public void Anonymize(DICOMObject dcm)
        {
            if (settings.DoRemovePrivateTags) RemovePrivateTags(dcm);
            foreach (var element in dcm.Descendants())
            {
                if (element is UniqueIdentifier uid)
                {
                    if (settings.DoAnonymizeUIDs) uid.Data = NewUIDs(uid.Data);
                }
                else if (element is Date date) date.DData = null;
                else if (element is StringElement name && name.VR == VR.PN)
                {
                    if (settings.DoAnonymizeNames) name.Data = name.Tag.Number == TagHelper.PatientName.Number ? settings.LastName + "^Anonymized" : "Anonymized";
                }
                else if (element is AbstractElement<string> studyID && studyID.Tag.Number == TagHelper.StudyID.Number)
                {
                    if (settings.DoAnonymizeStudyIDs) studyID.Data = NewStudyID(studyID.Data);
                }
            }
        }

        // Private elements have an odd group number.
        private static void RemovePrivateTags(DICOMObject dcm)
        {
            dcm.Elements.RemoveAll(e => (e.Tag.Number >> 16 & 1) == 1);
            foreach (var item in dcm.Elements.OfType<Sequence>().SelectMany(s => s.Data)) RemovePrivateTags(item);
        }

        // Each value of a UI element, several joined by '\'.
        private string NewUIDs(string values)
        {
            return string.Join("\\", (values ?? "").Split('\\').Select(uid => uid == "" || uid.StartsWith(DICOMRoot) ? uid : Mapped(uids, uid, () => "2.25." + RandomNumber())));
        }

        // A Study ID is SH, at most 16 characters.
        private string NewStudyID(string studyID)
        {
            return string.IsNullOrEmpty(studyID) ? studyID : Mapped(studyIDs, studyID, () => (RandomNumber() % BigInteger.Pow(10, 16)).ToString());
        }

        private static string Mapped(Dictionary<string, string> mapping, string old, Func<string> create)
        {
            string value;
            if (!mapping.TryGetValue(old, out value)) mapping[old] = value = create();
            return value;
        }

        // A random 128-bit number: "2.25." and it make a valid UID of at most 44 characters.
        private static BigInteger RandomNumber()
        {
            return new BigInteger(Guid.NewGuid().ToByteArray().Concat(new byte[] { 0 }).ToArray());
        }
    }
}

// Replacement for Evil DICOM (not served by the registry here): what an AnonymizationQueue changes.
namespace EvilDICOM.Anonymization.Settings
{
    public class AnonymizationSettings
    {
        public bool DoAnonymizeUIDs { get; set; }

        public bool DoAnonymizeNames { get; set; }

        public bool DoAnonymizeStudyIDs { get; set; }

        public bool DoRemovePrivateTags { get; set; }

        // Patient's Name becomes LastName^Anonymized.
        public string LastName { get; set; }

        // A new settings object on each call, everything on.
        public static AnonymizationSettings Default
        {
            get
            {
                return new AnonymizationSettings
                {
                    DoAnonymizeUIDs = true,
                    DoAnonymizeNames = true,
                    DoAnonymizeStudyIDs = true,
                    DoRemovePrivateTags = true,
                    LastName = "Anonymized",
                };
            }
        }
    }
}

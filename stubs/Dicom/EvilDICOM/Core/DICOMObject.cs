// Replacement for Evil DICOM (not served by the registry here): a DICOM object, the file meta
// (group 0002) and the dataset in one list of elements. fo-dicom's DicomDataset is a view on it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Helpers;
using EvilDICOM.Core.Interfaces;
using EvilDICOM.Core.IO.Reading;
using EvilDICOM.Core.IO.Writing;

namespace EvilDICOM.Core
{
    public class DICOMObject
    {
        // The elements of this object in tag order; a sequence holds its items as objects.
        internal readonly List<IDICOMElement> Elements = new List<IDICOMElement>();

        public static DICOMObject Read(string path)
        {
            return DICOMFileReader.Read(path, null);
        }

        public void Write(string path)
        {
            DICOMFileWriter.Write(path, this);
        }

        public IDICOMElement FindFirst(Tag tag)
        {
            return Descendants().FirstOrDefault(e => e.Tag.Number == tag.Number);
        }

        public IDICOMElement FindFirst(string tag)
        {
            return FindFirst(new Tag(tag));
        }

        public List<IDICOMElement> FindAll(Tag tag)
        {
            return Descendants().Where(e => e.Tag.Number == tag.Number).ToList();
        }

        public List<IDICOMElement> FindAll(string tag)
        {
            return FindAll(new Tag(tag));
        }

        public void Remove(string tag)
        {
            uint number = Tag.ParseNumber(tag);
            Elements.RemoveAll(e => e.Tag.Number == number);
        }

        // An object holds one element a tag, so adding replaces an element with the same tag.
        public void Add(IDICOMElement element)
        {
            ReplaceOrAdd(element);
        }

        public void ReplaceOrAdd(IDICOMElement element)
        {
            Elements.RemoveAll(e => e.Tag.Number == element.Tag.Number);
            int index = Elements.FindIndex(e => e.Tag.Number > element.Tag.Number);
            Elements.Insert(index < 0 ? Elements.Count : index, element);
        }

        // Every element in tag order, each sequence followed by the elements of its items.
        internal IEnumerable<IDICOMElement> Descendants()
        {
            foreach (var element in Elements)
            {
                yield return element;
                var sequence = element as Sequence;
                if (sequence == null) continue;
                foreach (var nested in sequence.Data.SelectMany(item => item.Descendants())) yield return nested;
            }
        }

        // The element of this object itself, not of nested items, or null.
        internal IDICOMElement Get(uint tag)
        {
            return Elements.Find(e => e.Tag.Number == tag);
        }

        internal Encoding TextEncoding
        {
            get
            {
                var charset = Get(TagHelper.SpecificCharacterSet.Number);
                return CharacterSet.Of(charset == null ? null : ElementFactory.TextOf(charset));
            }
        }
    }
}

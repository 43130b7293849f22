/*
 * Holds a tree of document headers and looks headers up by their MappingId. DocumentMapInfo owns
 * the top-level headers and may also hold further maps in ExtPartDocumentMaps, each with its own
 * header tree. Parent links are not serialized, so InitDocumentMap has to be called after a map is
 * deserialized and before any code reads DocumentHeader.Parent.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PRILATO.Common
{
    class DocumentMapInfo
    {
        public DocumentMapInfo()
        {
            ExtPartDocumentMaps = new List<DocumentMapInfo>();
            Headers = new List<DocumentHeader>();
        }

        public string Key { get; set; }

        public List<DocumentHeader> Headers { get; set; }

        public List<DocumentMapInfo> ExtPartDocumentMaps { get; set; }

        /// <summary>
        /// Searches only this map's own header tree, not the trees in ExtPartDocumentMaps.
        /// </summary>
        public DocumentHeader GetByMappingId(string mappingId)
        {
            return GetByMappingId(Headers,mappingId);
        }
        /// <summary>
        /// Checks every header on the current level before descending, then recurses into each
        /// header's SubHeaders in order; a match on a higher level wins over a deeper one,
        /// duplicates resolve to the first found, and a null list yields null.
        /// </summary>
        public DocumentHeader GetByMappingId(List<DocumentHeader> headers,string mappingId)
        {
            if (headers == null) return null;
            var h = headers.FirstOrDefault(x => x.MappingId == mappingId);
            if (h != null) return h;
            foreach (var header in headers)
            {
                h = GetByMappingId(header.SubHeaders, mappingId);
                if (h != null) return h;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds Parent links that JSON does not restore: top-level headers get a null Parent,
        /// and each nested map is initialized recursively.
        /// </summary>
        public void InitDocumentMap()
        {
            foreach (var documentHeader in Headers)
            {
                SetDocHeaderParent(documentHeader, null);
            }

            if (ExtPartDocumentMaps != null)
            {
                foreach (var map in ExtPartDocumentMaps)
                {
                    map.InitDocumentMap();
                }
            }
        }

        /// <summary>
        /// Walks depth-first, setting each child's Parent to the header whose SubHeaders list holds
        /// it.
        /// </summary>
        private static void SetDocHeaderParent(DocumentHeader header, DocumentHeader parent)
        {
            header.Parent = parent;
            if (header.SubHeaders != null)
            {
                foreach (var documentHeader in header.SubHeaders)
                {
                    SetDocHeaderParent(documentHeader, header);
                }
            }
        }
    }

    class DocumentHeader
    {
        public string Title { get; set; }

        public string MappingId { get; set; }

        public List<DocumentHeader> SubHeaders { get; set; }

        /// <summary>
        /// Excluded from JSON so the child-to-parent back reference does not form a cycle;
        /// InitDocumentMap restores it.
        /// </summary>
        [JsonIgnore]
        public DocumentHeader Parent { get; set; }

        public string BookmarkName { get; set; }
    }
}

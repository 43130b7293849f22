using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// One value of type <typeparamref name="T"/> kept per open document. Word hands out a new
    /// proxy for a document each time it is asked, so values are keyed by the document behind the
    /// proxy (its underlying object), not by the proxy.
    /// </summary>
    public static class DocumentTags<T> where T : class
    {
        private static readonly Dictionary<object, T> Tags = new Dictionary<object, T>();

        /// <summary>The document's value, or null when none was set.</summary>
        public static T Get(Document wordDoc)
        {
            lock (Tags)
            {
                T value;
                Tags.TryGetValue(wordDoc.UnderlyingObject, out value);
                return value;
            }
        }

        /// <summary>Sets the document's value; null removes it.</summary>
        public static void Set(Document wordDoc, T value)
        {
            lock (Tags)
            {
                if (value == null)
                    Tags.Remove(wordDoc.UnderlyingObject);
                else
                    Tags[wordDoc.UnderlyingObject] = value;
            }
        }

        /// <summary>The values of all documents, as a list taken now.</summary>
        public static List<T> GetAll()
        {
            lock (Tags)
            {
                return Tags.Values.ToList();
            }
        }

        public static void ClearAll()
        {
            lock (Tags)
            {
                Tags.Clear();
            }
        }
    }
}

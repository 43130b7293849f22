/*
 * Persists two lists inside a Word document as custom XML parts, one for comments and one for
 * delete views, each under its own namespace. Each object is serialized to JSON and wrapped as
 * CDATA in a single root element, so the XML only frames the JSON. Reading needs exactly one
 * matching part and deserializes the root's text. Saving first deletes every part in the
 * namespace, then adds a new part unless the object is null, so passing null clears the stored
 * data.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using NetOffice.OfficeApi;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    public class CommentInfo {
        public static string SchemNamespace = "http://wwww.quanevio.com/xbrl/CommentInfo";
        public static string Check_NSLocalName = "cti";
        public static string Root_XElement = "CommentInfo";
        public class Comment {
            public string Id { get; set; }
            public string Content { get; set; }
            public string Author { get; set; }
            public DateTime LastModifyTime { get; set; }
        }


        public static CommentInfo GetCommentInfo(NetOffice.WordApi.Document wordDoc) {
            using (var customXmlParts = wordDoc.CustomXMLParts) {
                var selectXmlParts = customXmlParts.SelectByNamespace(CommentInfo.SchemNamespace);
                // Zero matching parts and several matching parts both yield null. A parse or
                // deserialization error also yields null, and it is logged instead of thrown.
                if (selectXmlParts.Count == 1) {
                    foreach (var customXMLPart in selectXmlParts) {
                        try {
                            // Value returns the root's text, which is the CDATA JSON that ToXML
                            // writes.
                            return JsonHelper.Deserialize<CommentInfo>((XElement.Parse(customXMLPart.XML)).Value);
                        }
                        catch (Exception ex) {
                            LogHelper.LogErrMsg(ex);
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        public static void SaveToDoc(NetOffice.WordApi.Document wordDoc, CommentInfo commentInfo) {
            using (var customXmlParts = wordDoc.CustomXMLParts) {
                foreach (var item in customXmlParts.SelectByNamespace(CommentInfo.SchemNamespace)) {
                    item.Delete();
                }
                if (commentInfo != null) {
                    customXmlParts.Add(commentInfo.ToXML());
                }
            }
        }
        /// <summary>
        /// Comments starts as an empty list, so a new instance can be filled and saved directly.
        /// </summary>
        public CommentInfo() {
            this.Comments = new List<Comment>();
        }
        public List<Comment> Comments { get; set; }


        protected string ToXML() {
            XNamespace ns = CommentInfo.SchemNamespace;
            XElement root = new XElement(ns + Root_XElement,
                      new XAttribute(XNamespace.Xmlns + CommentInfo.Check_NSLocalName, ns.NamespaceName));
            // The whole object goes into one CDATA node, so reading only needs the root's text.
            root.Add(new XCData(JsonHelper.Serialize(this)));

            var result = new XDocument();
            result.Add(root);
            return result.ToString();
        }

    }


    public class DeteleViewInfo {
        public static string SchemNamespace = "http://wwww.quanevio.com/xbrl/DeteleViewInfo";
        public static string Check_NSLocalName = "cti";
        /// <summary>
        /// The prefix and root name are the same as CommentInfo's, so only the namespace tells the
        /// two parts apart when they are selected.
        /// </summary>
        public static string Root_XElement = "CommentInfo";
        public class DeteleView {
            public string Id { get; set; }
            public string Content { get; set; }
            public string DateStr { get; set; }
        }


        /// <summary>
        /// Uses the same read rules as CommentInfo.GetCommentInfo but deserializes into
        /// DeteleViewInfo.
        /// </summary>
        public static DeteleViewInfo GetCommentInfo(NetOffice.WordApi.Document wordDoc) {
            using (var customXmlParts = wordDoc.CustomXMLParts) {
                var selectXmlParts = customXmlParts.SelectByNamespace(SchemNamespace);
                if (selectXmlParts.Count == 1) {
                    foreach (var customXMLPart in selectXmlParts) {
                        try {
                            return JsonHelper.Deserialize<DeteleViewInfo>((XElement.Parse(customXMLPart.XML)).Value);
                        }
                        catch (Exception ex) {
                            LogHelper.LogErrMsg(ex);
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        public static void SaveToDoc(NetOffice.WordApi.Document wordDoc, DeteleViewInfo deteleViewInfo) {
            using (var customXmlParts = wordDoc.CustomXMLParts) {
                foreach (var item in customXmlParts.SelectByNamespace(SchemNamespace)) {
                    item.Delete();
                }
                if (deteleViewInfo != null) {
                    // Views are copied into a fresh object that keeps only the first view for each
                    // Id. For example, Ids A, B, A are saved as A, B, and the saved A holds the
                    // first A's content.
                    var _deteleViewInfo = new DeteleViewInfo();
                    foreach (var item in deteleViewInfo.DeteleViews) {
                        if (!_deteleViewInfo.DeteleViews.Exists(delegate(DeteleView _item) {
                            return _item.Id == item.Id;
                        })) {
                            _deteleViewInfo.DeteleViews.Add(item);
                        }
                    }
                    customXmlParts.Add(_deteleViewInfo.ToXML());
                }
            }
        }
        public DeteleViewInfo() {
            DeteleViews = new List<DeteleView>();
        }
       public List<DeteleView> DeteleViews { get; set; }


        /// <summary>
        /// Serializes this instance, so the copy made in SaveToDoc writes only the deduplicated
        /// list.
        /// </summary>
        protected string ToXML() {
            XNamespace ns = SchemNamespace;
            XElement root = new XElement(ns + Root_XElement,
                      new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));
            root.Add(new XCData(JsonHelper.Serialize(this)));

            var result = new XDocument();
            result.Add(root);
            return result.ToString();
        }

    }
}

/*
 * For each template path, maps the name of each glossary building block (DocPart) to the set of
 * content-control ids found inside it. The template's glossary part is read once with the Open XML
 * SDK, and the result is kept for the life of the process in a static dictionary. If reading
 * fails, the error is logged and an empty or partial map is still cached, so that path is not read
 * again. Init only triggers this load ahead of use.
 */
using PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRILATO.Common.WordAddin
{
    class DocPartCCIdCache
    {
        /// <summary>
        /// The key is the template path string exactly as passed, so two spellings of one file load
        /// twice. The dictionary is not locked.
        /// </summary>
        static Dictionary<string, DocPartCCIdCache> cache = new Dictionary<string, DocPartCCIdCache>();

        private Dictionary<string, HashSet<string>> docPartCCIds = new Dictionary<string, HashSet<string>>();

        private static DocPartCCIdCache GetInstance(string templateFile)
        {
            DocPartCCIdCache result = null;
            if (!cache.TryGetValue(templateFile, out result))
            {
                result = Construct(templateFile);
                cache[templateFile] = result;
            }
            return result;
        }

        private static DocPartCCIdCache Construct(string templateFile)
        {
            var result = new DocPartCCIdCache();

            using (new PRILATO.Common.Utils.ProcessTimer(typeof(LogHelper), "DocPartCCIADCache初始化", 0))
            {
                try
                {
                    using (var fs = new System.IO.FileStream(templateFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        var package = WordprocessingDocument.Open(fs, false);

                        // A template without a glossary part makes this throw, and the catch
                        // leaves the map empty.
                        var docParts = package.MainDocumentPart.GlossaryDocumentPart.GlossaryDocument.DocParts;
                        var names = docParts.Descendants<DocPartName>();

                        foreach (var docPartName in names)
                        {
                            var name = docPartName.Val.Value;
                            var iDs = new HashSet<string>();
                            // DocPartName sits in DocPartProperties inside DocPart, so
                            // Parent.Parent is the whole DocPart and its body's SdtIds are
                            // included.
                            foreach (var sdtId in docPartName.Parent.Parent.Descendants<SdtId>())
                            {
                                var ccId = SdtIdHelper.ConvertSdtIdValToCCId((int)sdtId.Val);
                                if (sdtId.Val.HasValue && !iDs.Contains(ccId))
                                {
                                    // The HashSet holds each id once, even when it occurs in
                                    // several places in the part.
                                    iDs.Add(ccId);
                                }
                            }
                            // If two building blocks share a name, the later one replaces the
                            // earlier set.
                            result.docPartCCIds[name] = iDs;
                        }


                    }
                }
                catch (Exception ee)
                {
                    LogHelper.LogErrMsg(ee);
                }

            }

            return result;
        }

        public static HashSet<string> GetCCIdsInDocPart(string templateFile, string docPartName)
        {
            HashSet<string> vals;
            var obj = GetInstance(templateFile);
            obj.docPartCCIds.TryGetValue(docPartName, out vals);
            // An unknown name leaves vals null, and callers must handle that.
            return vals;
        }

        public static void Init(string templateFile)
        {
            // The empty name only forces the template to load, and the returned set is ignored.
            GetCCIdsInDocPart(templateFile, string.Empty);
        }


    }
}

/*
 * Merges the XBRL facts of a second report file into the main Word document. When the main
 * document is flagged as a report, Combine opens the other file and exports both documents to XBRL
 * instances. It optionally works out which presentation links should take the other file's values,
 * then imports the facts picked by GetImportingFacts back into the main document. Otherwise the
 * whole job goes to CombineReportFunc. GetPreLinksUseSubXbrl relies on GetLinkDic to map each
 * presentation link to a configured part.
 */
using PRILATO.Common;
using PRILATO.Common.Request;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 财报合并
    /// </summary>
    class CombineReports
    {

        public static void Combine(Document mainDoc, string subFilePath, List<bool> customizedCombineOptions)
        {
            var dctPrps = DocumentInfo.Get(mainDoc);
            if (dctPrps.IsReport)
            {
                Document subDoc = null;
                try
                {
                    using (var app = mainDoc.Application)
                    {
                        try
                        {
                            // The file is opened read-only, invisible, kept out of the
                            // recent-files list and with repair enabled; the finally block closes
                            // it without saving, so the merge never writes to it.
                            subDoc = app.Documents.Open(subFilePath, true, true, false, Type.Missing, Type.Missing, false, Type.Missing, Type.Missing, Type.Missing, Type.Missing, false, true);

                            var subDctPrps = DocumentInfo.Get(subDoc);

                            var xbrlMainDoc = ExportReport.Export(mainDoc, dctPrps.Mapping, true);
                            var xbrlSubDoc = ExportReport.Export(subDoc, subDctPrps.Mapping, true);

                            //需要用的线
                            List<PresentationLink> preLinksUseSubXbrl = null;
                            // With no options, preLinksUseSubXbrl stays null and only facts the
                            // main document lacks are imported.
                            if (customizedCombineOptions != null && customizedCombineOptions.Count > 0)
                            {
                                preLinksUseSubXbrl = GetPreLinksUseSubXbrl(xbrlMainDoc.Taxonomy, customizedCombineOptions, dctPrps.Config);
                            }

                           var importFacts = GetImportingFacts(mainDoc, xbrlMainDoc, subDoc, xbrlSubDoc, preLinksUseSubXbrl);

                           ImportXbrl.ImportToCurrentDoc(importFacts, mainDoc, true);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogErrMsg(ex);
                        }
                        finally
                        {
                            subDoc.Close(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                IxlaLix.ReportSystem.WordAddinCommon.CombineReportFunc.Combine(mainDoc, subFilePath, customizedCombineOptions);
            }
        }

        /// <summary>
        /// Builds a new instance on the main document's taxonomy that carries every context and
        /// unit of the other file and only those of its facts that should be imported.
        /// </summary>
        private static XbrlInstance GetImportingFacts(Document mainDoc, XbrlInstance mainXbrl, Document subDoc, XbrlInstance subXbrl, List<PresentationLink> preLinksUseSubXbrl)
        {
            var mainProps = DocumentInfo.Get(mainDoc);
            var subProps = DocumentInfo.Get(subDoc);

            var taxonomyModel = TaxonomyModel.GetInstance(mainXbrl.Taxonomy);

            XbrlInstance create = XbrlInstance.CreateFromTaxonomy(mainXbrl.Taxonomy.RootSchemas.Select(s => s.Location.Location).ToArray());
            //add contexts
            create.Contexts.AddRange(subXbrl.Contexts);
            //add units
            create.Units.AddRange(subXbrl.Units);
            //add subdoc items need import
            foreach (Fact fact in subXbrl.Facts)
            {
                Item item;
                if ((item = fact as Item) != null)
                {
                    //main doc中不存在，直接导入
                    if (!mainXbrl.Facts.Exists(mf => mf is Item && mf.Name == item.Name && mf.Namespace == item.Namespace && (mf as Item).ContextRefName == item.ContextRefName && (mf as Item).UnitRefName == item.UnitRefName))
                    {
                        create.Facts.Add(fact);
                    }
                    //预合并且事实项所属doc报表被设置为预合并
                    else if (preLinksUseSubXbrl != null && taxonomyModel.ConceptNameToPresentationDic.TryGetValue(item.QualifiedName, out var lms) && lms.Any(lm => preLinksUseSubXbrl.Contains(lm.Link)))
                    {
                        create.Facts.Add(fact);
                    }
                }
            }

            //按concept分组，以保证NoteBlock完整性
            foreach (var gt in subXbrl.Facts.Where(f => f is XBRLKernel.Tuple).GroupBy(f => f.Name))
            {
                //main doc中没有，直接导入
                if (!mainXbrl.Facts.Exists(f => f.Name == gt.Key))
                {
                    create.Facts.AddRange(gt);
                }
                else
                {
                    //预合并且事实项所属doc报表被设置为预合并
                    if (preLinksUseSubXbrl != null && taxonomyModel.ConceptNameToPresentationDic.TryGetValue(gt.First().QualifiedName, out var lms) && lms.Any(lm => preLinksUseSubXbrl.Contains(lm.Link)))
                    {
                        create.Facts.AddRange(gt);
                    }
                }
            }

            return create;
        }

        /// <summary>
        /// 获取预合并的线
        /// </summary>
        private static List<PresentationLink> GetPreLinksUseSubXbrl(XbrlTaxonomy taxonomy, List<bool> mainDocUse, ReportConfig reportConfig)
        {
            var retList = new List<PresentationLink>();

            var links = taxonomy.Linkbase.PrsentationLinks;

            var linksDic = GetLinkDic(reportConfig.Parts, links);

            //mainxbrl中应用了预合并的线
            for (int i = 0; i < links.Count; i++)
            {
                var link = links[i];

                var mainIsUse = true;
                try
                {
                    // The lookup goes through the link-to-part map and then the option list. A
                    // link with no mapped part, or with a part index past the end of the list,
                    // throws, is caught and counts as used by the main document. Example: link 3
                    // mapped to part 1 with mainDocUse[1] false is added to the result.
                    mainIsUse = mainDocUse[linksDic[i]];
                }
                catch { }

                if (!mainIsUse)
                {
                    retList.Add(link);
                }
            }

            return retList;
        }

        /// <summary>
        /// key为文件中的link，value为所在的xbrl
        /// </summary>
        private static Dictionary<int, int> GetLinkDic(List<Part> parts, List<PresentationLink> links)
        {
            var dic = new Dictionary<int, int>();

            for (int i = 0; i < links.Count; i++)
            {
                var link = links[i];
                for (int j = 0; j < parts.Count; j++)
                {
                    var part = parts[j];
                    // A link maps to a part when any of that part's links has the same role.
                    if (part.Links.FindAll((l) => l.Role == link.Role).Count > 0)
                    {
                        try
                        {
                            // A second matching part for the same link makes Add throw; the error
                            // is logged and the first part found is kept.
                            dic.Add(i, j);
                        }
                        catch
                        {
                            LogHelper.LogErrMsg(new Exception("Part" + part.Index.ToString() + "中有多个角色相同的link" + link.Role));
                        }
                    }
                }
            }

            return dic;
        }
    }
}

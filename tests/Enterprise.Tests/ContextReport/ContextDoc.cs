using System;
using System.IO;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.Tools;
using PRILATO.Common.WordAddin;
using PRILATO.Common;

namespace Enterprise.Tests.ContextReport
{
    /// <summary>
    /// Context reports made on the Word stand-in: a document whose XbrlInfo names a report code
    /// without a configuration (so DocumentContext says report and DocumentInfo does not), one
    /// paragraph per text, and a tiny taxonomy with a money and a text element.
    /// </summary>
    [Xunit.CollectionDefinition(ContextDoc.Collection)]
    public class WordAddinInstanceCollection
    {
    }

    internal static class ContextDoc
    {
        /// <summary>
        /// Tests that set WordAddinBase.Instance run one at a time.
        /// </summary>
        public const string Collection = "WordAddinBase.Instance";

        public const string Ns = "http://example.org/ctx";

        private static Application app;

        private static HostAddin addin;

        /// <summary>
        /// A bare add-in connected to the stand-in Word, so that code reaching Word through
        /// WordAddinBase.Instance (undo records, screen locks) finds it; none of GarteLixAddin's
        /// event handlers is registered.
        /// </summary>
        private class HostAddin : WordAddinBase
        {
            public override string ProgId
            {
                get { return "Enterprise.Tests.ContextReport"; }
            }
        }

        public static Application App
        {
            get
            {
                if (app == null)
                {
                    app = new Application();
                }
                if (addin == null || WordAddinBase.Instance != addin)
                {
                    addin = new HostAddin();
                    Array custom = new object[0];
                    ((IDTExtensibility2)addin).OnConnection(app, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
                }
                return app;
            }
        }

        public static Document Create(params string[] paragraphs)
        {
            var doc = App.Documents.Add();
            doc.Content.Text = string.Join("\r", paragraphs);
            new XbrlInfo { ReportCode = "CTXTEST", ZhengQuanDaiMa = "600000" }.SaveToWord(doc);
            return doc;
        }

        /// <summary>
        /// Wraps paragraph n (1-based, without its mark) in a control; empty text leaves the
        /// control showing its placeholder.
        /// </summary>
        public static ContentControl Wrap(Document doc, int paragraph, WdContentControlType type = WdContentControlType.wdContentControlText)
        {
            var p = doc.Paragraphs[paragraph].Range;
            return doc.ContentControls.Add(type, doc.Range(p.Start, p.End - 1));
        }

        /// <summary>
        /// Clicks a ribbon control on the document's window the way Word does: the handler that
        /// RibbonHandlerManager routes the id to gets OnRibbonAction.
        /// </summary>
        public static void Click(string controlId, Document doc)
        {
            var manager = typeof(GarteLix.Addin.GarteLixAddin).Assembly.GetType("PRILATO.Common.WordAddin.RibbonHandlerManager", true);
            var handler = manager.GetMethod("GetHandler").Invoke(null, new object[] { controlId });
            var control = new NetOffice.OfficeApi.RibbonControl(controlId, null, doc.ActiveWindow);
            handler.GetType().GetMethod("OnRibbonAction").Invoke(handler, new object[] { control, null });
        }

        /// <summary>
        /// Empty: showing its placeholder, or without text.
        /// </summary>
        public static bool IsEmpty(ContentControl cc)
        {
            return cc.ShowingPlaceholderText || cc.Range.Text == "";
        }

        public static System.Collections.Generic.Dictionary<string, ContentControl> Controls(Document doc)
        {
            return System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.Cast<ContentControl>(doc.ContentControls), c => c.ID);
        }

        public static ItemMapping MapItem(Document doc, ContentControl cc, string eleName, string contextId = null)
        {
            var mapping = new XbrlMapping(doc);
            var item = mapping.Add(new ItemMapping("", cc.ID, eleName) { ContextId = contextId });
            mapping.SaveToWord(doc);
            return item;
        }

        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ctxreport_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// ctx.xsd in dir: Cash (money, instant) and CompanyName (text).
        /// </summary>
        public static string WriteTaxonomy(string dir)
        {
            string path = Path.Combine(dir, "ctx.xsd");
            File.WriteAllText(path,
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:xbrli='http://www.xbrl.org/2003/instance' " +
                "targetNamespace='" + Ns + "' elementFormDefault='qualified'>" +
                "<xs:element name='Cash' id='ctx_Cash' type='xbrli:monetaryItemType' substitutionGroup='xbrli:item' xbrli:periodType='instant' nillable='true'/>" +
                "<xs:element name='CompanyName' id='ctx_CompanyName' type='xbrli:stringItemType' substitutionGroup='xbrli:item' xbrli:periodType='duration' nillable='true'/>" +
                "</xs:schema>");
            return path;
        }
    }
}

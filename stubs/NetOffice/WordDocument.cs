// Stands in for NetOffice.WordApi.Document (and _Document): one open document of the in-memory Word, saved to and loaded from .docx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    /// <summary>
    /// Models one open Word document over a shared DocModel: Document forwards its members to that
    /// model and its Open XML package, while the two property stores read and write the core,
    /// extended and custom file properties in the .docx and mark the model unsaved after each
    /// write.
    /// </summary>
    public delegate void Document_ContentControlAfterAddEventHandler(ContentControl newContentControl, bool inUndoRedo);
    public delegate void Document_ContentControlBeforeDeleteEventHandler(ContentControl oldContentControl, bool inUndoRedo);
    public delegate void Document_ContentControlOnEnterEventHandler(ContentControl contentControl);
    public delegate void Document_ContentControlOnExitEventHandler(ContentControl contentControl, ref bool cancel);

    public class _Document : COMObject
    {
        internal readonly DocModel D;
        internal _Document(DocModel d) { D = d; }
        public bool ShowRevisions { get { return D.ShowRevisions; } set { D.ShowRevisions = value; } }
        public override object UnderlyingObject { get { return D; } }
    }

    public class Document : _Document
    {
        internal Document(DocModel d) : base(d) { }

        private void Alive()
        {
            if (D.Closed) throw new global::System.Runtime.InteropServices.COMException("Object has been deleted.");
        }

        public Application Application { get { return new Application(D.App); } }
        public string FullName { get { return string.IsNullOrEmpty(D.FullName) ? D.DisplayName : D.FullName; } }
        public string Name { get { return D.DisplayName; } }
        public string Path { get { return string.IsNullOrEmpty(D.FullName) ? "" : global::System.IO.Path.GetDirectoryName(D.FullName); } }
        public bool Saved { get { return D.Saved; } set { D.Saved = value; } }
        public WdDocumentType Type { get { return D.IsTemplateFile ? WdDocumentType.wdTypeTemplate : WdDocumentType.wdTypeDocument; } }
        /// <summary>
        /// This is always Word 2013 mode, whatever the file holds, whereas Word reports the
        /// document's own compatibility mode.
        /// </summary>
        public int CompatibilityMode { get { return (int)WdCompatibilityMode.wdWord2013; } }
        public bool TrackRevisions
        {
            get { return D.TrackRevisions; }
            set
            {
                D.TrackRevisions = value;
                var sp = D.Main.DocumentSettingsPart;
                if (sp?.Settings != null)
                {
                    sp.Settings.RemoveAllChildren<W.TrackRevisions>();
                    if (value) sp.Settings.PrependChild(new W.TrackRevisions());
                }
            }
        }

        public Window ActiveWindow { get { Alive(); return new Window(D.Window); } }

        public Range Content { get { Alive(); return new Range(D.MainStory, 0, D.MainStory.Length); } }

        public Range Range(object start = null, object end = null)
        {
            Alive();
            var st = D.MainStory;
            int len = st.Length;
            int s = IsGiven(start) ? global::System.Convert.ToInt32(start) : 0;
            int e = IsGiven(end) ? global::System.Convert.ToInt32(end) : (IsGiven(start) ? s : len);
            if (!IsGiven(start) && !IsGiven(end)) e = len;
            s = Math.Max(0, Math.Min(s, len)); e = Math.Max(s, Math.Min(e, len));
            return new Range(st, s, e);
        }

        internal static bool IsGiven(object o) { return o != null && !(o is global::System.Reflection.Missing); }

        public ContentControls ContentControls { get { Alive(); return new ContentControls(D, () => D.MainStory.Root.Descendants<W.SdtElement>().Where(x => D.MainStory.Contains(x)).ToList()); } }

        public ContentControls SelectContentControlsByTag(string tag)
        {
            Alive();
            return new ContentControls(D, () => D.AllSdts().Where(s => (s.SdtProperties?.GetFirstChild<W.Tag>()?.Val?.Value ?? "") == (tag ?? "")).ToList());
        }

        public Tables Tables { get { Alive(); return new Tables(D.MainStory, () => D.Body.Elements<W.Table>().Concat(D.Body.Elements<W.SdtBlock>().SelectMany(s => s.Descendants<W.Table>().Where(t => !t.Ancestors<W.Table>().Any()))).Where(t => D.MainStory.Contains(t)).OrderBy(t => D.MainStory.OrderOf(t)).ToList()); } }
        public Paragraphs Paragraphs { get { return Content.Paragraphs; } }
        public Bookmarks Bookmarks { get { Alive(); return new Bookmarks(D, null); } }
        public Variables Variables { get { Alive(); return new Variables(D); } }
        public OfficeApi.CustomXMLParts CustomXMLParts { get { Alive(); return new OfficeApi.CustomXMLParts(D.XmlStore); } }
        public object BuiltInDocumentProperties { get { return new OfficeApi.DocumentProperties(new BuiltInPropertyStore(D)); } }
        public object CustomDocumentProperties { get { return new OfficeApi.DocumentProperties(new CustomPropertyStore(D)); } }
        /// <summary>
        /// Unlike ActiveWindow or Content, this getter and the ones below skip the Alive check, so
        /// they do not throw on a closed document as Word does.
        /// </summary>
        public Comments Comments { get { return new Comments(D, null); } }
        public Revisions Revisions { get { return new Revisions(D, D.MainStory.Root); } }
        public Fields Fields { get { return new Fields(D, D.MainStory.Root); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(D.MainStory, 0, int.MaxValue); } }
        public Shapes Shapes { get { return new Shapes(D); } }
        public Sections Sections { get { return new Sections(D); } }
        public StoryRanges StoryRanges { get { return new StoryRanges(D); } }

        /// <summary>The attached template (a Template); set with a path or a Template.</summary>
        public object AttachedTemplate
        {
            get { return new Template(D.App, D.AttachedTemplatePath); }
            set
            {
                var path = value is Template ? ((Template)value).FullName : global::System.Convert.ToString(value);
                AppModel.SetAttachedTemplate(D, path);
            }
        }

        public string WordOpenXML { get { return FlatOpc.FromDocument(D); } }

        public void Activate() { Alive(); D.App.Activate(D); }

        public void Close(object saveChanges = null, object originalFormat = null, object routeDocument = null)
        {
            bool? save = null;
            if (saveChanges is bool) save = (bool)saveChanges;
            else if (IsGiven(saveChanges)) save = global::System.Convert.ToInt32(saveChanges) != 0;
            // originalFormat and routeDocument are ignored here, while Word uses originalFormat to
            // choose the format the document is saved in.
            D.App.Close(D, save);
        }

        public void Save() { Alive(); D.App.Save(D, null, null, true); }

        public void SaveAs(object fileName = null, object fileFormat = null, object lockComments = null, object password = null,
            object addToRecentFiles = null, object writePassword = null, object readOnlyRecommended = null, object embedTrueTypeFonts = null,
            object saveNativePictureFormat = null, object saveFormsData = null, object saveAsAOCELetter = null, object encoding = null,
            object insertLineBreaks = null, object allowSubstitutions = null, object lineEnding = null, object addBiDiMarks = null)
        {
            Alive();
            WdSaveFormat? fmt = IsGiven(fileFormat) ? (WdSaveFormat?)(WdSaveFormat)global::System.Convert.ToInt32(fileFormat) : null;
            // Only the file name and format reach the save. Password, write password, encoding,
            // line endings and the other options are dropped here, whereas Word applies them.
            D.App.Save(D, global::System.Convert.ToString(fileName), fmt, true);
        }

        public void SaveAs2(object fileName = null, object fileFormat = null, object lockComments = null, object password = null,
            object addToRecentFiles = null, object writePassword = null, object readOnlyRecommended = null, object embedTrueTypeFonts = null,
            object saveNativePictureFormat = null, object saveFormsData = null, object saveAsAOCELetter = null, object encoding = null,
            object insertLineBreaks = null, object allowSubstitutions = null, object lineEnding = null, object addBiDiMarks = null,
            object compatibilityMode = null)
        {
            // compatibilityMode and every option other than the name and format are discarded
            // here, unlike Word, which saves in the requested compatibility mode.
            SaveAs(fileName, fileFormat);
        }

        /// <summary>Writes a PDF of the document's text (Word's layout engine is not rebuilt).</summary>
        public void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat, bool openAfterExport = false,
            object optimizeFor = null, object range = null, int from = 1, int to = 1, object item = null, bool includeDocProps = false,
            bool keepIRM = true, object createBookmarks = null, bool docStructureTags = true, bool bitmapMissingFonts = true,
            bool useISO19005_1 = false, object fixedFormatExtClassPtr = null)
        {
            Alive();
            // Word can also export XPS and honours range, from, to and the other options; this
            // stub throws for XPS and ignores those options.
            if (exportFormat != WdExportFormat.wdExportFormatPDF) throw new NotSupportedException("Only PDF export is available.");
            PdfExport.Write(D, outputFileName);
        }

        /// <summary>Converts an older-format document to the current format (nothing to do for .docx).</summary>
        public void Convert() { }

        public bool Undo(object times = null)
        {
            int n = IsGiven(times) ? global::System.Convert.ToInt32(times) : 1;
            bool any = false;
            for (int i = 0; i < n; i++) any |= D.Undo();
            return any;
        }

        public void UndoClear() { D.UndoStack.Clear(); }

        public event Document_ContentControlAfterAddEventHandler ContentControlAfterAddEvent { add { D.CcAfterAdd += value; } remove { D.CcAfterAdd -= value; } }
        public event Document_ContentControlBeforeDeleteEventHandler ContentControlBeforeDeleteEvent { add { D.CcBeforeDelete += value; } remove { D.CcBeforeDelete -= value; } }
        public event Document_ContentControlOnEnterEventHandler ContentControlOnEnterEvent { add { D.CcOnEnter += value; } remove { D.CcOnEnter -= value; } }
        public event Document_ContentControlOnExitEventHandler ContentControlOnExitEvent { add { D.CcOnExit += value; } remove { D.CcOnExit -= value; } }

        public new bool IsDisposed { get { return base.IsDisposed || D.Closed; } }
    }

    // ------------------------------------------------------------------ document properties

    internal sealed class BuiltInPropertyStore : OfficeApi.IPropertyStore
    {
        private readonly DocModel D;
        public BuiltInPropertyStore(DocModel d) { D = d; }
        public object Key { get { return "builtin:" + D.GetHashCode(); } }

        private static readonly string[] CoreNames = { "Title", "Subject", "Author", "Keywords", "Comments", "Last Author", "Revision Number", "Category", "Creation Date", "Last Save Time", "Content status" };
        private static readonly string[] ExtNames = { "Company", "Manager", "Template", "Application name", "Total editing time", "Number of Pages", "Number of Words", "Number of Characters" };

        public IEnumerable<string> Names { get { return CoreNames.Concat(ExtNames); } }


        public object Get(string name)
        {
            var p = D.Pkg.PackageProperties;
            switch (name.ToLowerInvariant())
            {
                case "title": return p.Title ?? "";
                case "subject": return p.Subject ?? "";
                case "author": return p.Creator ?? "";
                case "keywords": return p.Keywords ?? "";
                case "comments": return p.Description ?? "";
                case "last author": return p.LastModifiedBy ?? "";
                case "revision number": return p.Revision ?? "";
                case "category": return p.Category ?? "";
                case "content status": return p.ContentStatus ?? "";
                case "creation date": return p.Created ?? DateTime.Now;
                case "last save time": return p.Modified ?? DateTime.Now;
                case "company": return D.Main.Pkg().ExtendedFilePropertiesPart?.Properties?.Company?.Text ?? "";
                case "manager": return D.Main.Pkg().ExtendedFilePropertiesPart?.Properties?.Manager?.Text ?? "";
                case "template": return D.Main.Pkg().ExtendedFilePropertiesPart?.Properties?.Template?.Text ?? "";
                case "application name": return "Microsoft Office Word";
                // Page, word and character counts and total editing time fall through to an empty
                // string here, while Word returns numbers for them.
                default: return "";
            }
        }

        public void Set(string name, object value)
        {
            var p = D.Pkg.PackageProperties;
            var s = global::System.Convert.ToString(value);
            switch (name.ToLowerInvariant())
            {
                case "title": p.Title = s; break;
                case "subject": p.Subject = s; break;
                case "author": p.Creator = s; break;
                case "keywords": p.Keywords = s; break;
                case "comments": p.Description = s; break;
                case "last author": p.LastModifiedBy = s; break;
                case "category": p.Category = s; break;
                case "content status": p.ContentStatus = s; break;
                case "company":
                case "manager":
                    {
                        var part = D.Pkg.ExtendedFilePropertiesPart ?? D.Pkg.AddExtendedFilePropertiesPart();
                        if (part.Properties == null) part.Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
                        if (name.ToLowerInvariant() == "company") { part.Properties.Company = new DocumentFormat.OpenXml.ExtendedProperties.Company(s); }
                        else { part.Properties.Manager = new DocumentFormat.OpenXml.ExtendedProperties.Manager(s); }
                        part.Properties.Save();
                        break;
                    }
                default: throw new ArgumentException("The built-in property cannot be set: " + name);
            }
            D.Saved = false;
        }

        /// <summary>
        /// Every built-in property is reported as a string here, while Word reports the date and
        /// count properties with date and number types.
        /// </summary>
        public OfficeApi.Enums.MsoDocProperties TypeOf(string name) { return OfficeApi.Enums.MsoDocProperties.msoPropertyTypeString; }
        public void Add(string name, OfficeApi.Enums.MsoDocProperties type, object value) { throw new ArgumentException("Built-in properties cannot be added."); }
        public void Delete(string name) { Set(name, ""); }
    }

    internal sealed class CustomPropertyStore : OfficeApi.IPropertyStore
    {
        private readonly DocModel D;
        public CustomPropertyStore(DocModel d) { D = d; }
        public object Key { get { return "custom:" + D.GetHashCode(); } }

        private DocumentFormat.OpenXml.CustomProperties.Properties Props(bool create)
        {
            var part = D.Pkg.CustomFilePropertiesPart;
            if (part == null)
            {
                if (!create) return null;
                part = D.Pkg.AddCustomFilePropertiesPart();
                part.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
            }
            if (part.Properties == null) part.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
            return part.Properties;
        }

        private DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty Find(string name)
        {
            return Props(false)?.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().FirstOrDefault(p => string.Equals(p.Name?.Value, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<string> Names
        {
            get { return Props(false)?.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().Select(p => p.Name?.Value).ToList() ?? new List<string>(); }
        }

        public object Get(string name)
        {
            var p = Find(name);
            if (p == null) return null;
            if (p.VTBool != null) return p.VTBool.Text == "true" || p.VTBool.Text == "1";
            if (p.VTInt32 != null) return int.Parse(p.VTInt32.Text);
            if (p.VTDouble != null) return double.Parse(p.VTDouble.Text, global::System.Globalization.CultureInfo.InvariantCulture);
            if (p.VTFileTime != null) return DateTime.Parse(p.VTFileTime.Text, global::System.Globalization.CultureInfo.InvariantCulture);
            return p.InnerText;
        }

        public OfficeApi.Enums.MsoDocProperties TypeOf(string name)
        {
            var p = Find(name);
            if (p?.VTBool != null) return OfficeApi.Enums.MsoDocProperties.msoPropertyTypeBoolean;
            if (p?.VTInt32 != null) return OfficeApi.Enums.MsoDocProperties.msoPropertyTypeNumber;
            if (p?.VTDouble != null) return OfficeApi.Enums.MsoDocProperties.msoPropertyTypeFloat;
            if (p?.VTFileTime != null) return OfficeApi.Enums.MsoDocProperties.msoPropertyTypeDate;
            return OfficeApi.Enums.MsoDocProperties.msoPropertyTypeString;
        }

        private static void SetValue(DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty p, OfficeApi.Enums.MsoDocProperties type, object value)
        {
            p.RemoveAllChildren();
            switch (type)
            {
                case OfficeApi.Enums.MsoDocProperties.msoPropertyTypeBoolean: p.VTBool = new DocumentFormat.OpenXml.VariantTypes.VTBool(global::System.Convert.ToBoolean(value) ? "true" : "false"); break;
                case OfficeApi.Enums.MsoDocProperties.msoPropertyTypeNumber: p.VTInt32 = new DocumentFormat.OpenXml.VariantTypes.VTInt32(global::System.Convert.ToInt32(value).ToString()); break;
                case OfficeApi.Enums.MsoDocProperties.msoPropertyTypeFloat: p.VTDouble = new DocumentFormat.OpenXml.VariantTypes.VTDouble(global::System.Convert.ToDouble(value).ToString(global::System.Globalization.CultureInfo.InvariantCulture)); break;
                case OfficeApi.Enums.MsoDocProperties.msoPropertyTypeDate: p.VTFileTime = new DocumentFormat.OpenXml.VariantTypes.VTFileTime(global::System.Convert.ToDateTime(value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")); break;
                default: p.VTLPWSTR = new DocumentFormat.OpenXml.VariantTypes.VTLPWSTR(global::System.Convert.ToString(value) ?? ""); break;
            }
        }

        public void Set(string name, object value)
        {
            var p = Find(name);
            if (p == null) { Add(name, OfficeApi.Enums.MsoDocProperties.msoPropertyTypeString, value); return; }
            SetValue(p, TypeOf(name), value);
            Props(true).Save();
            D.Saved = false;
        }

        public void Add(string name, OfficeApi.Enums.MsoDocProperties type, object value)
        {
            var props = Props(true);
            if (Find(name) != null) throw new ArgumentException("A property with this name already exists: " + name);
            int pid = props.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().Select(p => p.PropertyId?.Value ?? 1).DefaultIfEmpty(1).Max() + 1;
            var np = new DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = Math.Max(2, pid), Name = name };
            SetValue(np, type, value);
            props.AppendChild(np);
            props.Save();
            D.Saved = false;
        }

        public void Delete(string name)
        {
            var p = Find(name);
            if (p == null) return;
            p.Remove();
            Props(true).Save();
            D.Saved = false;
        }
    }

    internal static class PartExt
    {
        public static WordprocessingDocument Pkg(this MainDocumentPart main) { return (WordprocessingDocument)main.OpenXmlPackage; }
    }
}

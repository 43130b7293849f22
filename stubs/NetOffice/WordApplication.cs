// Stands in for NetOffice.WordApi.Application and the application-level objects (Documents, Templates, Options, System, Dialogs, UndoRecord, Windows) of an in-memory Word.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    public delegate void Application_DocumentBeforeCloseEventHandler(Document doc, ref bool cancel);
    public delegate void Application_DocumentBeforeSaveEventHandler(Document doc, ref bool saveAsUI, ref bool cancel);
    public delegate void Application_DocumentChangeEventHandler();
    public delegate void Application_DocumentOpenEventHandler(Document doc);
    public delegate void Application_NewDocumentEventHandler(Document doc);
    public delegate void Application_QuitEventHandler();
    public delegate void Application_WindowDeactivateEventHandler(Document doc, Window wn);
    public delegate void Application_WindowSelectionChangeEventHandler(Selection sel);

    /// <summary>Word's application-wide state; every Application wrapper of one Word shares it.</summary>
    internal sealed class AppModel
    {
        public readonly List<DocModel> Docs = new List<DocModel>();
        public DocModel Active;
        public bool ScreenUpdating = true;
        /// <summary>Word started through automation is invisible until told otherwise.</summary>
        public bool Visible;
        public string StatusBar = "";
        public WdCursorType Cursor = WdCursorType.wdCursorNormal;
        public readonly UndoRecordModel UndoRecordModel = new UndoRecordModel();
        public readonly OfficeApi.CommandBars CommandBars = new OfficeApi.CommandBars();
        public readonly OfficeApi.COMAddIns COMAddIns = new OfficeApi.COMAddIns();
        public readonly Dictionary<string, TemplateModel> Templates = new Dictionary<string, TemplateModel>(StringComparer.OrdinalIgnoreCase);
        public bool CheckSpellingAsYouType = true, CheckGrammarAsYouType = true;
        public bool Quitted;
        public int ScreenRefreshCount;
        public readonly List<string> ShownDialogs = new List<string>();
        private int _newCount;
        /// <summary>What Selection.Paste inserts: copied content (Copy) or text the host puts here.</summary>
        public List<DocumentFormat.OpenXml.OpenXmlElement> ClipboardFragment;
        public string ClipboardText;

        public Application_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public Application_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public Application_DocumentChangeEventHandler DocumentChange;
        public Application_DocumentOpenEventHandler DocumentOpen;
        public Application_NewDocumentEventHandler NewDocument;
        public Application_QuitEventHandler Quit;
        public Application_WindowDeactivateEventHandler WindowDeactivate;
        public Application_WindowSelectionChangeEventHandler WindowSelectionChange;

        public AppModel()
        {
            // Word carries out its own Copy, Paste and Delete commands when they are run (ExecuteMso).
            CommandBars.MsoExecuted += idMso =>
            {
                if (Active == null) return;
                if (idMso == "Copy") Wrapper().Selection.Copy();
                else if (idMso == "Paste") Wrapper().Selection.Paste();
                else if (idMso == "Delete") Wrapper().Selection.Delete();
            };
        }

        public Application Wrapper() { return new Application(this); }

        public TemplateModel LoadTemplate(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            TemplateModel t;
            if (Templates.TryGetValue(path, out t)) return t;
            if (!File.Exists(path)) return null;
            t = new TemplateModel(path);
            Templates[path] = t;
            return t;
        }

        public string NextNewName() { return "Document" + (++_newCount); }

        // ---------------------------------------------------------------- events

        public void RaiseContentControlAfterAdd(DocModel doc, W.SdtElement sdt)
        {
            Ev.Each(doc.CcAfterAdd, h => h(new ContentControl(doc, sdt), false));
        }

        public void RaiseContentControlBeforeDelete(DocModel doc, W.SdtElement sdt)
        {
            Ev.Each(doc.CcBeforeDelete, h => h(new ContentControl(doc, sdt), false));
        }

        public void Activate(DocModel doc)
        {
            if (Active == doc) return;
            var old = Active;
            if (old != null && !old.Closed) Ev.Each(WindowDeactivate, h => h(new Document(old), new Window(old.Window)));
            Active = doc;
            Ev.Each(DocumentChange, h => h());
        }

        /// <summary>Moves a window's selection the way a user does, raising ContentControlOnExit/OnEnter and WindowSelectionChange.</summary>
        public void MoveSelection(WindowModel w, StoryModel st, int start, int end)
        {
            var sel = w.Selection;
            sel.Clamp();
            if (st == null) st = sel.Story;
            int len = st.Length;
            start = Math.Max(0, Math.Min(start, len)); end = Math.Max(start, Math.Min(end, len));
            if (sel.Story == st && sel.Start == start && sel.End == end) return;
            var oldCc = sel.Story.InnermostSdt(sel.Start, sel.End);
            var newCc = st.InnermostSdt(start, end);
            if (oldCc != null && oldCc != newCc && oldCc.Parent != null)
            {
                bool cancel = false;
                Ev.Each(w.Doc.CcOnExit, h => h(new ContentControl(w.Doc, oldCc), ref cancel));
                if (cancel) return;
            }
            sel.Story = st; sel.Start = start; sel.End = end;
            if (newCc != null && newCc != oldCc) Ev.Each(w.Doc.CcOnEnter, h => h(new ContentControl(w.Doc, newCc)));
            Ev.Each(WindowSelectionChange, h => h(new Selection(w)));
        }

        // ---------------------------------------------------------------- documents

        public DocModel Open(string path, bool readOnly, bool raise = true)
        {
            var full = Path.GetFullPath(path);
            var existing = Docs.FirstOrDefault(d => string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (existing != null) { Activate(existing); return existing; }
            var bytes = File.ReadAllBytes(full);
            var ext = Path.GetExtension(full).ToLowerInvariant();
            bool isTemplate = ext == ".dotx" || ext == ".dotm";
            var doc = new DocModel(this, bytes, full, isTemplate);
            doc.ReadOnly = readOnly;
            doc.DisplayName = Path.GetFileName(full);
            doc.AttachedTemplatePath = isTemplate ? full : ResolveAttachedTemplate(doc, full);
            Docs.Add(doc);
            Activate(doc);
            if (raise)
            {
                Ev.Each(DocumentOpen, h => h(new Document(doc)));
            }
            return doc;
        }

        private static string ResolveAttachedTemplate(DocModel doc, string docPath)
        {
            var settingsPart = doc.Main.DocumentSettingsPart;
            var at = settingsPart?.Settings?.GetFirstChild<W.AttachedTemplate>();
            if (at?.Id == null) return "";
            var rel = settingsPart.ExternalRelationships.FirstOrDefault(r => r.Id == at.Id.Value);
            if (rel == null) return "";
            var uri = rel.Uri;
            try
            {
                if (uri.IsAbsoluteUri) return uri.IsFile ? uri.LocalPath : uri.ToString();
                var s = Uri.UnescapeDataString(uri.OriginalString);
                return Path.IsPathRooted(s) ? s : Path.Combine(Path.GetDirectoryName(docPath) ?? "", s);
            }
            catch { return uri.OriginalString; }
        }

        public DocModel Add(string template)
        {
            byte[] bytes;
            string tplPath = "";
            if (!string.IsNullOrEmpty(template))
            {
                tplPath = Path.GetFullPath(template);
                bytes = File.ReadAllBytes(tplPath);
            }
            else bytes = EmptyDocx();
            var doc = new DocModel(this, bytes, "", false);
            doc.DisplayName = NextNewName();
            doc.AttachedTemplatePath = tplPath;
            if (!string.IsNullOrEmpty(tplPath)) SetAttachedTemplate(doc, tplPath);
            doc.Saved = true;
            Docs.Add(doc);
            Activate(doc);
            Ev.Each(NewDocument, h => h(new Document(doc)));
            return doc;
        }

        public static void SetAttachedTemplate(DocModel doc, string path)
        {
            doc.AttachedTemplatePath = path ?? "";
            var settingsPart = doc.Main.DocumentSettingsPart ?? doc.Main.AddNewPart<DocumentSettingsPart>();
            if (settingsPart.Settings == null) settingsPart.Settings = new W.Settings();
            var settings = settingsPart.Settings;
            var old = settings.GetFirstChild<W.AttachedTemplate>();
            if (old?.Id != null)
            {
                var rel = settingsPart.ExternalRelationships.FirstOrDefault(r => r.Id == old.Id.Value);
                if (rel != null) settingsPart.DeleteExternalRelationship(rel);
            }
            old?.Remove();
            if (string.IsNullOrEmpty(path)) return;
            var er = settingsPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate", new Uri(Path.GetFullPath(path), UriKind.Absolute));
            var at = new W.AttachedTemplate { Id = er.Id };
            // schema order: attachedTemplate follows the view/zoom/protection group; putting it first is accepted by Word and the SDK
            var anchor = settings.ChildElements.FirstOrDefault(c => c is W.LinkStyles || c is W.AutoFormatOverride || c is W.StyleLockThemesPart || c is W.DefaultTabStop);
            if (anchor != null) anchor.InsertBeforeSelf(at); else settings.PrependChild(at);
            doc.Saved = false;
        }

        public static byte[] EmptyDocx()
        {
            using (var ms = new MemoryStream())
            {
                using (var pkg = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    var main = pkg.AddMainDocumentPart();
                    main.Document = new W.Document(new W.Body(new W.Paragraph(), new W.SectionProperties(
                        new W.PageSize { Width = 11906U, Height = 16838U },
                        new W.PageMargin { Top = 1440, Right = 1800U, Bottom = 1440, Left = 1800U, Header = 851U, Footer = 992U, Gutter = 0U })));
                    var sp = main.AddNewPart<StyleDefinitionsPart>();
                    sp.Styles = new W.Styles(new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle()) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true });
                    var st = main.AddNewPart<DocumentSettingsPart>();
                    st.Settings = new W.Settings();
                    main.Document.Save();
                }
                return ms.ToArray();
            }
        }

        /// <summary>Closes a document: DocumentBeforeClose first (a handler may cancel), then the document and its window go away.</summary>
        public bool Close(DocModel doc, bool? saveChanges)
        {
            if (doc.Closed) return true;
            bool cancel = false;
            Ev.Each(DocumentBeforeClose, h => h(new Document(doc), ref cancel));
            if (cancel) return false;
            // Word prompts when saveChanges is omitted and shows Save As for a document that was
            // never saved. In this stub, null or false drops unsaved changes without asking, and
            // true quietly skips a document that has no file name.
            if (saveChanges == true && !doc.Saved && !string.IsNullOrEmpty(doc.FullName)) Save(doc, null, null, true);
            var win = new Window(doc.Window);
            bool wasActive = Active == doc;
            if (wasActive) Ev.Each(WindowDeactivate, h => h(new Document(doc), win));
            doc.Closed = true;
            Docs.Remove(doc);
            doc.Window.Destroy();
            if (wasActive)
            {
                Active = Docs.LastOrDefault();
                Ev.Each(DocumentChange, h => h());
            }
            doc.Dispose();
            return true;
        }

        /// <summary>Saves (DocumentBeforeSave first). A new document needs a path.</summary>
        public void Save(DocModel doc, string path, WdSaveFormat? format, bool raise)
        {
            if (raise)
            {
                bool saveAsUI = string.IsNullOrEmpty(path) && string.IsNullOrEmpty(doc.FullName);
                bool cancel = false;
                Ev.Each(DocumentBeforeSave, h => h(new Document(doc), ref saveAsUI, ref cancel));
                if (cancel) return;
            }
            var target = string.IsNullOrEmpty(path) ? doc.FullName : Path.GetFullPath(path);
            // Word's Save on a document that was never saved opens the Save As dialog rather than
            // failing as this stub does.
            if (string.IsNullOrEmpty(target))
                throw new global::System.Runtime.InteropServices.COMException("The document has no file name yet; use SaveAs2.");
            var fmt = format ?? FormatFromExtension(target);
            if (fmt == WdSaveFormat.wdFormatFilteredHTML || fmt == WdSaveFormat.wdFormatHTML)
            {
                File.WriteAllText(target, HtmlExport.ToHtml(doc.MainStory, 0, doc.MainStory.Length), new global::System.Text.UTF8Encoding(false));
                return;
            }
            if (fmt == WdSaveFormat.wdFormatPDF)
            {
                PdfExport.Write(doc, target);
                return;
            }
            if (fmt == WdSaveFormat.wdFormatText)
            {
                File.WriteAllText(target, doc.MainStory.GetText(0, doc.MainStory.Length).Replace("\r\a", "\t").Replace("\r", Environment.NewLine));
                return;
            }
            bool template = fmt == WdSaveFormat.wdFormatTemplate || fmt == WdSaveFormat.wdFormatXMLTemplate;
            var bytes = doc.ToBytes(template ? DocumentFormat.OpenXml.WordprocessingDocumentType.Template : DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            var dir = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(target, bytes);
            doc.FullName = target;
            doc.DisplayName = Path.GetFileName(target);
            doc.Saved = true;
        }

        /// <summary>F12: DocumentBeforeSave with SaveAsUI; unless a handler cancels, Word's Save As dialog saves as path.</summary>
        public void SaveAsWithDialog(DocModel doc, string path)
        {
            bool saveAsUI = true, cancel = false;
            Ev.Each(DocumentBeforeSave, h => h(new Document(doc), ref saveAsUI, ref cancel));
            if (!cancel) Save(doc, path, null, false);
        }

        private static WdSaveFormat FormatFromExtension(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".dotx": return WdSaveFormat.wdFormatXMLTemplate;
                case ".htm": case ".html": return WdSaveFormat.wdFormatFilteredHTML;
                case ".pdf": return WdSaveFormat.wdFormatPDF;
                case ".txt": return WdSaveFormat.wdFormatText;
                default: return WdSaveFormat.wdFormatDocumentDefault;
            }
        }
    }

    /// <summary>A template file (.dotx/.docx) with its building blocks.</summary>
    internal sealed class TemplateModel
    {
        public readonly string FullName;
        private WordprocessingDocument _pkg;
        private MemoryStream _ms;

        public TemplateModel(string path)
        {
            FullName = path;
            _ms = new MemoryStream(File.ReadAllBytes(path));
            _pkg = WordprocessingDocument.Open(_ms, false);
        }

        public MainDocumentPart Main { get { return _pkg.MainDocumentPart; } }

        public IEnumerable<W.DocPart> DocParts
        {
            get { return Main?.GlossaryDocumentPart?.GlossaryDocument?.DocParts?.Elements<W.DocPart>() ?? Enumerable.Empty<W.DocPart>(); }
        }

        public W.DocPart FindDocPart(string name)
        {
            return DocParts.FirstOrDefault(d => string.Equals(d.DocPartProperties?.DocPartName?.Val?.Value, name, StringComparison.Ordinal));
        }
    }

    public class _Application : COMObject
    {
        internal readonly AppModel M;
        internal _Application(AppModel m) { M = m; }
        public Application Application { get { return new Application(M); } }
        public UndoRecord UndoRecord { get { return new UndoRecord(M); } }
        public override object UnderlyingObject { get { return M; } }
    }

    /// <summary>Word. `new Application()` starts another (empty) Word.</summary>
    public class Application : _Application
    {
        private static AppModel _current;

        public Application() : base(new AppModel()) { if (_current == null) _current = M; }
        internal Application(AppModel m) : base(m) { }

        /// <summary>The Word the add-in runs in (GlobalModule.Application).</summary>
        internal static AppModel Current { get { return _current; } set { _current = value; } }

        /// <summary>Makes this Word the one GlobalModule.Application returns.</summary>
        public void MakeCurrent() { _current = M; }

        public Documents Documents { get { return new Documents(M); } }
        public Document ActiveDocument
        {
            get
            {
                if (M.Active == null) throw new global::System.Runtime.InteropServices.COMException("This command is not available because no document is open.");
                return new Document(M.Active);
            }
        }
        public Window ActiveWindow
        {
            get
            {
                if (M.Active == null) throw new global::System.Runtime.InteropServices.COMException("This command is not available because no document is open.");
                return new Window(M.Active.Window);
            }
        }
        public Selection Selection { get { return M.Active == null ? null : new Selection(M.Active.Window); } }
        public Windows Windows { get { return new Windows(M); } }
        public bool ScreenUpdating { get { return M.ScreenUpdating; } set { M.ScreenUpdating = value; } }
        public bool Visible { get { return M.Visible; } set { M.Visible = value; } }
        public object StatusBar { get { return M.StatusBar; } set { M.StatusBar = global::System.Convert.ToString(value); } }
        /// <summary>
        /// The version is fixed in this stub, whereas Word reports the version that is actually
        /// installed.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public System System { get { return new System(M); } }
        public Options Options { get { return new Options(M); } }
        public Templates Templates { get { return new Templates(M); } }
        public Dialogs Dialogs { get { return new Dialogs(M); } }
        public FontNames FontNames { get { return new FontNames(); } }
        public OfficeApi.CommandBars CommandBars { get { return M.CommandBars; } }
        public OfficeApi.COMAddIns COMAddIns { get { return M.COMAddIns; } }

        /// <summary>For the host: text that Selection.Paste inserts (what a user copied elsewhere); null uses the system clipboard.</summary>
        public string ClipboardText { get { return M.ClipboardText; } set { M.ClipboardText = value; M.ClipboardFragment = null; } }

        /// <summary>For the host: the user presses F12 and answers Word's Save As dialog with path.</summary>
        public void SaveAsWithDialog(string path) { M.SaveAsWithDialog(M.Active, path); }

        /// <summary>
        /// Only counts the calls and redraws nothing, unlike Word, which refreshes the display.
        /// </summary>
        public void ScreenRefresh() { M.ScreenRefreshCount++; }

        public void Quit() { Quit(null); }
        public void Quit(object saveChanges, object originalFormat = null, object routeDocument = null)
        {
            // originalFormat and routeDocument are ignored. Any nonzero number counts as true, so
            // wdPromptToSaveChanges (-2) saves without asking, where Word would prompt the user.
            bool? save = saveChanges == null || saveChanges is global::System.Reflection.Missing ? (bool?)null : global::System.Convert.ToInt32(saveChanges is bool ? ((bool)saveChanges ? -1 : 0) : saveChanges) != 0;
            // documents close first (a handler that cancels a close stops the quit), then Quit is raised
            foreach (var d in M.Docs.ToList()) if (!M.Close(d, save)) return;
            Ev.Each(M.Quit, h => h());
            M.Quitted = true;
        }

        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent { add { M.DocumentBeforeClose += value; } remove { M.DocumentBeforeClose -= value; } }
        public event Application_DocumentBeforeSaveEventHandler DocumentBeforeSaveEvent { add { M.DocumentBeforeSave += value; } remove { M.DocumentBeforeSave -= value; } }
        public event Application_DocumentChangeEventHandler DocumentChangeEvent { add { M.DocumentChange += value; } remove { M.DocumentChange -= value; } }
        public event Application_DocumentOpenEventHandler DocumentOpenEvent { add { M.DocumentOpen += value; } remove { M.DocumentOpen -= value; } }
        public event Application_NewDocumentEventHandler NewDocumentEvent { add { M.NewDocument += value; } remove { M.NewDocument -= value; } }
        public event Application_QuitEventHandler QuitEvent { add { M.Quit += value; } remove { M.Quit -= value; } }
        public event Application_WindowDeactivateEventHandler WindowDeactivateEvent { add { M.WindowDeactivate += value; } remove { M.WindowDeactivate -= value; } }
        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent { add { M.WindowSelectionChange += value; } remove { M.WindowSelectionChange -= value; } }
    }

    public class Documents : COMObject, IEnumerable<Document>
    {
        private readonly AppModel M;
        internal Documents(AppModel m) { M = m; }

        public int Count { get { return M.Docs.Count; } }

        /// <summary>Opens a .docx/.dotx (raises DocumentOpen).</summary>
        public Document Open(object fileName, object confirmConversions = null, object readOnly = null, object addToRecentFiles = null,
            object passwordDocument = null, object passwordTemplate = null, object revert = null, object writePasswordDocument = null,
            object writePasswordTemplate = null, object format = null, object encoding = null, object visible = null,
            object openAndRepair = null, object documentDirection = null, object noEncodingDialog = null, object xMLTransform = null)
        {
            // Only fileName and readOnly are used. The other arguments, such as the passwords,
            // format and visible, are ignored here, whereas Word honours them.
            bool ro = readOnly is bool && (bool)readOnly;
            return new Document(M.Open(global::System.Convert.ToString(fileName), ro));
        }

        /// <summary>Starts a document from a template file (raises NewDocument).</summary>
        public Document Add(object template = null, object newTemplate = null, object documentType = null, object visible = null)
        {
            // A template that is not a string is treated as no template. newTemplate, documentType
            // and visible are ignored, so this stub never creates a new template or a hidden
            // document, as Word can.
            var t = template as string;
            return new Document(M.Add(t));
        }

        public override object UnderlyingObject { get { return M.Docs; } }
        public IEnumerator<Document> GetEnumerator() { return M.Docs.ToList().Select(d => new Document(d)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Windows : COMObject, IEnumerable<Window>
    {
        private readonly AppModel M;
        internal Windows(AppModel m) { M = m; }
        /// <summary>
        /// Each document has exactly one window here, whereas Word can show one document in several
        /// windows.
        /// </summary>
        public IEnumerator<Window> GetEnumerator() { return M.Docs.ToList().Select(d => new Window(d.Window)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Word's System object (the mouse cursor).</summary>
    public class System : COMObject
    {
        private readonly AppModel M;
        internal System(AppModel m) { M = m; }
        public WdCursorType Cursor { get { return M.Cursor; } set { M.Cursor = value; } }
    }

    public class Options : COMObject
    {
        private readonly AppModel M;
        internal Options(AppModel m) { M = m; }
        public bool CheckSpellingAsYouType { get { return M.CheckSpellingAsYouType; } set { M.CheckSpellingAsYouType = value; } }
        public bool CheckGrammarAsYouType { get { return M.CheckGrammarAsYouType; } set { M.CheckGrammarAsYouType = value; } }
    }

    public class FontNames : COMObject, IEnumerable<string>
    {
        /// <summary>
        /// A fixed list of eleven names, not the fonts installed on the machine as in Word.
        /// </summary>
        private static readonly string[] Names = { "宋体", "黑体", "仿宋", "楷体", "微软雅黑", "Arial", "Calibri", "Cambria", "Times New Roman", "Segoe UI Symbol", "MS Gothic" };
        public IEnumerator<string> GetEnumerator() { return ((IEnumerable<string>)Names).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Dialogs : COMObject
    {
        private readonly AppModel M;
        internal Dialogs(AppModel m) { M = m; }
        public Dialog this[WdWordDialog index] { get { return new Dialog(M, index); } }
    }

    /// <summary>A built-in dialog: showing it is recorded (there is no UI), and it answers Cancel (0).</summary>
    public class Dialog : COMObject
    {
        private readonly AppModel M;
        internal Dialog(AppModel m, WdWordDialog type) { M = m; Type = type; }
        public WdWordDialog Type { get; }
        /// <summary>
        /// Word returns the button the user chose, -1 for OK, so code that waits for -1 never gets
        /// it from this stub.
        /// </summary>
        public int Show(object timeOut = null) { M.ShownDialogs.Add(Type.ToString()); return 0; }
    }

    public class Templates : COMObject, IEnumerable<Template>
    {
        private readonly AppModel M;
        internal Templates(AppModel m) { M = m; }
        /// <summary>
        /// Lists only attached templates and templates loaded through LoadTemplate. Word's
        /// Templates collection also holds the Normal template even when no document uses it.
        /// </summary>
        private List<string> Paths
        {
            get
            {
                var l = new List<string>();
                foreach (var d in M.Docs) if (!string.IsNullOrEmpty(d.AttachedTemplatePath) && !l.Contains(d.AttachedTemplatePath, StringComparer.OrdinalIgnoreCase)) l.Add(d.AttachedTemplatePath);
                foreach (var k in M.Templates.Keys) if (!l.Contains(k, StringComparer.OrdinalIgnoreCase)) l.Add(k);
                return l;
            }
        }
        public IEnumerator<Template> GetEnumerator() { return Paths.Select(p => new Template(M, p)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A template file and its building blocks.</summary>
    public class Template : COMObject
    {
        private readonly AppModel M;
        internal Template(AppModel m, string fullName) { M = m; FullName = fullName ?? ""; }
        public string FullName { get; }
        internal TemplateModel Model { get { return M.LoadTemplate(FullName); } }
        public BuildingBlockEntries BuildingBlockEntries { get { return new BuildingBlockEntries(M, Model); } }
        public override object UnderlyingObject { get { return FullName.ToLowerInvariant(); } }
    }

    /// <summary>Groups edits into one undo step while a custom record is open.</summary>
    public class UndoRecord : COMObject
    {
        private readonly AppModel M;
        internal UndoRecord(AppModel m) { M = m; }

        public void StartCustomRecord(string name = "")
        {
            var u = M.UndoRecordModel;
            if (u.Depth == 0) { u.Name = name ?? ""; u.SnapshotTaken.Clear(); }
            u.Depth++;
            u.Recording = true;
        }

        public void EndCustomRecord()
        {
            var u = M.UndoRecordModel;
            if (u.Depth > 0) u.Depth--;
            if (u.Depth == 0) { u.Recording = false; u.SnapshotTaken.Clear(); }
        }
    }
}

namespace NetOffice.WordApi.GlobalHelperModules
{
    /// <summary>The Word the code runs in.</summary>
    public static class GlobalModule
    {
        public static NetOffice.WordApi.Application Application
        {
            get
            {
                var m = NetOffice.WordApi.Application.Current;
                return m == null ? null : new NetOffice.WordApi.Application(m);
            }
        }
    }
}

namespace NetOffice.WordApi.Events
{
    /// <summary>Marker so that the namespace exists; nothing from it is used.</summary>
    public static class EventsInfo { }
}

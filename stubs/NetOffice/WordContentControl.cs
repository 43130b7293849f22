// Stands in for NetOffice.WordApi's content controls (ContentControls, ContentControl, list entries, XMLMapping) and building blocks, over w:sdt elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;
using W15 = DocumentFormat.OpenXml.Office2013.Word;

namespace NetOffice.WordApi
{
    public class ContentControls : COMObject, IEnumerable<ContentControl>
    {
        private readonly DocModel D;
        private readonly Func<List<W.SdtElement>> _source;

        internal ContentControls(DocModel d, Func<List<W.SdtElement>> source) { D = d; _source = source; }

        private List<W.SdtElement> Items { get { return _source().Where(s => s.Parent != null).ToList(); } }

        public int Count { get { return Items.Count; } }

        public ContentControl this[object index]
        {
            get
            {
                var items = Items;
                if (index is string)
                {
                    var s = items.FirstOrDefault(x => ContentControl.IdOf(x) == (string)index);
                    if (s == null) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                    return new ContentControl(D, s);
                }
                int i = Convert.ToInt32(index);
                if (i < 1 || i > items.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new ContentControl(D, items[i - 1]);
            }
        }

        /// <summary>Adds a control around the range (or the selection when no range is given); raises ContentControlAfterAdd.</summary>
        public ContentControl Add(object type = null, object range = null)
        {
            int t = Document.IsGiven(type) ? Convert.ToInt32(type) : 0;
            var r = range as Range;
            StoryModel st; int s, e;
            if (r != null) { st = r.Story; s = r.Start; e = r.End; }
            else { var sel = D.Window.Selection; sel.Clamp(); st = sel.Story; s = sel.Start; e = sel.End; }
            if (t == 8 && e > s)
            {
                // a check box replaces what the range held
                Edit.Delete(st, s, e, null);
                e = s;
            }
            var sdt = Edit.WrapInContentControl(st, s, e, t);
            return new ContentControl(D, sdt);
        }

        public override object UnderlyingObject { get { return this; } }
        public IEnumerator<ContentControl> GetEnumerator() { return Items.Select(s => new ContentControl(D, s)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ContentControl : COMObject
    {
        internal readonly DocModel D;
        internal readonly W.SdtElement Sdt;

        internal ContentControl(DocModel d, W.SdtElement sdt) { D = d; Sdt = sdt; }

        internal StoryModel Story { get { return D.StoryOf(Sdt) ?? D.MainStory; } }

        private W.SdtProperties Props { get { return Sdt.SdtProperties ?? Sdt.PrependChild(new W.SdtProperties()); } }

        internal static string IdOf(W.SdtElement sdt)
        {
            var v = sdt.SdtProperties?.GetFirstChild<W.SdtId>()?.Val?.Value;
            return v == null ? "" : unchecked((uint)v.Value).ToString();
        }

        public string ID { get { return IdOf(Sdt); } }

        public string Tag
        {
            get { return Sdt.SdtProperties?.GetFirstChild<W.Tag>()?.Val?.Value ?? ""; }
            set
            {
                var t = Props.GetFirstChild<W.Tag>();
                if (string.IsNullOrEmpty(value)) { t?.Remove(); }
                else if (t == null) Props.AppendChild(new W.Tag { Val = value });
                else t.Val = value;
                D.Changed();
            }
        }

        public string Title
        {
            get { return Sdt.SdtProperties?.GetFirstChild<W.SdtAlias>()?.Val?.Value ?? ""; }
            set
            {
                var t = Props.GetFirstChild<W.SdtAlias>();
                if (string.IsNullOrEmpty(value)) { t?.Remove(); }
                else if (t == null) Props.AppendChild(new W.SdtAlias { Val = value });
                else t.Val = value;
                D.Changed();
            }
        }

        public WdContentControlType Type
        {
            get
            {
                int t = Binding.TypeOf(Sdt);
                return t == 10 ? WdContentControlType.wdContentControlRichText : (WdContentControlType)t;
            }
        }

        public Range Range
        {
            get
            {
                var st = Story;
                var sp = st.ContentSpan(Sdt);
                if (sp.Start < 0) throw new global::System.Runtime.InteropServices.COMException("Object has been deleted.");
                return new Range(st, sp.Start, sp.End);
            }
        }

        private W.LockingValues? Lock
        {
            get { return Sdt.SdtProperties?.GetFirstChild<W.Lock>()?.Val?.Value; }
            set
            {
                var l = Props.GetFirstChild<W.Lock>();
                if (value == null) l?.Remove();
                else if (l == null) Props.AppendChild(new W.Lock { Val = value.Value });
                else l.Val = value.Value;
                D.Changed();
            }
        }

        public bool LockContentControl
        {
            get { var l = Lock; return l == W.LockingValues.SdtLocked || l == W.LockingValues.SdtContentLocked; }
            set { SetLocks(value, LockContents); }
        }

        public bool LockContents
        {
            get { var l = Lock; return l == W.LockingValues.ContentLocked || l == W.LockingValues.SdtContentLocked; }
            set { SetLocks(LockContentControl, value); }
        }

        private void SetLocks(bool control, bool contents)
        {
            if (control && contents) Lock = W.LockingValues.SdtContentLocked;
            else if (control) Lock = W.LockingValues.SdtLocked;
            else if (contents) Lock = W.LockingValues.ContentLocked;
            else Lock = null;
        }

        public WdContentControlAppearance Appearance
        {
            get
            {
                var a = Sdt.SdtProperties?.GetFirstChild<W15.Appearance>()?.Val?.Value;
                if (a == W15.SdtAppearance.Hidden) return WdContentControlAppearance.wdContentControlHidden;
                if (a == W15.SdtAppearance.Tags) return WdContentControlAppearance.wdContentControlTags;
                return WdContentControlAppearance.wdContentControlBoundingBox;
            }
            set
            {
                Props.RemoveAllChildren<W15.Appearance>();
                if (value != WdContentControlAppearance.wdContentControlBoundingBox)
                    Props.AppendChild(new W15.Appearance { Val = value == WdContentControlAppearance.wdContentControlHidden ? W15.SdtAppearance.Hidden : W15.SdtAppearance.Tags });
                D.Changed();
            }
        }

        public ContentControl ParentContentControl
        {
            get
            {
                var p = Sdt.Ancestors<W.SdtElement>().FirstOrDefault();
                return p == null ? null : new ContentControl(D, p);
            }
        }

        public bool ShowingPlaceholderText { get { return Edit.ShowingPlaceholder(Sdt); } }

        /// <summary>The building block that holds the placeholder text (null when the control names none).</summary>
        public BuildingBlock PlaceholderText
        {
            get
            {
                var name = Sdt.SdtProperties?.GetFirstChild<W.SdtPlaceholder>()?.DocPartReference?.Val?.Value;
                if (string.IsNullOrEmpty(name)) return null;
                var dp = D.FindDocPart(name);
                if (dp == null) return null;
                var part = D.Main.GlossaryDocumentPart != null && dp.Ancestors<W.GlossaryDocument>().FirstOrDefault() == D.Main.GlossaryDocumentPart.GlossaryDocument
                    ? (OpenXmlPart)D.Main.GlossaryDocumentPart : D.App.LoadTemplate(D.AttachedTemplatePath)?.Main?.GlossaryDocumentPart;
                return new BuildingBlock(D.App, dp, part);
            }
        }

        public bool Checked
        {
            get { return Binding.IsChecked(Sdt); }
            set
            {
                if (Binding.TypeOf(Sdt) != 8) throw new global::System.Runtime.InteropServices.COMException("This property is only available for check box content controls.");
                D.SetChecked(Story, Sdt, value);
            }
        }

        public void SetCheckedSymbol(int characterNumber, string font = "")
        {
            var cb = Props.GetFirstChild<W14.SdtContentCheckBox>();
            if (cb == null) return;
            cb.RemoveAllChildren<W14.CheckedState>();
            cb.AppendChild(new W14.CheckedState { Val = characterNumber.ToString("X4"), Font = font ?? "" });
            if (Checked) D.SetChecked(Story, Sdt, true);
            D.Changed();
        }

        public void SetUncheckedSymbol(int characterNumber, string font = "")
        {
            var cb = Props.GetFirstChild<W14.SdtContentCheckBox>();
            if (cb == null) return;
            cb.RemoveAllChildren<W14.UncheckedState>();
            cb.AppendChild(new W14.UncheckedState { Val = characterNumber.ToString("X4"), Font = font ?? "" });
            if (!Checked) D.SetChecked(Story, Sdt, false);
            D.Changed();
        }

        public ContentControlListEntries DropdownListEntries { get { return new ContentControlListEntries(this); } }

        public XMLMapping XMLMapping { get { return new XMLMapping(this); } }

        /// <summary>Removes the control; its content stays unless deleteContents. Raises ContentControlBeforeDelete.</summary>
        public void Delete(bool deleteContents = false)
        {
            if (Sdt.Parent == null) return;
            Edit.RemoveContentControl(Story, Sdt, deleteContents);
        }

        /// <summary>
        /// The fragment goes to this Word's in-memory clipboard, which Selection.Paste reads,
        /// instead of the system clipboard that Word uses, so other programs never see the copy.
        /// </summary>
        public void Copy() { D.App.ClipboardFragment = Edit.CopyFragment(Story, Story.SpanOf(Sdt).Start, Story.SpanOf(Sdt).End); }

        public override object UnderlyingObject { get { return Sdt; } }
    }

    public class ContentControlListEntries : COMObject, IEnumerable<ContentControlListEntry>
    {
        internal readonly ContentControl Owner;
        internal ContentControlListEntries(ContentControl owner) { Owner = owner; }

        internal OpenXmlCompositeElement List
        {
            get
            {
                var pr = Owner.Sdt.SdtProperties;
                return (OpenXmlCompositeElement)pr?.GetFirstChild<W.SdtContentComboBox>() ?? pr?.GetFirstChild<W.SdtContentDropDownList>();
            }
        }

        private List<W.ListItem> Items { get { return List?.Elements<W.ListItem>().ToList() ?? new List<W.ListItem>(); } }

        public int Count { get { return Items.Count; } }

        public ContentControlListEntry this[int index]
        {
            get
            {
                var items = Items;
                if (index < 1 || index > items.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new ContentControlListEntry(this, items[index - 1]);
            }
        }

        public ContentControlListEntry Add(string text, string value = "", int index = 0)
        {
            var list = List;
            if (list == null) throw new global::System.Runtime.InteropServices.COMException("This content control has no list.");
            var item = new W.ListItem { DisplayText = text, Value = string.IsNullOrEmpty(value) ? text : value };
            var items = Items;
            if (index >= 1 && index <= items.Count) items[index - 1].InsertBeforeSelf(item);
            else if (items.Count > 0) items.Last().InsertAfterSelf(item);
            else list.AppendChild(item);
            Owner.D.Changed();
            return new ContentControlListEntry(this, item);
        }

        public IEnumerator<ContentControlListEntry> GetEnumerator() { return Items.Select(i => new ContentControlListEntry(this, i)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ContentControlListEntry : COMObject
    {
        private readonly ContentControlListEntries _owner;
        private readonly W.ListItem _item;
        internal ContentControlListEntry(ContentControlListEntries owner, W.ListItem item) { _owner = owner; _item = item; }

        public string Text { get { return _item.DisplayText?.Value ?? ""; } set { _item.DisplayText = value; _owner.Owner.D.Changed(); } }
        public string Value { get { return _item.Value?.Value ?? ""; } set { _item.Value = value; _owner.Owner.D.Changed(); } }

        public void Delete() { _item.Remove(); _owner.Owner.D.Changed(); }

        /// <summary>Makes this entry the control's text (the mapped node gets the entry's value).</summary>
        public void Select()
        {
            var cc = _owner.Owner;
            var st = cc.Story;
            var sp = st.ContentSpan(cc.Sdt);
            Edit.ReplaceText(st, sp.Start, sp.End, Text, null);
        }

        public override object UnderlyingObject { get { return _item; } }
    }

    public class XMLMapping : COMObject
    {
        private readonly ContentControl _cc;
        internal XMLMapping(ContentControl cc) { _cc = cc; }

        private W.DataBinding B { get { return _cc.Sdt.SdtProperties?.GetFirstChild<W.DataBinding>(); } }

        public bool IsMapped { get { return B != null; } }
        public string XPath { get { return B?.XPath?.Value ?? ""; } }

        public OfficeApi.CustomXMLPart CustomXMLPart
        {
            get
            {
                var m = _cc.D.XmlStore.FindById(B?.StoreItemId?.Value);
                return m == null ? null : new OfficeApi.CustomXMLPart(_cc.D.XmlStore, m);
            }
        }

        public OfficeApi.CustomXMLNode CustomXMLNode
        {
            get
            {
                var b = B;
                var m = _cc.D.XmlStore.FindById(b?.StoreItemId?.Value);
                if (m == null) return null;
                XmlNode n;
                try { n = m.Xml.SelectSingleNode(b.XPath?.Value ?? "", m.NsManager(b.PrefixMappings?.Value)); } catch { return null; }
                return n == null ? null : new OfficeApi.CustomXMLNode(new OfficeApi.CustomXMLPart(_cc.D.XmlStore, m), n, b.XPath?.Value);
            }
        }

        /// <summary>Binds the control to the node the XPath selects; false when no node is found.</summary>
        public bool SetMapping(string xPath, string prefixMapping = "", OfficeApi.CustomXMLPart source = null)
        {
            var store = _cc.D.XmlStore;
            var candidates = source != null ? new List<OfficeApi.Model.XmlPartModel> { source.Model } : store.Parts;
            foreach (var m in candidates)
            {
                XmlNode n;
                try { n = m.Xml.SelectSingleNode(xPath, m.NsManager(prefixMapping)); }
                catch (global::System.Xml.XPath.XPathException) { return false; }
                if (n == null) continue;
                Bind(xPath, prefixMapping, m.Id);
                _cc.D.ShowValue(_cc.Story, _cc.Sdt, n is XmlElement ? n.InnerText : n.Value);
                return true;
            }
            return false;
        }

        public bool SetMappingByNode(OfficeApi.CustomXMLNode node)
        {
            if (node == null) return false;
            var part = node.PartWrapper.Model;
            var xpath = OfficeApi.Model.CustomXmlStore.CanonicalXPath(part, node.Node);
            var prefixes = string.Join(" ", part.Prefixes.Where(k => !string.IsNullOrEmpty(k.Key)).Select(k => "xmlns:" + k.Key + "='" + k.Value + "'"));
            Bind(xpath, prefixes, part.Id);
            _cc.D.ShowValue(_cc.Story, _cc.Sdt, node.NodeValue);
            return true;
        }

        private void Bind(string xpath, string prefixes, string storeId)
        {
            var pr = _cc.Sdt.SdtProperties ?? _cc.Sdt.PrependChild(new W.SdtProperties());
            pr.RemoveAllChildren<W.DataBinding>();
            var db = new W.DataBinding { XPath = xpath, StoreItemId = storeId };
            if (!string.IsNullOrEmpty(prefixes)) db.PrefixMappings = prefixes;
            // w:dataBinding goes after w:tag/w:id/w:lock/w:placeholder/w:showingPlcHdr and before the type element
            var typeEl = pr.ChildElements.FirstOrDefault(c => c is W.SdtContentText || c is W.SdtContentComboBox || c is W.SdtContentDropDownList || c is W.SdtContentDate || c is W.SdtContentPicture || c is W.SdtContentDocPartObject || c is W.SdtContentGroup || c is W.SdtContentRichText || c is W.SdtContentEquation || c is W.SdtContentCitation || c is W.SdtContentBibliography || c is W.SdtContentDocPartList);
            if (typeEl != null) typeEl.InsertBeforeSelf(db); else pr.AppendChild(db);
            _cc.D.HasBindings = true;
            _cc.D.Changed();
        }

        public void Delete()
        {
            B?.Remove();
            _cc.D.Changed();
        }
    }

    // ------------------------------------------------------------------ building blocks

    public class BuildingBlockEntries : COMObject
    {
        private readonly AppModel M;
        private readonly TemplateModel T;
        internal BuildingBlockEntries(AppModel m, TemplateModel t) { M = m; T = t; }

        public BuildingBlock this[object index]
        {
            get
            {
                if (T == null) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                W.DocPart dp;
                if (index is string) dp = T.FindDocPart((string)index);
                else dp = T.DocParts.ElementAtOrDefault(Convert.ToInt32(index) - 1);
                if (dp == null) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new BuildingBlock(M, dp, T.Main.GlossaryDocumentPart);
            }
        }
    }

    public class BuildingBlock : COMObject
    {
        private readonly AppModel M;
        private readonly W.DocPart _dp;
        private readonly OpenXmlPart _part;

        internal BuildingBlock(AppModel m, W.DocPart dp, OpenXmlPart part) { M = m; _dp = dp; _part = part; }

        private List<OpenXmlElement> Blocks
        {
            get
            {
                var body = _dp.DocPartBody;
                return body == null ? new List<OpenXmlElement>() : body.ChildElements.Where(x => !(x is W.SectionProperties)).ToList();
            }
        }

        /// <summary>The building block's text (paragraphs joined with \r).</summary>
        public string Value
        {
            get { return string.Join("\r", Blocks.SelectMany(b => b is W.Paragraph ? new[] { (W.Paragraph)b } : b.Descendants<W.Paragraph>()).Select(p => string.Concat(p.Descendants<W.Text>().Select(t => t.Text)))); }
        }

        /// <summary>Inserts a copy of the building block at the range (replacing it) and returns the inserted range.</summary>
        public Range Insert(Range where, object richText = null)
        {
            var blocks = Blocks;
            var target = where.D.Main;
            var copies = _part != null ? PartCopy.PrepareBlocks(_part, target, blocks) : blocks.Select(b => b.CloneNode(true)).ToList();
            bool rich = !(richText is bool) || (bool)richText;
            if (!rich)
            {
                var r0 = new Range(where.Story, where.Start, where.End);
                r0.Text = Value;
                return r0;
            }
            var sp = Edit.InsertBlocks(where.Story, where.Start, where.End, copies, null);
            return new Range(where.Story, sp.Start, sp.End);
        }

        public override object UnderlyingObject { get { return _dp; } }
    }
}

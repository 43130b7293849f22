// Stands in for Word's content-control data binding: keeps mapped controls and their custom XML nodes in step, and checkbox states.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;
using NetOffice.OfficeApi.Model;

namespace NetOffice.WordApi.Model
{
    internal sealed partial class DocModel
    {
        private bool _syncing;

        /// <summary>After text changed in [s,e): mapped controls there write their value to their node.</summary>
        private bool? _hasBindings;

        /// <summary>Whether any control is mapped to custom XML (checked once, then kept up to date).</summary>
        public bool HasBindings
        {
            get
            {
                if (_hasBindings == null) _hasBindings = AllStoriesElements().OfType<W.DataBinding>().Any();
                return _hasBindings.Value;
            }
            set { _hasBindings = value; }
        }

        public void BindingsMayHaveChanged() { _hasBindings = null; }

        public void AfterTextChange(StoryModel st, int s, int e)
        {
            if (_syncing || !HasBindings) return;
            var hits = new List<W.SdtElement>();
            foreach (var sdt in st.Root.Descendants<W.SdtElement>())
            {
                var b = Binding.Of(sdt);
                if (b == null) continue;
                var sp = st.SpanOf(sdt);
                if (sp.Start <= e && s <= sp.End) hits.Add(sdt);
            }
            foreach (var sdt in hits) PushToNode(st, sdt);
        }

        /// <summary>Writes a mapped control's value to its node and raises the part's NodeAfterReplace.</summary>
        public void PushToNode(StoryModel st, W.SdtElement sdt)
        {
            var b = Binding.Of(sdt);
            if (b == null || _syncing) return;
            var part = XmlStore.FindById(b.StoreItemId?.Value);
            if (part == null) return;
            XmlNode node;
            try { node = part.Xml.SelectSingleNode(b.XPath?.Value ?? "", part.NsManager(b.PrefixMappings?.Value)); } catch { return; }
            if (node == null) return;
            var value = Binding.ValueOf(st, sdt);
            var current = node is XmlElement ? node.InnerText : node.Value;
            if (current == value) return;
            var old = node.CloneNode(true);
            if (node is XmlElement) node.InnerText = value; else node.Value = value;
            // other controls mapped to the same node follow (without writing back)
            _syncing = true;
            try { XmlStore.NodeChanged(part, old, node, b.XPath?.Value, false); }
            finally { _syncing = false; }
            // handlers run outside the sync, so the changes they make are written to the part too
            XmlStore.RaiseNodeAfterReplace(part, old, node, b.XPath?.Value);
        }

        /// <summary>Every control mapped into the part shows its node's value.</summary>
        public void RefreshMappedControls(XmlPartModel part)
        {
            if (_syncing && part == null) return;
            bool was = _syncing;
            _syncing = true;
            try
            {
                foreach (var st in Stories.ToList())
                {
                    foreach (var sdt in st.Root.Descendants<W.SdtElement>().ToList())
                    {
                        var b = Binding.Of(sdt);
                        if (b == null || sdt.Parent == null) continue;
                        if (!string.Equals(b.StoreItemId?.Value, part.Id, StringComparison.OrdinalIgnoreCase)) continue;
                        XmlNode node;
                        try { node = part.Xml.SelectSingleNode(b.XPath?.Value ?? "", part.NsManager(b.PrefixMappings?.Value)); } catch { continue; }
                        if (node == null) continue;
                        ShowValue(st, sdt, node is XmlElement ? node.InnerText : node.Value);
                    }
                }
            }
            finally { _syncing = was; }
        }

        /// <summary>Puts a node value into a control (checkbox state, list display text or plain text).</summary>
        public void ShowValue(StoryModel st, W.SdtElement sdt, string value)
        {
            value = value ?? "";
            int type = Binding.TypeOf(sdt);
            if (type == 8)
            {
                var v = value.Trim().ToLowerInvariant();
                SetChecked(st, sdt, v == "true" || v == "1");
                return;
            }
            if (type == 7 || type == 9 || type == 2) return;
            var item = Binding.ListItems(sdt).FirstOrDefault(i => i.Value?.Value == value);
            var display = item?.DisplayText?.Value ?? value;
            var sp = st.ContentSpan(sdt);
            var current = Edit.ShowingPlaceholder(sdt) ? "" : st.GetText(sp.Start, sp.End);
            if (current == display) return;
            Edit.ReplaceText(st, sp.Start, sp.End, display, null);
        }

        public void SetChecked(StoryModel st, W.SdtElement sdt, bool value)
        {
            var cb = sdt.SdtProperties?.GetFirstChild<W14.SdtContentCheckBox>();
            if (cb == null) return;
            var chk = cb.GetFirstChild<W14.Checked>();
            if (chk == null) { chk = new W14.Checked(); cb.PrependChild(chk); }
            bool old = Binding.IsChecked(sdt);
            chk.Val = value ? W14.OnOffValues.One : W14.OnOffValues.Zero;
            var state = value ? (OpenXmlElement)cb.GetFirstChild<W14.CheckedState>() : cb.GetFirstChild<W14.UncheckedState>();
            string hex = value ? ((W14.CheckedState)state)?.Val?.Value : ((W14.UncheckedState)state)?.Val?.Value;
            string font = value ? ((W14.CheckedState)state)?.Font?.Value : ((W14.UncheckedState)state)?.Font?.Value;
            int code;
            string symbol = hex != null && int.TryParse(hex, global::System.Globalization.NumberStyles.HexNumber, null, out code) ? char.ConvertFromUtf32(code) : (value ? "\u2612" : "\u2610");
            var sp = st.ContentSpan(sdt);
            if (st.GetText(sp.Start, sp.End) != symbol)
            {
                Edit.ReplaceText(st, sp.Start, sp.End, symbol, null);
                if (!string.IsNullOrEmpty(font))
                {
                    foreach (var r in Edit.ContentOf(sdt)?.Descendants<W.Run>() ?? Enumerable.Empty<W.Run>())
                    {
                        var rp = r.RunProperties ?? r.PrependChild(new W.RunProperties());
                        var f = rp.GetFirstChild<W.RunFonts>() ?? rp.AppendChild(new W.RunFonts());
                        f.Ascii = font; f.HighAnsi = font; f.EastAsia = font;
                    }
                }
            }
            Changed();
            if (old != value && !_syncing) PushToNode(st, sdt);
        }

        /// <summary>Text of the building block a control names as its placeholder (document glossary, then the attached template).</summary>
        public string PlaceholderTextOf(W.SdtElement sdt)
        {
            var name = sdt.SdtProperties?.GetFirstChild<W.SdtPlaceholder>()?.DocPartReference?.Val?.Value;
            if (string.IsNullOrEmpty(name)) return null;
            var part = FindDocPart(name);
            return part == null ? null : string.Join("\r", part.Descendants<W.Paragraph>().Select(p => string.Concat(p.Descendants<W.Text>().Select(t => t.Text))));
        }

        public W.DocPart FindDocPart(string name)
        {
            var g = Main.GlossaryDocumentPart?.GlossaryDocument;
            var dp = g?.DocParts?.Elements<W.DocPart>().FirstOrDefault(d => d.DocPartProperties?.DocPartName?.Val?.Value == name);
            if (dp != null) return dp;
            var tpl = App.LoadTemplate(AttachedTemplatePath);
            return tpl?.FindDocPart(name);
        }
    }
}

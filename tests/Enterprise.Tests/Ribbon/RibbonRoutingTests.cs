using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GarteLix.Addin;
using PRILATO.Common.WordAddin;
using Xunit;

namespace Enterprise.Tests.Ribbon
{
    /// <summary>
    /// The ribbon XML and the handlers must agree: Office calls the generic callbacks of
    /// WordAddinBase by the names the XML gives, and WordAddinBase routes each call by control id
    /// through RibbonHandlerManager. An id without a handler is hidden and disabled.
    /// </summary>
    public class RibbonRoutingTests
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/office/2009/07/customui";

        // Generic callbacks that WordAddinBase routes by control id.
        private static readonly HashSet<string> RoutedCallbacks = new HashSet<string>
        {
            "OnRibbonAction", "OnToggleRibbonAction", "GetImage", "GetEnabled", "GetPressed", "GetLabel",
            "GetVisible", "OnComboboxSelectionChange", "OnComboboxGetItemCount", "OnComboboxGetItemLabel",
            "OnComboboxGetText"
        };

        private static readonly string[] CallbackAttributes =
        {
            "onLoad", "onAction", "onChange", "getImage", "getEnabled", "getPressed", "getLabel", "getVisible",
            "getItemCount", "getItemLabel", "getText"
        };

        private static Assembly AddinAssembly => typeof(GarteLixAddin).Assembly;

        private static XDocument LoadRibbon()
        {
            // The name [CustomUI] on GarteLixAddin gives.
            using (var stream = AddinAssembly.GetManifestResourceStream("GarteLix.Addin.Ribbon.xml"))
            {
                Assert.NotNull(stream);
                return XDocument.Load(stream);
            }
        }

        private static object GetHandler(string id)
        {
            return RibbonHandlerManager.GetHandler(id);
        }

        private static ICollection<string> AllHandlerIds()
        {
            GetHandler("tabReportHelper");
            var map = (IDictionary)typeof(RibbonHandlerManager).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return map.Keys.Cast<string>().ToList();
        }

        private static bool Overrides(object handler, string method)
        {
            return handler.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Any(m => m.Name == method && m.DeclaringType != m.GetBaseDefinition().DeclaringType);
        }

        [Fact]
        public void EveryRoutedControlHasAHandlerAndEveryHandlerIdIsInTheRibbon()
        {
            var ribbon = LoadRibbon();
            var routed = ribbon.Descendants()
                .Where(e => e.Attribute("id") != null && e.Attributes().Any(a => RoutedCallbacks.Contains(a.Value)))
                .Select(e => (string)e.Attribute("id"))
                .ToList();

            Assert.Contains("btnShowDocumentMap", routed);
            Assert.Empty(routed.Where(id => GetHandler(id) == null));
            // One handler instance serves all of its ids (SetFont tracks the selection once).
            Assert.Same(GetHandler("setBoldButton"), GetHandler("setFontSizeCombobox"));

            var xmlIds = new HashSet<string>(ribbon.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null));
            Assert.Empty(AllHandlerIds().Where(id => !xmlIds.Contains(id)));

            // The labels DocumentInfoFunc answers come through DocInfo, its only caller.
            Assert.Same(GetHandler("Docuemnt_Mark"), GetHandler("SwitchRelaDisplayBtn"));
            Assert.Contains("InfoReportBtn", xmlIds);
        }

        [Fact]
        public void EveryCallbackNamedInTheRibbonIsAPublicMethodOfTheAddin()
        {
            var ribbon = LoadRibbon();
            var names = ribbon.Descendants()
                .SelectMany(e => CallbackAttributes.Select(a => (string)e.Attribute(a)))
                .Where(n => n != null)
                .Distinct()
                .ToList();

            // onLoad="CustomUI_OnLoad" is inherited from NetOffice's COMAddin; it keeps RibbonUI.
            Assert.Contains("CustomUI_OnLoad", names);
            var missing = names.Where(n => typeof(GarteLixAddin).GetMethod(n, BindingFlags.Public | BindingFlags.Instance) == null).ToList();
            Assert.Empty(missing);

            var paste = ribbon.Descendants(Ns + "command").Single(c => (string)c.Attribute("idMso") == "Paste");
            Assert.Equal("OnPasteAction", (string)paste.Attribute("onAction"));
            Assert.Equal("GetPasteEnabled", (string)paste.Attribute("getEnabled"));
            Assert.Equal("GetDebugTabVisible",
                (string)ribbon.Descendants(Ns + "tab").Single(t => (string)t.Attribute("id") == "tabDebug").Attribute("getVisible"));
        }

        [Fact]
        public void PressedStateControlsAreTogglesAndListControlsAreComboBoxes()
        {
            var ribbon = LoadRibbon();
            foreach (var element in ribbon.Descendants().Where(e => e.Attribute("id") != null))
            {
                var id = (string)element.Attribute("id");
                var handler = GetHandler(id);
                if (handler == null)
                    continue;

                // Office hides a control whose getVisible answers false; the attribute is only set
                // where the handler decides visibility.
                if (element.Attribute("getVisible") != null)
                {
                    Assert.True(Overrides(handler, "GetVisible"), id);
                }

                if (element.Name == Ns + "comboBox")
                {
                    Assert.True(Overrides(handler, "OnComboboxGetItemCount"), id);
                    Assert.Equal("OnComboboxSelectionChange", (string)element.Attribute("onChange"));
                    Assert.Equal("OnComboboxGetItemCount", (string)element.Attribute("getItemCount"));
                    Assert.Equal("OnComboboxGetItemLabel", (string)element.Attribute("getItemLabel"));
                    Assert.Equal("OnComboboxGetText", (string)element.Attribute("getText"));
                }
                else if (element.Name == Ns + "group")
                {
                }
                else if (Overrides(handler, "GetPressed"))
                {
                    // A handler that supplies a pressed state acts only on a pressed value, which
                    // only OnToggleRibbonAction passes on.
                    Assert.True(element.Name == Ns + "toggleButton", id);
                    Assert.Equal("OnToggleRibbonAction", (string)element.Attribute("onAction"));
                    Assert.Equal("GetPressed", (string)element.Attribute("getPressed"));
                }
                else if (element.Name == Ns + "button")
                {
                    Assert.Equal("OnRibbonAction", (string)element.Attribute("onAction"));
                }
            }
        }
    }
}

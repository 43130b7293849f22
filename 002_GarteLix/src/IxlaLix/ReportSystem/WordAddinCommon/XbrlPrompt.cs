using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Fill-in prompts for taxonomy elements. Read from a prompt file beside the report
    /// configuration, or from the document's custom XML part in SchemNamespace; both hold
    /// &lt;Prompts&gt;&lt;Link&gt;&lt;Prompt EleName=""&gt;&lt;Content&gt;text&lt;/Content&gt;
    /// &lt;CCIDs EleName=""&gt;&lt;CCID&gt;id&lt;/CCID&gt;…&lt;/CCIDs&gt;&lt;/Prompt&gt;…&lt;/Link&gt;&lt;/Prompts&gt;.
    /// A prompt without CCIDs applies to every control of the element; CCIDs narrow it, per leaf
    /// element, to the listed controls.
    /// </summary>
    public class XbrlPrompt
    {
        public const string SchemNamespace = @"http://wwww.quanevio.com/xbrl/Prompt";

        public List<PromptLink> Links { get; private set; }

        public XbrlPrompt(string path)
        {
            Links = new List<PromptLink>();
            Load(XElement.Load(path));
        }

        public XbrlPrompt(Document wordDoc)
        {
            Links = new List<PromptLink>();
            using (var parts = wordDoc.CustomXMLParts)
            {
                var selected = parts.SelectByNamespace(SchemNamespace);
                if (selected == null || selected.Count == 0)
                {
                    return;
                }
                Load(XElement.Parse(selected[1].XML));
            }
        }

        private void Load(XElement root)
        {
            foreach (var link in root.Elements().Where(e => e.Name.LocalName == "Link"))
            {
                var promptLink = new PromptLink();
                foreach (var p in link.Elements().Where(e => e.Name.LocalName == "Prompt"))
                {
                    var prompt = new PromptPrompt
                    {
                        EleName = (string)p.Attribute("EleName"),
                        Content = p.Elements().Where(e => e.Name.LocalName == "Content").Select(e => e.Value).FirstOrDefault() ?? ""
                    };
                    foreach (var c in p.Elements().Where(e => e.Name.LocalName == "CCIDs"))
                    {
                        prompt.CCIDsList.Add(new PromptCCIDs
                        {
                            EleName = (string)c.Attribute("EleName"),
                            CCIDs = c.Elements().Where(e => e.Name.LocalName == "CCID").Select(e => e.Value).ToList()
                        });
                    }
                    promptLink.Prompts.Add(prompt);
                }
                Links.Add(promptLink);
            }
        }
    }

    public class PromptLink
    {
        public PromptLink()
        {
            Prompts = new List<PromptPrompt>();
        }

        public List<PromptPrompt> Prompts { get; private set; }
    }

    public class PromptPrompt
    {
        public PromptPrompt()
        {
            CCIDsList = new List<PromptCCIDs>();
        }

        public string EleName { get; set; }

        public string Content { get; set; }

        public List<PromptCCIDs> CCIDsList { get; private set; }
    }

    /// <summary>
    /// The controls of leaf element EleName to which a prompt is limited.
    /// </summary>
    public class PromptCCIDs
    {
        public string EleName { get; set; }

        public List<string> CCIDs { get; set; }
    }
}

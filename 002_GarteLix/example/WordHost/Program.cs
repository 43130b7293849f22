// WordHost: does Word's part for the GarteLix add-in and no more. It creates the Word stand-in,
// opens the document named on the command line (or a new one), connects the add-in as Word does
// (OnConnection, the ribbon XML and its onLoad, the task-pane factory, OnStartupComplete), then
// carries out the user's actions given on the command line in order, clicking ribbon controls
// through the callbacks the ribbon XML names for them. At the end it closes the documents,
// disconnects the add-in and prints the state of the document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GarteLix.Addin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.Tools;
using NetOffice.WordApi.Tools;
using Word = NetOffice.WordApi;

namespace WordHost
{
    /// <summary>
    /// Drives the GarteLix add-in from the command line: Main owns the process, and Host owns the
    /// Word application, the connected add-in and the parsed ribbon XML. The monitor of
    /// app.UnderlyingObject stands for Word being busy. Main holds it while opening and connecting,
    /// Run holds it for each action, Idle gives it up while waiting, and Main takes it again before
    /// printing and shutting down. Host reaches the add-in only by reflection, turning each
    /// callback name from the ribbon XML into a public instance method of the add-in. Connect must
    /// run before any action, because Controls, Click and Mso all read the ribbon it stores.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The help text and error text for the command line. Every action except --save and --show
        /// takes the next argument as its value, which is how the loop in Main steps through args.
        /// </summary>
        private const string Usage =
@"usage: WINWORD.exe [document.docx] [action ...]
actions, carried out in order:
  --click ID            click the ribbon button ID (its onAction callback)
  --toggle ID=true|false press or release the toggle button ID
  --combo ID=TEXT       type TEXT into the combo box ID
  --mso IDMSO           run the built-in command IDMSO (repurposed by the add-in when its XML says so;
                        Copy copies the selection with its content controls, Paste inserts it;
                        ContentControlRichText adds a content control around the selection)
  --select TAG          put the cursor into the content control tagged TAG (enter/exit events)
  --select-at START[:END] select characters START to END of the document
  --type TEXT           type TEXT at the cursor
  --tick TAG[#N]        click a check box: the one tagged TAG (or the first in the control tagged TAG),
                        #N the Nth box from there on; the cursor enters it and its state flips
  --choose TAG=ENTRY    pick ENTRY in the dropdown or combo box tagged TAG (the cursor enters it and
                        stays there: leaving it, e.g. by --select-at, raises its exit)
  --clipboard TEXT      put TEXT on the clipboard
  --clipboard-html FILE put FILE's text on the clipboard as ""HTML Format"" (as Excel does for a copied range)
  --idle SECONDS        do nothing for SECONDS: Word's message loop runs, so the add-in's timers tick
  --save                save the document (Ctrl+S)
  --save-as PATH        F12, and answer Word's Save As dialog with PATH
  --open PATH           open another document
  --show                print the document's state now";

        /// <summary>
        /// Windows Forms clipboard calls and the WPF dispatcher frame pushed by --idle both need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // --help or -h anywhere on the line wins over every other argument, and Word is never
            // started.
            if (args.Contains("--help") || args.Contains("-h"))
            {
                Console.WriteLine(Usage);
                return 0;
            }
            var app = new Word.Application();
            // Word started by its user is visible (its windows own the add-in's dialogs).
            app.Visible = true;
            var host = new Host(app);
            // Word's main thread is busy (it holds its lock) but between the user's actions and while idle.
            System.Threading.Monitor.Enter(app.UnderlyingObject);
            // i is the index of the first action; a leading argument without "--" is the document
            // to open and is skipped by the loop.
            int i = 0;
            if (args.Length > 0 && !args[0].StartsWith("--"))
            {
                host.Open(args[0]);
                i = 1;
            }
            else
            {
                Console.WriteLine("new document");
                app.Documents.Add();
            }
            // The add-in is connected only after a document exists, so its startup code sees an
            // active document and window.
            host.Connect(new GarteLixAddin());
            // From here on the lock is held only inside Run, so other threads can call into Word
            // between actions.
            System.Threading.Monitor.Exit(app.UnderlyingObject);

            int failures = 0;
            for (; i < args.Length; i++)
            {
                string action = args[i];
                // value is always the next argument, or null when the action is the last one;
                // --save and --show ignore it.
                string value = i + 1 < args.Length ? args[i + 1] : null;
                try
                {
                    // An unknown action stops the run at once with exit code 2, and the actions
                    // after it are not carried out.
                    if (!host.Run(action, value))
                    {
                        Console.Error.WriteLine(Usage);
                        return 2;
                    }
                }
                catch (Exception ex)
                {
                    // A failing action is reported and counted, and the run goes on with the next
                    // action.
                    failures++;
                    Console.WriteLine("  failed: " + ex);
                }
                // Consumes the value argument. For example, "--type abc --save" runs type with
                // "abc", skips "abc", then runs save with no value.
                if (action != "--save" && action != "--show")
                {
                    i++;
                }
            }

            // Taken again without a matching release, so nothing else reaches Word while the final
            // state is printed and everything closes.
            System.Threading.Monitor.Enter(app.UnderlyingObject);
            host.PrintState();
            host.Shutdown();
            // Exit code 1 means at least one action threw; the state is still printed and Word
            // still shut down.
            return failures == 0 ? 0 : 1;
        }
    }

    /// <summary>Word's side: the application, the connected add-in and its ribbon.</summary>
    internal sealed class Host
    {
        private readonly Word.Application app;
        /// <summary>
        /// These three are set by Connect, and every action depends on them.
        /// </summary>
        private COMAddin addin;
        private XElement ribbon;
        private IRibbonUI ribbonUI;

        public Host(Word.Application app)
        {
            this.app = app;
        }

        public void Open(string path)
        {
            Console.WriteLine("open " + path);
            app.Documents.Open(System.IO.Path.GetFullPath(path));
        }

        public void Connect(COMAddin comAddin)
        {
            addin = comAddin;
            // OnConnection and OnStartupComplete take a custom array by ref; an empty one is
            // passed, since Word sends no custom data.
            Array custom = new object[0];
            ((IDTExtensibility2)addin).OnConnection(app, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            Console.WriteLine("connected " + addin.GetType().FullName);
            // "Microsoft.Word.Document" is the ribbon id Word asks for; the returned XML is parsed
            // once and kept for looking up controls and callbacks.
            string xml = ((IRibbonExtensibility)addin).GetCustomUI("Microsoft.Word.Document");
            ribbon = XElement.Parse(xml);
            ((ICustomTaskPaneConsumer)addin).CTPFactoryAvailable(null);
            // onLoad receives the IRibbonUI, so the add-in can hold it and later ask for controls
            // to be refreshed; this happens before OnStartupComplete.
            string onLoad = (string)ribbon.Attribute("onLoad");
            ribbonUI = new IRibbonUI();
            if (onLoad != null)
            {
                Call(onLoad, ribbonUI);
            }
            ((IDTExtensibility2)addin).OnStartupComplete(ref custom);
            // Word draws the ribbon once it has loaded: it asks each control for its image.
            foreach (XElement control in Controls().Where(c => c.Attribute("getImage") != null))
            {
                Get(control, "getImage", RibbonControl((string)control.Attribute("id")));
            }
            Console.WriteLine("ribbon loaded: {0} controls, onLoad {1}", Controls().Count(), onLoad ?? "(none)");
        }

        /// <summary>Carries out one user action; Word is busy meanwhile (another thread's calls into it wait).</summary>
        public bool Run(string action, string value)
        {
            // lock is Monitor.Enter and Monitor.Exit on the same object Main uses, so an action
            // and another thread's call into Word never overlap.
            lock (app.UnderlyingObject)
            {
                return Act(action, value);
            }
        }

        /// <summary>
        /// Returns false only for an unrecognised action; a malformed value throws instead and is
        /// counted as a failure by Main.
        /// </summary>
        private bool Act(string action, string value)
        {
            switch (action)
            {
                case "--click":
                    Click(value, null);
                    return true;
                case "--toggle":
                    // Splits at the first '=' only, so "Name=a=b" gives the control "Name" and the
                    // value "a=b"; a missing '=' makes toggle[1] throw.
                    string[] toggle = value.Split(new[] { '=' }, 2);
                    Click(toggle[0], bool.Parse(toggle[1]));
                    return true;
                case "--combo":
                    string[] combo = value.Split(new[] { '=' }, 2);
                    Combo(combo[0], combo[1]);
                    return true;
                case "--mso":
                    Mso(value);
                    return true;
                case "--select":
                    SelectContentControl(value);
                    return true;
                case "--select-at":
                    // "5:9" selects characters 5 to 9, while "5" gives SetRange(5, 5), a collapsed
                    // cursor at 5.
                    string[] at = value.Split(':');
                    int start = int.Parse(at[0]);
                    Console.WriteLine("select {0}", value);
                    app.Selection.SetRange(start, at.Length > 1 ? int.Parse(at[1]) : start);
                    return true;
                case "--type":
                    Console.WriteLine("type \"{0}\"", value);
                    app.Selection.TypeText(value);
                    return true;
                case "--tick":
                    Tick(value);
                    return true;
                case "--choose":
                    string[] choice = value.Split(new[] { '=' }, 2);
                    Choose(choice[0], choice[1]);
                    return true;
                case "--clipboard-html":
                    Console.WriteLine("clipboard HTML from " + value);
                    // The HTML text goes on the Windows clipboard, and Word's own copied text is
                    // cleared so the add-in's paste sees only the HTML.
                    System.Windows.Forms.Clipboard.SetData("HTML Format", System.IO.File.ReadAllText(value));
                    // Another program's copy replaces what Word copied.
                    app.ClipboardText = null;
                    return true;
                case "--clipboard":
                    app.ClipboardText = value;
                    return true;
                case "--idle":
                    Console.WriteLine("idle {0} s", value);
                    // value is read as seconds, so "0.5" idles for half a second.
                    Idle(TimeSpan.FromSeconds(double.Parse(value)));
                    return true;
                case "--save":
                    Console.WriteLine("save");
                    app.ActiveDocument.Save();
                    return true;
                case "--save-as":
                    Console.WriteLine("save as " + value);
                    app.SaveAsWithDialog(System.IO.Path.GetFullPath(value));
                    return true;
                case "--open":
                    Open(value);
                    return true;
                case "--show":
                    PrintState();
                    return true;
            }
            return false;
        }

        private IEnumerable<XElement> Controls()
        {
            // Every element that carries id or idMso counts, including groups and tabs, not just
            // clickable controls.
            return ribbon.Descendants().Where(e => e.Attribute("id") != null || e.Attribute("idMso") != null);
        }

        private XElement Control(string id)
        {
            // An id matches either attribute; the first element in document order wins.
            XElement control = Controls().FirstOrDefault(e => (string)e.Attribute("id") == id || (string)e.Attribute("idMso") == id);
            if (control == null)
            {
                throw new ArgumentException("the ribbon has no control " + id);
            }
            return control;
        }

        private IRibbonControl RibbonControl(string id)
        {
            // The tag comes from the XML and the context is the active window, as Word passes them
            // to callbacks.
            return new RibbonControl(id, (string)Control(id).Attribute("tag"), app.ActiveWindow);
        }

        /// <summary>Asks a getter the XML names for the control, as Word does before showing it.</summary>
        private object Get(XElement control, string attribute, IRibbonControl ribbonControl)
        {
            string callback = (string)control.Attribute(attribute);
            // null when the XML names no such getter, so callers treat a missing getter as "no
            // answer", not false.
            return callback == null ? null : Call(callback, ribbonControl);
        }

        private void Click(string id, bool? pressed)
        {
            XElement control = Control(id);
            IRibbonControl ribbonControl = RibbonControl(id);
            object visible = Get(control, "getVisible", ribbonControl);
            object enabled = Get(control, "getEnabled", ribbonControl);
            Console.WriteLine("click {0} ({1}{2})", id, Equals(visible, false) ? "hidden, " : "", Equals(enabled, false) ? "disabled" : "enabled");
            // Only an explicit false blocks the click; a control without getVisible or getEnabled
            // counts as visible and enabled.
            if (Equals(visible, false) || Equals(enabled, false))
            {
                Console.WriteLine("  not clicked: a user can't click it");
                return;
            }
            string onAction = (string)control.Attribute("onAction");
            if (onAction == null)
            {
                throw new ArgumentException(id + " has no onAction");
            }
            if (control.Name.LocalName == "toggleButton" || control.Name.LocalName == "checkBox")
            {
                // Without an explicit state the new state is the opposite of getPressed: true
                // flips to false, and false or no getter gives true.
                Call(onAction, ribbonControl, pressed ?? !Equals(Get(control, "getPressed", ribbonControl), true));
                Console.WriteLine("  pressed: {0}", Get(control, "getPressed", ribbonControl) ?? "(no getPressed)");
            }
            else
            {
                Call(onAction, ribbonControl);
            }
        }

        private void Combo(string id, string text)
        {
            XElement control = Control(id);
            Console.WriteLine("combo {0} = \"{1}\"", id, text);
            // The typed text goes to onChange; getText is read afterwards to show what the add-in
            // kept.
            Call((string)control.Attribute("onChange"), RibbonControl(id), text);
            Console.WriteLine("  text: {0}", Get(control, "getText", RibbonControl(id)));
        }

        /// <summary>A built-in command: the add-in's repurposing callback runs first and may cancel Word's own.</summary>
        private void Mso(string idMso)
        {
            // Repurposing is declared by a command element whose idMso matches; other idMso
            // controls in the ribbon do not count here.
            XElement command = ribbon.Descendants().FirstOrDefault(e => e.Name.LocalName == "command" && (string)e.Attribute("idMso") == idMso);
            Console.WriteLine("command {0}", idMso);
            if (command != null && command.Attribute("onAction") != null)
            {
                // The second element is the ref cancel flag: reflection copies the callback's
                // written value back into this array, and the check below reads it.
                object[] arguments = { new RibbonControl(idMso, null, app.ActiveWindow), false };
                Method((string)command.Attribute("onAction")).Invoke(addin, arguments);
                if ((bool)arguments[1])
                {
                    Console.WriteLine("  Word's own {0} cancelled by the add-in", idMso);
                    return;
                }
            }
            // Runs only when no repurposing callback exists or it left cancel false.
            app.CommandBars.ExecuteMso(idMso);
            if (idMso == "ContentControlRichText")
            {
                // Developer tab: Word wraps the selection in a new rich-text content control.
                app.ActiveDocument.ContentControls.Add(Word.Enums.WdContentControlType.wdContentControlRichText);
            }
        }

        private Word.ContentControl SelectContentControl(string tag)
        {
            Word.ContentControl control = app.ActiveDocument.ContentControls.Cast<Word.ContentControl>().FirstOrDefault(c => c.Tag == tag);
            if (control == null)
            {
                throw new ArgumentException("no content control tagged " + tag);
            }
            Console.WriteLine("select {0}", tag);
            Word.Range range = control.Range;
            // Collapses the selection to the control's start, placing the cursor inside it as a
            // click would.
            app.Selection.SetRange(range.Start, range.Start);
            return control;
        }

        /// <summary>A click on a check box: the cursor enters it and Word flips its state (a mapped box writes its node).</summary>
        private void Tick(string value)
        {
            // "Opts#2" gives ["Opts", "2"]; without '#' the index is 0, the first box.
            string[] at = value.Split('#');
            Word.ContentControl tagged = app.ActiveDocument.ContentControls.Cast<Word.ContentControl>().FirstOrDefault(c => c.Tag == at[0]);
            if (tagged == null)
            {
                throw new ArgumentException("no content control tagged " + at[0]);
            }
            // The candidates are check boxes starting at or after the tagged control, in document
            // order; "Opts#2" picks the second, and a tagged check box is itself the first.
            Word.ContentControl box = app.ActiveDocument.ContentControls.Cast<Word.ContentControl>()
                .Where(c => c.Type == Word.Enums.WdContentControlType.wdContentControlCheckBox && c.Range.Start >= tagged.Range.Start)
                .OrderBy(c => c.Range.Start).ElementAtOrDefault(at.Length > 1 ? int.Parse(at[1]) - 1 : 0);
            if (box == null)
            {
                throw new ArgumentException("no check box at " + value);
            }
            Console.WriteLine("tick {0}", value);
            app.Selection.SetRange(box.Range.Start, box.Range.Start);
            // The cursor is moved into the box before the flip, so enter events come before the
            // change.
            box.Checked = !box.Checked;
            Console.WriteLine("  checked: {0}", box.Checked);
        }

        /// <summary>Picks an entry of a dropdown or combo box: the cursor enters it and the entry becomes its text.</summary>
        private void Choose(string tag, string entry)
        {
            Word.ContentControl control = SelectContentControl(tag);
            // Entries match by their exact display text.
            Word.ContentControlListEntry item = control.DropdownListEntries.Cast<Word.ContentControlListEntry>().FirstOrDefault(e => e.Text == entry);
            if (item == null)
            {
                throw new ArgumentException(tag + " has no entry " + entry);
            }
            Console.WriteLine("choose {0} = \"{1}\"", tag, entry);
            // Selecting the entry makes it the control's text; the cursor stays inside, so the
            // exit event waits for a later move.
            item.Select();
        }

        /// <summary>The user does nothing: Word's message loop runs the WPF dispatcher (its timers tick) and Windows Forms' messages.</summary>
        private void Idle(TimeSpan span)
        {
            // Word is idle: calls from other threads get in.
            System.Threading.Monitor.Exit(app.UnderlyingObject);
            // PushFrame below blocks here, still pumping dispatcher and timer messages, until the
            // end timer clears Continue.
            var frame = new System.Windows.Threading.DispatcherFrame();
            var end = new System.Windows.Threading.DispatcherTimer { Interval = span };
            end.Tick += (s, e) => { end.Stop(); frame.Continue = false; };
            // Windows Forms messages are pumped every 50 ms, since the dispatcher frame alone
            // doesn't run Application.DoEvents.
            var messages = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            messages.Tick += (s, e) => System.Windows.Forms.Application.DoEvents();
            end.Start();
            messages.Start();
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            messages.Stop();
            // Taken back before returning, so the count matches what Run's lock releases.
            System.Threading.Monitor.Enter(app.UnderlyingObject);
        }

        private MethodInfo Method(string name)
        {
            // Only public instance methods of the add-in's own type are found; an unknown name
            // throws MissingMethodException.
            MethodInfo method = addin.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
            {
                throw new MissingMethodException(addin.GetType().FullName, name);
            }
            return method;
        }

        private object Call(string name, params object[] arguments)
        {
            try
            {
                return Method(name).Invoke(addin, arguments);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the add-in's own exception, so Main reports the callback's failure, not
                // the reflection wrapper.
                throw ex.InnerException;
            }
        }

        public void PrintState()
        {
            foreach (Word.Document doc in app.Documents)
            {
                // "(changed)" marks a document whose Saved flag is false.
                Console.WriteLine("document {0}{1}", doc.FullName, doc.Saved ? "" : " (changed)");
                foreach (Word.ContentControl control in doc.ContentControls)
                {
                    // The tag, a placeholder mark, and the clipped text of each content control.
                    Console.WriteLine("  [{0}] {1}{2}", control.Tag, control.ShowingPlaceholderText ? "(placeholder) " : "", Clip(control.Range.Text));
                }
                foreach (Word.Variable variable in doc.Variables)
                {
                    Console.WriteLine("  variable {0} = {1}", variable.Name, Clip(variable.Value));
                }
                foreach (NetOffice.OfficeApi.CustomXMLPart part in doc.CustomXMLParts)
                {
                    // Built-in parts such as the document properties are left out, so only parts
                    // added by the add-in or the file are listed.
                    if (!part.BuiltIn)
                    {
                        Console.WriteLine("  custom XML part {0}", part.NamespaceURI);
                    }
                }
            }
            // Only panes currently visible are printed.
            foreach (var pane in CustomTaskPaneRegistry.All.Where(p => p.Visible))
            {
                Console.WriteLine("task pane \"{0}\" open", pane.Title);
            }
        }

        private static string Clip(string text)
        {
            // Carriage returns, line feeds and Word's \a end-of-cell mark become spaces, so each
            // entry stays on one output line.
            text = (text ?? "").Replace("\r", " ").Replace("\a", " ").Replace("\n", " ");
            // A 75-character text prints as its first 60 characters followed by "…".
            return text.Length > 60 ? text.Substring(0, 60) + "…" : text;
        }

        public void Shutdown()
        {
            // ToList takes a snapshot first, since closing a document removes it from
            // app.Documents during the loop.
            foreach (Word.Document doc in app.Documents.Cast<Word.Document>().ToList())
            {
                Console.WriteLine("close " + doc.Name);
                // Closes without saving, so the state printed before shutdown is the last output.
                doc.Close(false);
            }
            Array custom = new object[0];
            ((IDTExtensibility2)addin).OnBeginShutdown(ref custom);
            ((IDTExtensibility2)addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Console.WriteLine("disconnected");
            // Quit comes only after the add-in has been told of shutdown and disconnected.
            app.Quit();
        }
    }
}

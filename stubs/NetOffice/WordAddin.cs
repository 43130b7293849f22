// Stands in for NetOffice.WordApi.Tools.COMAddin: the base class of a Word add-in, with the host-side interfaces Word calls (connection, task pane factory, ribbon XML).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.Tools;

namespace NetOffice.Tools
{
    /// <summary>What Word calls on an add-in as it loads and unloads it.</summary>
    public interface IDTExtensibility2
    {
        void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }

    /// <summary>Word hands the add-in its task pane factory through this.</summary>
    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(ICTPFactory ctpFactoryInst);
    }

    /// <summary>Word asks the add-in for its ribbon XML through this.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string ribbonID);
    }
}

namespace NetOffice.WordApi.Tools
{
    /// <summary>
    /// Base class of a Word add-in. A host plays Word by calling, in order: IDTExtensibility2.OnConnection(app, ...),
    /// IRibbonExtensibility.GetCustomUI(id), ICustomTaskPaneConsumer.CTPFactoryAvailable(null for the built-in factory),
    /// the ribbon's onLoad callback CustomUI_OnLoad(new IRibbonUI()), IDTExtensibility2.OnStartupComplete; and at the end
    /// OnBeginShutdown and OnDisconnection. Connect(app) does the loading steps in that order.
    /// </summary>
    public abstract class COMAddin : IDTExtensibility2, ICustomTaskPaneConsumer, IRibbonExtensibility
    {
        private Application _application;

        protected COMAddin()
        {
            TaskPanes = new CustomTaskPaneCollection();
        }

        public Application Application { get { return _application; } }
        public CustomTaskPaneCollection TaskPanes { get; private set; }
        public ICTPFactory TaskPaneFactory { get; private set; }
        public IRibbonUI RibbonUI { get; private set; }
        public bool IsConnected { get; private set; }

        public event OnConnectionEventHandler OnConnection;
        public event OnDisconnectionEventHandler OnDisconnection;

        /// <summary>The ribbon's onLoad callback: keeps the ribbon so handlers can invalidate it.</summary>
        public void CustomUI_OnLoad(IRibbonUI ribbonUI) { RibbonUI = ribbonUI; }

        void IDTExtensibility2.OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            var app = application as Application;
            if (app == null) throw new ArgumentException("The host must pass a NetOffice.WordApi.Application.", "application");
            _application = app;
            app.MakeCurrent();
            var progId = GetType().GetCustomAttributes(typeof(ProgIdAttribute), false).OfType<ProgIdAttribute>().FirstOrDefault()?.Value
                ?? GetType().GetCustomAttributes(typeof(COMAddinAttribute), false).OfType<COMAddinAttribute>().FirstOrDefault()?.Name
                ?? GetType().FullName;
            var desc = GetType().GetCustomAttributes(typeof(COMAddinAttribute), false).OfType<COMAddinAttribute>().FirstOrDefault()?.Description ?? "";
            app.COMAddIns.Register(progId, desc, addInInst ?? this);
            IsConnected = true;
            OnConnection?.Invoke(application, connectMode, addInInst ?? this, ref custom);
        }

        void IDTExtensibility2.OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            OnDisconnection?.Invoke(removeMode, ref custom);
            IsConnected = false;
        }

        void IDTExtensibility2.OnAddInsUpdate(ref Array custom) { }
        void IDTExtensibility2.OnStartupComplete(ref Array custom) { }
        void IDTExtensibility2.OnBeginShutdown(ref Array custom) { }

        void ICustomTaskPaneConsumer.CTPFactoryAvailable(ICTPFactory ctpFactoryInst)
        {
            var f = ctpFactoryInst ?? new ICTPFactory();
            if (f.DefaultWindow == null)
                f.DefaultWindow = () => { try { return _application?.ActiveWindow; } catch { return null; } };
            TaskPaneFactory = f;
        }

        /// <summary>The ribbon XML: the manifest resource named by the class's CustomUI attribute.</summary>
        public virtual string GetCustomUI(string ribbonID)
        {
            var attr = GetType().GetCustomAttributes(typeof(CustomUIAttribute), true).OfType<CustomUIAttribute>().FirstOrDefault();
            if (attr == null) return null;
            var asm = GetType().Assembly;
            var names = asm.GetManifestResourceNames();
            var name = names.FirstOrDefault(n => n == attr.Value)
                ?? names.FirstOrDefault(n => n.EndsWith("." + attr.Value, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => n.EndsWith(Path.GetFileName(attr.Value.Replace('\\', '/')), StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (var s = asm.GetManifestResourceStream(name))
            using (var r = new StreamReader(s)) return r.ReadToEnd();
        }

        /// <summary>Loads the add-in into the given Word as Word does; returns the ribbon XML.</summary>
        public string Connect(Application application, ext_ConnectMode connectMode = ext_ConnectMode.ext_cm_Startup)
        {
            Array custom = new object[0];
            ((IDTExtensibility2)this).OnConnection(application, connectMode, this, ref custom);
            var xml = GetCustomUI("Microsoft.Word.Document");
            ((ICustomTaskPaneConsumer)this).CTPFactoryAvailable(null);
            CustomUI_OnLoad(new IRibbonUI());
            ((IDTExtensibility2)this).OnStartupComplete(ref custom);
            return xml;
        }

        /// <summary>Unloads the add-in as Word does at shutdown.</summary>
        public void Disconnect(ext_DisconnectMode removeMode = ext_DisconnectMode.ext_dm_HostShutdown)
        {
            Array custom = new object[0];
            ((IDTExtensibility2)this).OnBeginShutdown(ref custom);
            ((IDTExtensibility2)this).OnDisconnection(removeMode, ref custom);
        }
    }
}

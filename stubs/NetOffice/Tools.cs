// Stands in for NetOffice.Tools: the add-in attributes, IDTExtensibility2 modes and connection delegates.
using System;

namespace NetOffice.Tools
{
    public enum ext_ConnectMode
    {
        ext_cm_Startup = 1
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0
    }

    public enum RegistrySaveLocation
    {
        InstallScopeCurrentUser = 0
    }

    public delegate void OnConnectionEventHandler(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
    public delegate void OnDisconnectionEventHandler(ext_DisconnectMode removeMode, ref Array custom);

    /// <summary>Name, description and load behaviour of a COM add-in class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class COMAddinAttribute : Attribute
    {
        public COMAddinAttribute(string name, string description, int loadBehavior)
        {
            Name = name; Description = description;
        }
        public string Name { get; }
        public string Description { get; }
    }

    /// <summary>Names the manifest resource that holds the add-in's ribbon XML.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomUIAttribute : Attribute
    {
        public CustomUIAttribute(string value) { Value = value; }
        public string Value { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegistryLocationAttribute : Attribute
    {
        public RegistryLocationAttribute(RegistrySaveLocation value) { }
    }
}

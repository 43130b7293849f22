/*
 * Holds the logging settings as ConfigNode objects, each carrying string values and usually a
 * Description. The constructor creates a Document and looks for the config file in the running
 * folder. If the file exists, it loads the file and lets LoadConfigInfo fill the properties from
 * the root node. If the file is absent or any step throws, it assigns a fixed set of defaults
 * instead. Save later passes the same Document's root to UpdateNodeInfo and writes it to
 * ConfigPath, so doc is shared state and the constructor must run first.
 */
using Nordalio.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace Nordalio.Config
{
    public class NordalioConfig : ConfigNode
    {
        /// <summary>
        /// Created in the constructor and kept for Save, so Save writes into the tree that was
        /// loaded, or starts a new root when RootNode is null.
        /// </summary>
        private Document doc;

        private string _ConfigPath;

        /// <summary>
        /// ConfigPath carries NotAttribute, unlike the setting nodes. The constructor sets it and
        /// Save reads it, so assigning it before Save changes where the file is written.
        /// </summary>
        [NotAttribute]
        public string ConfigPath
        {
            // NoInlining on each accessor in this file keeps the JIT from folding the accessor
            // into its caller, so it stays a real call.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ConfigPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ConfigPath = value;
            }
        }

        private LogLevel _LogLevel;

        /// <summary>
        /// Inside this namespace, LogLevel names the node class below. Code here therefore reaches
        /// the other LogLevel type only as Nordalio.LogLevel, as the constructor does.
        /// </summary>
        public LogLevel LogLevel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LogLevel;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LogLevel = value;
            }
        }

        private LogConsole _LogConsole;

        public LogConsole LogConsole
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LogConsole;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LogConsole = value;
            }
        }

        private LogCallback _LogCallback;

        public LogCallback LogCallback
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LogCallback;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LogCallback = value;
            }
        }

        private LogPath _LogPath;

        public LogPath LogPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LogPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LogPath = value;
            }
        }

        private MaxFileSize _MaxFileSize;

        public MaxFileSize MaxFileSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _MaxFileSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _MaxFileSize = value;
            }
        }

        private LogEncoding _LogEncoding;

        public LogEncoding LogEncoding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LogEncoding;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LogEncoding = value;
            }
        }

        private FolderMode _FolderMode;

        /// <summary>
        /// The FolderMode and ConsoleColor names below hide Nordalio.FolderMode and
        /// System.ConsoleColor in the same way, so the defaults write those names out in full.
        /// </summary>
        public FolderMode FolderMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _FolderMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _FolderMode = value;
            }
        }

        private LogType _LogType;

        public LogType LogType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LogType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LogType = value;
            }
        }

        private ConsoleColor _ConsoleColor;

        public ConsoleColor ConsoleColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ConsoleColor;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ConsoleColor = value;
            }
        }

        /// <summary>
        /// Sets load to true only after Load and LoadConfigInfo both return without throwing. If a
        /// read fails partway, the defaults still run and replace whatever values were already set.
        /// </summary>
        public NordalioConfig()
        {
            bool load = false;
            try
            {
                doc = new Document();
                #region 获取配置文件

                // ConfigPath is assigned before the File.Exists check, so it is set on both
                // branches and Save writes to this same location even when nothing was loaded. The
                // file name is the ToString text of Nordalio.LogLevel.Warning.
                this.ConfigPath = Path.Combine(PathHelper.GetRunningPath(), Nordalio.LogLevel.Warning.ToString());
                if (File.Exists(ConfigPath))
                {
                    // An exception from either call lands in the catch below and is treated the
                    // same as a missing file.
                    doc.Load(ConfigPath);
                    this.LoadConfigInfo(doc.RootNode, "");
                    load = true;
                }
                #endregion
            }
            catch (Exception)
            {
                load = false;
            }
            // Reached for a missing file as well as a failed read. The notice goes only to the
            // console, and this constructor writes nothing to disk; that waits for Save.
            if (!load)
            {
                Console.WriteLine("加载配置文件\"" + ConfigPath + "\"时发生异常，已重新生成配置文件.");
                // Levels are stored as the ToString text of Nordalio.LogLevel members, and both
                // LogLevel and LogCallback start at Warning.
                this.LogLevel = new LogLevel() { Level = Nordalio.LogLevel.Warning.ToString(), Description = "" };
                this.LogCallback = new LogCallback() { Level = Nordalio.LogLevel.Warning.ToString(), Description = "" };
                // Path.Combine appends a logs folder to the running path; for a running path of
                // /app this gives /app/logs.
                this.LogPath = new LogPath() { Path = Path.Combine(PathHelper.GetRunningPath(), "logs"), Description = "" };
                // The limit is kept as text: 10 * 1024 * 1024 = 10485760, and prefixing it with ""
                // turns it into the string "10485760".
                this.MaxFileSize = new MaxFileSize() { MaxSize = "" + 10 * 1024 * 1024, Description = "" };
                // Encoding, type and folder mode are plain strings as well, and the node classes
                // store them without any checking.
                this.LogEncoding = new LogEncoding() { Encoding = "UTF-8", Description = "" };
                this.LogType = new LogType() { Type = "TXT", Description = "" };
                this.FolderMode = new FolderMode() { Mode = Nordalio.FolderMode.Weekly.ToString(), Description = "" };
                // Colors starts as null, so the list must be created before any entry is added.
                this.ConsoleColor = new ConsoleColor();
                this.ConsoleColor.Colors = new List<Color>();
                // Four entries follow, for Debug, Information, Warning and Error. Colour names
                // come from System.ConsoleColor.ToString, so Warning, for example, gets background
                // Yellow and foreground Blue.
                this.ConsoleColor.Colors.Add(new Color() { Level = Nordalio.LogLevel.Debug.ToString(), BackgroundColor = System.ConsoleColor.Black.ToString(), ForegroundColor = System.ConsoleColor.White.ToString() });
                this.ConsoleColor.Colors.Add(new Color() { Level = Nordalio.LogLevel.Information.ToString(), BackgroundColor = System.ConsoleColor.Black.ToString(), ForegroundColor = System.ConsoleColor.Green.ToString() });
                this.ConsoleColor.Colors.Add(new Color() { Level = Nordalio.LogLevel.Warning.ToString(), BackgroundColor = System.ConsoleColor.Yellow.ToString(), ForegroundColor = System.ConsoleColor.Blue.ToString() });
                this.ConsoleColor.Colors.Add(new Color() { Level = Nordalio.LogLevel.Error.ToString(), BackgroundColor = System.ConsoleColor.Yellow.ToString(), ForegroundColor = System.ConsoleColor.Red.ToString() });
            }
        }

        /// <summary>
        /// Takes no arguments because both doc and ConfigPath come from the constructor. Output
        /// goes to the path that was checked at startup unless ConfigPath was reassigned.
        /// </summary>
        public void Save()
        {
            if (doc.RootNode == null)
            {
                // Nothing was loaded: start the file from an empty root.
                doc.LoadXml("<logcb/>");
            }
            // UpdateNodeInfo receives the root before doc.Save, so any change it makes to the tree
            // is included in the written file.
            UpdateNodeInfo(doc.RootNode);
            doc.Save(this.ConfigPath);
        }

    }

    #region 配置节点对应的类定义

    /// <summary>
    /// Setting node holding a level name as text plus a Description. LogConsole and LogCallback
    /// below have the same two string properties.
    /// </summary>
    public class LogLevel : ConfigNode
    {
        private string _Level;

        public string Level
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Level;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Level = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    public class LogConsole : ConfigNode
    {
        private string _Level;

        public string Level
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Level;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Level = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    public class LogCallback : ConfigNode
    {
        private string _Level;

        public string Level
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Level;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Level = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    /// <summary>
    /// Inside this class the Path property hides System.IO.Path, so any code added here must write
    /// System.IO.Path to reach the static helper.
    /// </summary>
    public class LogPath : ConfigNode
    {
        private string _Path;

        public string Path
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Path;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Path = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    /// <summary>
    /// The size limit is a string, so a reader that needs a number has to parse MaxSize; the
    /// default is "10485760".
    /// </summary>
    public class MaxFileSize : ConfigNode
    {
        private string _MaxSize;

        public string MaxSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _MaxSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _MaxSize = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    /// <summary>
    /// Mode holds a name such as Weekly, taken from Nordalio.FolderMode.ToString in the defaults.
    /// </summary>
    public class FolderMode : ConfigNode
    {
        private string _Mode;

        public string Mode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Mode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Mode = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    /// <summary>
    /// The Encoding property hides System.Text.Encoding inside this class. Its default is the name
    /// "UTF-8", not an Encoding object.
    /// </summary>
    public class LogEncoding : ConfigNode
    {
        private string _Encoding;

        public string Encoding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Encoding;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Encoding = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    /// <summary>
    /// The Type property hides System.Type inside this class; its default is "TXT".
    /// </summary>
    public class LogType : ConfigNode
    {
        private string _Type;

        public string Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Type;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Type = value;
            }
        }

        private string _Description;

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Description = value;
            }
        }

    }
    /// <summary>
    /// Holds the list of per-level colour entries. The class name hides System.ConsoleColor in this
    /// namespace.
    /// </summary>
    public class ConsoleColor : ConfigNode
    {
        private List<Color> _Colors;

        public List<Color> Colors
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Colors;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Colors = value;
            }
        }

    }
    /// <summary>
    /// One list entry holding a level name and two colour names, all strings; for example, the
    /// defaults give Error a Yellow background and a Red foreground.
    /// </summary>
    public class Color : ConfigNode
    {
        private string _Level;

        public string Level
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Level;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Level = value;
            }
        }

        private string _BackgroundColor;

        public string BackgroundColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _BackgroundColor;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _BackgroundColor = value;
            }
        }

        private string _ForegroundColor;

        public string ForegroundColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ForegroundColor;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ForegroundColor = value;
            }
        }

    }
    #endregion
}

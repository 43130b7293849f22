/*
 * Writes text log messages for one module into size-limited files under a configured root folder,
 * placed in daily, weekday or day-of-month subfolders. The constructor reads folder mode,
 * encoding, root path and size limit from the config, and uses defaults when a value is bad. Open
 * must then be called before Write has any effect. Callers poll IsNeedSwitch (size or date change)
 * and IsNeedFlush, and respond with Switch or Flush; Switch closes and compresses the current
 * file, then reopens through Open. Open, OpenLoggerFile and Switch share CurrentLogDate,
 * LogFileName and the stream.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using Nordalio.Config;

namespace Nordalio
{
    #region NordalioFileLogger

    internal class NordalioFileLogger
    {
        private string moduleName;

        private string ProcessName;  // 工作进程名,消息中区分多进程
        private FolderMode FolderMode = FolderMode.Weekly;  // 工作模式，子目录的生成方式, 默认值weekly
        private Encoding MsgEncoding = Encoding.GetEncoding(Constants.GBK);          // 编码名 输出日志文本的编码格式设置，默认值String.gbk 
        /// <summary>
        /// Byte limit per file; the constructor may replace it from the MaxFileSize config, and
        /// both Open and IsNeedSwitch compare file length against it.
        /// </summary>
        private int MaxFileSize = 50 * 1024 * 1024;            //current file, max size 50mb
        private string logRootPath;   //日志文件的最终存储位置, 默认值String.log(当前目录下创建log目录)
        /// <summary>
        /// Current log date as year*10000 + month*100 + day; it picks the subfolder and the cutoff
        /// for deleting old files, and is set only in the constructor and in Switch.
        /// </summary>
        private int CurrentLogDate = 0;
        private FileStream fLogFileStream = null;                           // IO流对象
        /// <summary>
        /// Name of the open file without extension, set only after OpenLoggerFile succeeds; Switch
        /// uses it to name the file to compress.
        /// </summary>
        private string LogFileName = string.Empty;
        /// <summary>
        /// Writes since the last flush; IsNeedFlush compares it against its thresholds.
        /// </summary>
        private int NeedFlushCnt = 0;                                  // 满足条件是经行flush
        public DateTime LastFlushTime = DateTime.Now;                   // 获取或设置上一次flush时间

        public string ModuleName {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return moduleName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                moduleName = value;
            }
        }

        private string LogRootPath {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return logRootPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                logRootPath = value;
            }
        }

        // 服务器时间(局域网内配合时间服务器使用)
        private DateTime NOW {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Server time is the local clock plus NordalioData.AdjustedTimespan. It is used only
                // for the header line written when a file opens.
                return DateTime.Now + NordalioData.AdjustedTimespan;        //调整时差
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NordalioFileLogger(NordalioConfig config, string moduleName)
        {
            this.ProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            try
            {
                // Parse ignores case, and an unknown or missing mode falls back to Weekly rather
                // than failing construction.
                FolderMode = (FolderMode)Enum.Parse(typeof(FolderMode), config.FolderMode.Mode, true);
            }
            catch (Exception) { FolderMode = FolderMode.Weekly; }

            try
            {
                // An unknown encoding name falls back to the GBK constant.
                MsgEncoding = Encoding.GetEncoding(config.LogEncoding.Encoding);
            }
            catch (Exception) { MsgEncoding = Encoding.GetEncoding(Constants.GBK); }

            this.LogRootPath = config.LogPath.Path;
            if (string.IsNullOrWhiteSpace(this.LogRootPath))
            {   //config中路径为空时，DLL路径+"\\log"
                this.LogRootPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), Constants.LOG);
            }
            else
            {
                if (!Path.IsPathRooted(this.LogRootPath))  //相对路径 -> 绝对路径
                {
                    this.LogRootPath = Path.Combine(PathHelper.GetRunningPath(), this.LogRootPath);
                }
            }
            if (!Directory.Exists(this.LogRootPath))
            {
                Directory.CreateDirectory(this.LogRootPath);     //创建不存在的日志路径
            }

            try //Determine file size
            {
                // The size text is a number followed by a KB, MB or GB marker, e.g. 20 before MB
                // gives 20*1024*1024 = 20971520 bytes. Text with no marker keeps the 50 MB
                // default, and any exception, such as a parse error or a missing config entry, is
                // swallowed and keeps it as well.
                string size = config.MaxFileSize.MaxSize;
                if (size.IndexOf(Constants.KB) != -1)
                {
                    string nSize = size.Substring(0, size.IndexOf(Constants.KB));
                    MaxFileSize = Int32.Parse(nSize) * 1024;
                }
                else if (size.IndexOf(Constants.MB) != -1)  //MB
                {
                    string nSize = size.Substring(0, size.IndexOf(Constants.MB));
                    MaxFileSize = Int32.Parse(nSize) * 1024 * 1024;
                }
                else if (size.IndexOf(Constants.GB) != -1)  //GB
                {
                    string nSize = size.Substring(0, size.IndexOf(Constants.GB));
                    // The product is computed in long and capped at Int32.MaxValue, so 4 before GB
                    // gives 2147483647 instead of overflowing.
                    MaxFileSize = (int)Math.Min((long)Int32.Parse(nSize) * 1024 * 1024 * 1024, Int32.MaxValue);
                }
            }
            catch (Exception) { }

            ModuleName = moduleName;  // 模块名
            // The starting date comes from the local clock, without the adjustment that NOW
            // applies.
            CurrentLogDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;  //记录切换前的日志文件基数
        }

        // 按工作模式生成子目录,生成带时间格式的父级目录
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateLogFileRootPath()
        {
            string logFileRootPath = string.Empty;              //返回当前模式下，文件的绝对路径

            // Weekly names the folder by weekday (e.g. Monday) and Monthly by day of month (1 to
            // 31), so those folders are reused in later weeks or months; Daily uses the full date
            // number, one folder per date. A mode outside these three cases returns an empty
            // string.
            switch (this.FolderMode)
            {
                case FolderMode.Daily:
                    logFileRootPath = Path.Combine(this.LogRootPath, string.Format("{0:d}", this.CurrentLogDate));
                    break;
                case FolderMode.Weekly:
                    int year = this.CurrentLogDate / 10000;
                    int month = this.CurrentLogDate % 10000 / 100;
                    int day = this.CurrentLogDate % 100;
                    DateTime dt = new DateTime(year, month, day);
                    logFileRootPath = Path.Combine(LogRootPath, string.Format("{0}", dt.DayOfWeek));
                    break;
                case FolderMode.Monthly:
                    int md = this.CurrentLogDate % 100;
                    logFileRootPath = Path.Combine(LogRootPath, string.Format("{0:d}", md));
                    break;
            }

            return logFileRootPath;
        }

        // 打开一个logger
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            // 保证日志路径存在
            string logFileRootPath = this.CreateLogFileRootPath();//日志文件的最终存储位置
            if (!Directory.Exists(logFileRootPath))
            {
                Directory.CreateDirectory(logFileRootPath);
            }

            //删除当前日期之前创建的日志
            int year = this.CurrentLogDate / 10000;
            int month = this.CurrentLogDate % 10000 / 100;
            int day = this.CurrentLogDate % 100;
            DateTime dt = new DateTime(year, month, day);

            string[] fes = Directory.GetFiles(logFileRootPath, string.Format("*{0}_*{1}", this.ModuleName, Constants.LOG_EXT), SearchOption.TopDirectoryOnly);
            foreach (string fe in fes)
            {
                FileInfo fi = new FileInfo(fe);
                fi.Refresh();
                if(fi.CreationTime.Date < dt)  //存在旧日志
                {
                    try
                    {
                        File.Delete(fe);
                    }
                    catch (Exception) { }
                }
            }


            //确定最大的后缀
            int maxSuffix = 0;
            // The folder is listed again so that the files just deleted do not count toward the
            // highest suffix.
            fes = Directory.GetFiles(logFileRootPath, string.Format("*{0}_*{1}", this.ModuleName, Constants.LOG_EXT), SearchOption.TopDirectoryOnly);
            foreach (string fe in fes)
            {
                // The suffix is the text between the last occurrence of the module name and the
                // extension, e.g. app_mod_3.log yields _3, which is trimmed and parsed to 3; names
                // that do not parse are skipped.
                int s = fe.LastIndexOf(this.ModuleName) + this.ModuleName.Length;
                int e = fe.LastIndexOf(Constants.LOG_EXT);
                string suffixStr = fe.Substring(s, e - s);
                if (string.IsNullOrWhiteSpace(suffixStr)) { continue; }
                Int32 suffix = 0;
                if (Int32.TryParse(suffixStr.TrimStart('_'), out suffix))
                {
                    if (suffix > maxSuffix)
                    {
                        maxSuffix = suffix;
                    }
                }
            }

            //创建文件,如果不存在，创建一个新的文件，存在最大的日志时，确定是否要新创建一个文件
            string logFileAbsolutePath = null; //当前工作日志文件
            {
                // Each pass builds the name for the current suffix. If that file already reached
                // MaxFileSize, the suffix moves up once, and if opening fails the next suffix is
                // tried. After 1000 failed passes no new stream is assigned.
                int l = 1000;  //最多尝试1000次打开日志文件
                while (l-- > 0)
                {
                    if (string.IsNullOrWhiteSpace(this.ProcessName))
                    {
                        logFileAbsolutePath = Path.Combine(logFileRootPath, string.Format("{0}_{1}.log", this.ModuleName, maxSuffix));
                    }
                    else
                    {
                        logFileAbsolutePath = Path.Combine(logFileRootPath, string.Format("{0}_{1}_{2}.log", this.ProcessName, this.ModuleName, maxSuffix));
                    }

                    FileInfo logfi = new FileInfo(logFileAbsolutePath);
                    if (logfi.Exists && logfi.Length >= this.MaxFileSize)
                    {
                        maxSuffix++;
                        if (string.IsNullOrWhiteSpace(this.ProcessName))
                        {
                            logFileAbsolutePath = Path.Combine(logFileRootPath, string.Format("{0}_{1}.log", this.ModuleName, maxSuffix));
                        }
                        else
                        {
                            logFileAbsolutePath = Path.Combine(logFileRootPath, string.Format("{0}_{1}_{2}.log", this.ProcessName, this.ModuleName, maxSuffix));
                        }
                    }

                    if (OpenLoggerFile(logFileAbsolutePath)) break;
                    maxSuffix++;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(string strMsg, bool bFlush = false)
        {
            // Blank messages are dropped, and so is every message sent before Open has assigned a
            // stream.
            if (string.IsNullOrWhiteSpace(strMsg) || fLogFileStream == null)
            {
                return;
            }
            byte[] bs = MsgEncoding.GetBytes(strMsg);
            fLogFileStream.Write(bs, 0, bs.Length);

            // Without bFlush the bytes may stay in the FileStream buffer until Flush, Close or a
            // later forced write.
            NeedFlushCnt++;
            if (bFlush == true)
            {
                try { fLogFileStream.Flush(); }  //立即将数据刷入文件,会消耗一定的时间
                catch { }
                NeedFlushCnt = 0;              // 清空
                LastFlushTime = DateTime.Now;  //最后一次刷入文件的时间
            }
        }

        // 关闭当前日志
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Each step is guarded on its own so a failing flush still lets the stream be closed
            // and disposed.
            if (fLogFileStream != null)
            {
                try { fLogFileStream.Flush(); }
                catch { }
            }
            if (fLogFileStream != null)
            {
                try { fLogFileStream.Close(); }
                catch { }
            }
            if (fLogFileStream != null)
            {
                try { fLogFileStream.Dispose(); }
                catch { }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Switch(NordalioData data = null)
        {
            //1.关闭、停止日志
            Close();


            
            //2.日志压缩打包，删除文件
            {
                // The work folder and file names are taken before CurrentLogDate changes, so they
                // point at the file just closed and not at the new date's folder.
                string workdir = CreateLogFileRootPath();                       //获取当前工作路径
                string srcfilename = this.LogFileName + Constants.LOG_EXT;     //待压缩的文件名       
                string rarfilename = this.LogFileName + Constants.RAR_EXT;     //压缩后的文件名

                bool bRes = false;
                try {  //压缩成功,bRes值同步修改
                    // A failed compression is swallowed and leaves bRes false, and in that case
                    // the .log file is kept.
                    bRes = ICSharpCode.SharpZipLib.ZipClass.ZipFile(workdir, srcfilename, rarfilename, 9, 2048);
                }
                catch (Exception) { }

                // Without data only the size caused the switch, so the date stays and Open moves
                // to the next suffix in the same folder.
                if (null != data)
                {
                    this.CurrentLogDate = data.LogTime.Year * 10000 + data.LogTime.Month * 100 + data.LogTime.Day;//切换为新日期
                }
                Open();    //开启新日志，确定新的文件名

                try {  //压缩成功，删除未压缩前的.log文件
                    // Deleting only after Open matters: Open's suffix scan still sees the full old
                    // file and moves past its suffix instead of reusing its name.
                    if (bRes) File.Delete(Path.Combine(workdir, srcfilename));
                }
                catch (Exception) { }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNeedSwitch()
        {
            // Position counts the whole file, because the stream was opened in Append mode, so
            // content already in a reopened file counts toward the limit.
            if (fLogFileStream.Position < this.MaxFileSize)   //当前文件大小与设置的文件大小对比
            {   //(设置为50MB，当前文件大小为50MB时，切换)
                return false;
            }
            return true;
        }

        // 计算跨天
        // 这里只判断新消息所属年月日是否与当前年月日相同
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNeedSwitch(NordalioData data)
        {
            // Any difference between the message's date and CurrentLogDate, forward or backward,
            // asks for a switch.
            if (data.LogTime.Year * 10000 + data.LogTime.Month * 100 + data.LogTime.Day != this.CurrentLogDate)
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNeedFlush()
        {
            // For example, 1500 writes with 1.2 s since the last flush returns true by the second
            // rule, while 200 writes after 3 s returns false until 5 s have passed.
            if (this.NeedFlushCnt >= 10000 ||  // (需要flush的次数达到了1万次)      
                (this.NeedFlushCnt >= 1000 && (DateTime.Now - this.LastFlushTime).TotalSeconds > 1)  ||  // (需要flush的次数达到了1千次,距离上次flush时间一秒钟以上) ||      
                (this.NeedFlushCnt > 0     && (DateTime.Now - this.LastFlushTime).TotalSeconds >= 5)     // (需要flush的次数大于0次，距离上次flush时间5秒钟以上)      
                )
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            // Flush errors are ignored, but the counter and time are still reset, so IsNeedFlush
            // does not ask again right away.
            try { fLogFileStream.Flush(); } catch { }
            this.NeedFlushCnt = 0;
            this.LastFlushTime = DateTime.Now;
        }

        //打开日志文件
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool OpenLoggerFile(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    // A new file gets an explicit creation time so the cleanup in Open, which
                    // compares creation dates, treats it as current.
                    FileInfo fileInfo = new FileInfo(filename);
                    using (fileInfo.Create()) { }
                    fileInfo.CreationTime = DateTime.Now;    // 设置文件创建时间  
                }

                // Append puts the position after any existing content, and FileShare.Read lets
                // other readers view the log while it is written.
                fLogFileStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read);
                string frstLineMsg = string.Format(Constants.LINEMSG, this.NOW.ToString());

                // A position above zero means an existing file is being continued, so the header
                // starts on a new line.
                if (fLogFileStream.Position > 0)
                {
                    frstLineMsg = Constants.CHANGE_LINE + frstLineMsg;   //"\r\n" +消息
                }

                // The header is written with an immediate flush, which also resets the flush
                // counter and time.
                Write(frstLineMsg, true);
                this.LogFileName = Path.GetFileNameWithoutExtension(filename);  //日志文件名(无后缀)
                return true;
            }
            catch (Exception)
            {
                // Any failure returns false, so Open tries the next suffix.
                return false;
            }
        }
    }

    #endregion
}

using System;
using System.Runtime.CompilerServices;

namespace Nordalio
{
    /// <summary>
    /// Holds where and when a log entry was written and formats it as the log line prefix.
    /// </summary>
    class NordalioCaller
    {
        #region Param

        /// <summary>
        /// Gets or sets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the name of the caller file.
        /// </summary>
        /// <value>
        /// The name of the caller file.
        /// </value>
        public string CallerFileName { get; set; }

        /// <summary>
        /// Gets or sets the caller line number.
        /// </summary>
        /// <value>
        /// The caller line number.
        /// </value>
        public int CallerLineNumber { get; set; }

        /// <summary>
        /// Gets or sets the log time.
        /// </summary>
        /// <value>
        /// The log time.
        /// </value>
        public DateTime LogTime { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="NordalioCaller"/> class.
        /// </summary>
        public NordalioCaller()
        {
            // The parameterless form leaves module and file null and the line number zero, so only
            // the time is set.
            LogTime = DateTime.Now;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NordalioCaller"/> class.
        /// </summary>
        /// <param name="ModuleName">Name of the module.</param>
        /// <param name="CallerFileName">Name of the caller file.</param>
        /// <param name="CallerLineNumber">The caller line number.</param>
        public NordalioCaller(string ModuleName, string CallerFileName, int CallerLineNumber)
        {
            this.ModuleName = ModuleName;
            this.CallerFileName = CallerFileName;
            this.CallerLineNumber = CallerLineNumber;
            // The time is taken when the object is built, not when ToString is called.
            LogTime = DateTime.Now;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Produces, for example, "[2024-03-05 09:07:04.031] Core - Main.cs, 42"; a null module
            // or file name prints as empty text.
            return string.Format("[{0}] {1} - {2}, {3}", GetTimeStamp(), ModuleName, CallerFileName, CallerLineNumber);
        }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        string GetTimeStamp()
        {
            // Fields are zero-padded to fixed widths so prefixes line up and sort as text; local
            // time is used, not UTC.
            return string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:000}", LogTime.Year, LogTime.Month, LogTime.Day, LogTime.Hour, LogTime.Minute, LogTime.Second, LogTime.Millisecond);
        }
    }
}

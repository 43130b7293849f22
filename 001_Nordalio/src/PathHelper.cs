/*
 * Returns the directory that holds the running program's assembly.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Nordalio
{
    class PathHelper
    {
        /// <summary>
        /// Gets the running path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRunningPath()
        {
            // With shadow copying on, the assembly's Location points into the shadow-copy cache,
            // so the domain's base directory is returned instead.
            return AppDomain.CurrentDomain.ShadowCopyFiles ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(typeof(PathHelper).Assembly.Location);
        }
    }
}

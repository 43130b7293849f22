/*
 * Reports the source file name and line number of a calling method by reading the stack; without
 * debug symbols the line is 0 and the file name null. NoInlining on each method keeps its own
 * frame on the stack, so the frame offsets used here stay correct.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace Nordalio
{
    internal class NordalioUtil
    {
        // 当前所在的文件行号 框架调用
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLineNum()
        {            
            // Skipping one frame drops this method itself, so frame 0 is its caller.
            StackTrace st = new StackTrace(1, true);
            StackFrame sf = st.GetFrame(0);

            return sf.GetFileLineNumber();                                        
        }

        // 当前所在的文件行号 上层文件调用
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLineNum(bool bIncludeCurrentFile)
        {
            StackTrace st = new StackTrace(1, true);
            // True returns the caller's position, false the caller's caller.
            int iSkipFrames = bIncludeCurrentFile ? 0 : 1;
            StackFrame sf = st.GetFrame(iSkipFrames);
            return sf.GetFileLineNumber();
        }

        // 当前所的文件名 框架调用
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileName()
        {
            StackTrace st = new StackTrace(1, true);
            StackFrame sf = st.GetFrame(0);
            return sf.GetFileName();
        }

        // 当前所的文件名 上层文件调用，如果此函数内部的调用框架有变化，需要修改参数iSkipFrames的值
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileName(bool bIncludeCurrentFile)
        {
            StackTrace st = new StackTrace(1, true);
            int iSkipFrames = bIncludeCurrentFile ? 0 : 1;
            StackFrame sf = st.GetFrame(iSkipFrames);
            return sf.GetFileName();
        }
    }
}

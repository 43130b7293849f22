/*
 * Compresses and extracts archives by running an external archiver whose path is read from the
 * machine's App Paths registry entry. Exists only checks that entry. CompressRAR and unCompressRAR
 * each read the entry again, start the archiver hidden in the work folder, block until it exits,
 * and report success only for exit code zero. Any exception, including a failed process start,
 * turns into false.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.IO;

namespace Nordalio
{
    //外部依赖rar应用工具
    public class RARHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Exists()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winrar.exe");//WINRAR路径
            if (key == null)
            {
                return false;
            }
            // A key whose default value is blank counts as no archiver.
            return !string.IsNullOrWhiteSpace(key.GetValue("").ToString());
        }

        //压缩文件
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CompressRAR(string workdir, string srcfilename, string rarfilename)
        {
            try
            {
                //1.获取rar应用程序
                string winrarPath;  //应用程序路径
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winrar.exe");//WINRAR路径
                    if (key == null)
                    {
                        return false;
                    }
                    // The key's default value holds the full path of the executable.
                    winrarPath = key.GetValue("").ToString();
                    key.Close();
                }


                
                //2.执行压缩命令
                {
                    // The work folder is created first because it is also the process working
                    // directory, and relative file names in the arguments resolve against it.
                    Directory.CreateDirectory(workdir);
                    // Both names go through QuoteArgument so paths with spaces stay one argument
                    // each; the switches after them are passed unchanged.
                    string arguments = @"a " + QuoteArgument(rarfilename) + @" " + QuoteArgument(srcfilename) + @" -dr -ep -r -ag-YYYY-MM-DD-HH-MM-SS";

                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = winrarPath;
                    processStartInfo.Arguments = arguments;
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.WorkingDirectory = workdir;
                    Process proc = new Process();
                    proc.StartInfo = processStartInfo;
                    proc.Start();
                    // The call blocks until the archiver exits. A non-zero exit code is reported
                    // as failure.
                    proc.WaitForExit();  //等待进程执行完
                    int exitCode = proc.ExitCode;
                    proc.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //解压文件
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool unCompressRAR(string workdir, string rarfilename)
        {
            try
            {
                //1.获取rar应用程序
                string winrarPath;  //应用程序路径
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winrar.exe");//WINRAR路径
                    if (key == null)
                    {
                        return false;
                    }
                    winrarPath = key.GetValue("").ToString();
                    key.Close();
                }



                //2.执行解压命令
                {
                    Directory.CreateDirectory(workdir);

                    // The work folder serves both as the working directory and as the extraction
                    // destination.
                    string arguments = @" x " + QuoteArgument(rarfilename) + @" " + QuoteArgument(workdir) + @" -y  ";

                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = winrarPath;
                    processStartInfo.Arguments = arguments;
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.WorkingDirectory = workdir;
                    Process proc = new Process();
                    proc.StartInfo = processStartInfo;
                    proc.Start();
                    proc.WaitForExit();  //等待进程执行完
                    int exitCode = proc.ExitCode;
                    proc.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //命令行参数加引号，去掉其中的引号
        private static string QuoteArgument(string value)
        {
            // Null yields an empty quoted argument. Embedded quotes are removed, and a trailing
            // backslash is doubled so it does not escape the closing quote under Windows argument
            // parsing, e.g. C:\logs\ becomes "C:\logs\\".
            if (value == null) return "\"\"";
            string s = value.Replace("\"", string.Empty);
            if (s.EndsWith("\\")) s += "\\";
            return "\"" + s + "\"";
        }
    }
}

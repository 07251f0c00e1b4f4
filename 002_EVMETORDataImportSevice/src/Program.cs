/*
 * Runs one table import from the command line. The arguments are rebuilt into a single string and
 * split into segments, and the first five go to DataImportTooler: the first two to its constructor
 * and the next three to ImportTableExecute. Exit code 1 marks too few segments or a failed import,
 * while an empty argument list exits with code 0.
 */
using System;
using EVMETOR.Core.Data;
using System.Linq;
using System.Runtime.InteropServices;

namespace EVMETOR.DataImportSevice
{
    class Program
    {

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        static void Main(string[] args)
        {
            Console.Title = "导入工具服务器执行程序";
            string Symbol = "dmcdmcdmc";
            // Arguments are joined with no separator, so the spaces the shell split on are lost,
            // and a real space must be sent as the token spaceflag. For example, args
            // {"xdmcdmcdmcaspaceflagb"} becomes "xdmcdmcdmca b", which splits into "x" and "a b".
            string line = string.Join("", args);
            line = line.Replace("spaceflag", " ");
            string[] arr;
            if (args != null && args.Length > 0)
            {
                Logger.Info(string.Format("传入参数：{0}", line));
                arr = line.Split(new string[] { Symbol }, StringSplitOptions.None);
                // Any segments after the fifth are ignored.
                if (arr.Length < 5)
                {
                    Logger.Error("传入参数不全，需要5段");
                    Environment.ExitCode = 1;
                    return;
                }
                Logger.Info(string.Format("传入参数：{0}|{1}|{2}|{3}|{4}", arr[0], arr[1], arr[2], arr[3], arr[4]));
            }
            else
            {
                Logger.Info("无输入参");
                return;
            }
            try
            {
                DataImportTooler tooler = new DataImportTooler(arr[0], arr[1]);
                tooler.ImportTableExecute(arr[2], arr[3], arr[4]);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "导入失败");
                Environment.ExitCode = 1;
            }
        }
    }
}

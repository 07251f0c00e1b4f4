// Replaces the cloud member client: its merchant setting and its log, which is written into the
// LocalStore folder.
using System;
using System.IO;

namespace JalviNo.eShop.CloudVIpService
{
    public static class Global
    {
        /// <summary>
        /// 商户ID，由Main.InitApi设置
        /// </summary>
        public static string MerchantId;
    }

    public static class LogDal
    {
        public static void WriteLine(string message)
        {
            lock (LocalStore.Locker)
            {
                Directory.CreateDirectory(LocalStore.Folder);
                File.AppendAllText(Path.Combine(LocalStore.Folder, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }
    }
}

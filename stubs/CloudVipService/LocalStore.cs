// Replaces the cloud member client: this local store stands in for the cloud. Each kind (members,
// branches, member levels, uploaded members waiting for confirmation) is one XML file in the folder named by the appSettings key
// "CloudVipStoreFolder" (default: the folder CloudVipStore beside this assembly).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace JalviNo.eShop.CloudVIpService
{
    public static class LocalStore
    {
        internal const string Members = "members";
        internal const string Branches = "branches";
        internal const string Levels = "levels";
        internal const string Uploads = "uploads";
        internal static readonly object Locker = new object();
        private static string _folder;

        /// <summary>
        /// 本地存储目录
        /// </summary>
        public static string Folder
        {
            get
            {
                if (string.IsNullOrEmpty(_folder))
                {
                    _folder = ConfigurationManager.AppSettings["CloudVipStoreFolder"];
                    if (string.IsNullOrEmpty(_folder))
                    {
                        _folder = Path.Combine(Path.GetDirectoryName(typeof(LocalStore).Assembly.Location), "CloudVipStore");
                    }
                }
                return _folder;
            }
            set { _folder = value; }
        }

        internal static List<T> Load<T>(string kind)
        {
            string file = Path.Combine(Folder, kind + ".xml");
            if (!File.Exists(file))
            {
                return new List<T>();
            }
            using (FileStream fs = File.OpenRead(file))
            {
                return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(fs);
            }
        }

        internal static void Save<T>(string kind, List<T> items)
        {
            Directory.CreateDirectory(Folder);
            using (FileStream fs = File.Create(Path.Combine(Folder, kind + ".xml")))
            {
                new XmlSerializer(typeof(List<T>)).Serialize(fs, items);
            }
        }

        /// <summary>
        /// 按编码覆盖保存：已有相同编码的项被替换
        /// </summary>
        internal static void Replace<T>(string kind, List<T> items, Func<T, string> key)
        {
            lock (Locker)
            {
                List<T> stored = Load<T>(kind);
                foreach (T item in items)
                {
                    stored.RemoveAll(s => key(s) == key(item));
                    stored.Add(item);
                }
                Save(kind, stored);
            }
        }

        internal static void Clear()
        {
            if (!Directory.Exists(Folder))
            {
                return;
            }
            foreach (string kind in new[] { Members, Branches, Levels, Uploads })
            {
                File.Delete(Path.Combine(Folder, kind + ".xml"));
            }
        }
    }
}

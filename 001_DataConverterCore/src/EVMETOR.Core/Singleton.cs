/*
 * Keeps one instance per type argument. It is created on first read through Activator, with
 * non-public constructors allowed, or supplied by assigning Instance.
 */
using System;

namespace EVMETOR.Core
{
    /// <summary>
    /// 单例容器：首次读取时通过(非公开)构造函数创建实例，也可直接赋值
    /// </summary>
    public static class Singleton<T> where T : class
    {
        private static T instance;

        public static T Instance
        {
            // If Instance has been set to null, the next read creates a new instance.
            get { return instance ?? (instance = (T)Activator.CreateInstance(typeof(T), true)); }
            set { instance = value; }
        }
    }

    /// <summary>
    /// 系统菜单项(Config.SystemMenus)
    /// </summary>
    public class MenuItem
    {
    }
}

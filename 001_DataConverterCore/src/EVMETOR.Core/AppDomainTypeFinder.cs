/*
 * Scans every assembly already loaded into the current application domain and collects the types
 * that can be assigned to T. T itself is left out, and by default so are interfaces and abstract
 * classes. Assemblies that have not been loaded yet are not searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EVMETOR.Core
{
    /// <summary>
    /// 在当前应用程序域已加载的程序集中查找类型
    /// </summary>
    public class AppDomainTypeFinder
    {
        /// <summary>
        /// 查找实现(或继承)T的类型
        /// </summary>
        /// <param name="onlyConcreteClasses">只返回可实例化的类</param>
        public IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true)
        {
            var result = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When some types in an assembly fail to load, the ones that did load are
                    // still used. The failed ones appear as null and are dropped.
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                // Example: with interface IFoo, abstract class Base : IFoo and class Impl : Base,
                // the default call returns only Impl. Passing false also returns Base.
                result.AddRange(types.Where(t => typeof(T).IsAssignableFrom(t) && t != typeof(T)
                    && (!onlyConcreteClasses || (t.IsClass && !t.IsAbstract))));
            }
            return result;
        }
    }
}

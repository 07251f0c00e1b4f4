/*
 * Builds a lookup from lower-cased method name to a compiled delegate for each non-public instance
 * method of the runtime type that takes a single StringBuilder. A derived filter can then run a
 * method chosen by a table-name string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace DataConverter.Core.Common.CustomFilter
{
    public abstract class CustomSqlFilter
    {
        protected IDictionary<string, System.Action<StringBuilder>> _customFilters = null;
        
        public CustomSqlFilter()
        {
            _customFilters = new Dictionary<string, System.Action<StringBuilder>>();

            var methods = GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(m =>
                {
                    var ps = m.GetParameters();
                    return ps.Length == 1 && ps.First().ParameterType == typeof(StringBuilder);
                });

            foreach (var method in methods)
            {
                var parameter = Expression.Parameter(typeof(StringBuilder));
                var call = Expression.Call(Expression.Constant(this), method, parameter);
                var lambda = Expression.Lambda<System.Action<StringBuilder>>(call, parameter);
                var func = lambda.Compile();

                // A second method whose name differs only in case would make Add throw, so
                // construction would fail.
                _customFilters.Add(method.Name.ToLowerInvariant(), func);
            }


        }
    }
}

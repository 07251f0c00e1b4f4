/*
 * Runs at most one custom conversion step for the current source and target database version pair.
 * Transmission searches the types returned by the type finder for ICustomDataConversion
 * implementations, creates the first one whose version pair matches and runs it. Any exception
 * from that step goes to transHelper.ReportErr instead of reaching the caller.
 */
using EVMETOR.Core;
using DataConverter.Core.Common.CustomConversion;
using DataConverter.Core.Model;
using System;
using System.Linq;

namespace DataConverter.Core.Common
{
    public class CustomDataConversion
    {
        public static void Transmission(ITransHelper transHelper)
        {
            var typeFinder = new AppDomainTypeFinder();
            var conversion = typeFinder.FindClassesOfType<ICustomDataConversion>(true)
                .Where(t =>
                {
                    var attribute = t.GetCustomAttribute<CustomFunctionAttribute>(false, false);
                    // Both names must match exactly and case-sensitively, and a type without the
                    // attribute is never chosen.
                    return attribute != null && string.Equals(attribute.TargetVersion, transHelper.UserSettingInfo.TargetDB.VersionName) &&
                           string.Equals(attribute.SourceVersion, transHelper.UserSettingInfo.SourceDB.VersionName);
                })
                .Select(type => Activator.CreateInstance(type) as ICustomDataConversion)
                .FirstOrDefault();
            if (conversion != null)
            {
                try
                {
                    conversion.Transmission(transHelper);
                }
                catch (Exception err)
                {
                    transHelper.ReportErr(err);
                }
            }
        }
    }
}

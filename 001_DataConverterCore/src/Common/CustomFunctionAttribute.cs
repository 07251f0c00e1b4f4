/*
 * Tags a custom conversion or filter type with the source and target version names it serves; the
 * constructor sets both once.
 */
using System;

namespace DataConverter.Core.Common
{
    public class CustomFunctionAttribute : Attribute
    {
        public string SourceVersion { get; private set; }

        public string TargetVersion { get; private set; }
        

        public CustomFunctionAttribute(string sourceVersion, string targetVersion)
        {
            this.SourceVersion = sourceVersion;
            this.TargetVersion = targetVersion;
        }
    }
}

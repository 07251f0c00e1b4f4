/*
 * Holds one process-wide API URL, null until something assigns it.
 */
using System.Dynamic;

namespace DataConverter.Core.Utils
{
    public static class App
    {
        public static string ApiUrl { get; set; }
    }
}

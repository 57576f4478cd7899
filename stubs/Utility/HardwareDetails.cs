// Stand-in for the vendor's unpublished Utility library: HardwareDetails, which describes the
// .NET runtimes for the About box and the issue report.
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Utility
{
    /// <summary>
    /// Details of the machine the program runs on.
    /// </summary>
    public static class HardwareDetails
    {
        /// <summary>
        /// Returns the running .NET runtime, then one line per installed shared runtime
        /// ("name version"), without a final line break.
        /// </summary>
        public static string GetNetCoreVersions()
        {
            var text = new StringBuilder();
            text.AppendLine($"Running: {RuntimeInformation.FrameworkDescription}");

            // The running runtime lives in <dotnet>/shared/<name>/<version>; its neighbours there
            // are the other installed runtimes.
            DirectoryInfo shared = new DirectoryInfo(RuntimeEnvironment.GetRuntimeDirectory()).Parent?.Parent;
            if (shared is not null && shared.Name == "shared")
            {
                foreach (DirectoryInfo framework in shared.GetDirectories())
                {
                    foreach (DirectoryInfo version in framework.GetDirectories())
                    {
                        text.AppendLine($"{framework.Name} {version.Name}");
                    }
                }
            }
            return text.ToString().TrimEnd();
        }
    }
}

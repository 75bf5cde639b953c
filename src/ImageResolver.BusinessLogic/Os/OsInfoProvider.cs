/*
 * Reports the current operating system by checking macOS first, then Linux; any other platform is
 * reported as Windows.
 */
using System.Runtime.InteropServices;

namespace ImageResolver.BusinessLogic.Os;

public class OsInfoProvider : IOsInfoProvider
{
    public OSPlatform GetOsName()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return OSPlatform.OSX;
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return OSPlatform.Linux;
        }

        return OSPlatform.Windows;
    }
}

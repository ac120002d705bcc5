/*
 * Resolves the configuration directory: under the ProgramData folder on Windows, a fixed path
 * under /etc elsewhere, with an optional subfolder per service or application.
 */
using System;
using System.IO;

namespace Belveza.Azure.Graph;

public static class GraphDefaults
{
    public const String MAILPROCESSOR_APPLICATION = "MailProcessor";

    public static String GetConfigDir(String serviceOrAppName = null, bool create = true)
    {
        String result = null;

        Boolean isOnWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);

        if (isOnWindows)
        {
            // If ProgramData is unset, Path.Combine receives null and throws
            // ArgumentNullException.
            result = Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "CYMEVEL", "Azure");
        }
        else
        {
            result = "/etc/cymevel/azure";
        }

        if (!String.IsNullOrEmpty(serviceOrAppName))
        {
            result = Path.Combine(result, serviceOrAppName);
        }

        if (create)
        {
            // CreateDirectory also creates any missing parent folders, and the directory is only
            // created when create is true.
            if (!Directory.Exists(result))
            {
                Directory.CreateDirectory(result);
            }
        }

        return result;
    }
}

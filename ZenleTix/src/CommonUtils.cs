using System;
using System.Threading;
using seltevo;

namespace ZenleTix
{
    public class CommonUtils
    {
        /// <summary>
        /// WPF units per screen pixel: 1.0 at 96 DPI, 0.8 at 120 DPI.
        /// </summary>
        public static double GetResolutionScalingFactor()
        {
            return 96.0 / NativeMethods.GetDpiForSystem();
        }

        /// <summary>
        /// An Action that runs the given one on its first call only.
        /// </summary>
        public static Action CallOnlyOnce(Action action)
        {
            int called = 0;
            return () =>
            {
                if (Interlocked.Exchange(ref called, 1) == 0)
                    action();
            };
        }

        /// <summary>
        /// Logs the .NET Framework versions installed: each version key's Version and SP, and the
        /// Release of v4\Full. A failure is logged and ends the listing.
        /// </summary>
        public static void GetVersionFromRegistry(Logger log)
        {
            try
            {
                using (ToolsRegistryKey ndpKey = ToolsRegistry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP")) //No I18N
                {
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                    {
                        if (!versionKeyName.StartsWith("v")) //No I18N
                            continue;
                        using (ToolsRegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                        {
                            object version = versionKey.GetValue("Version"); //No I18N
                            object servicePack = versionKey.GetValue("SP"); //No I18N
                            log.Info(versionKeyName + " " + version + (servicePack != null ? " SP" + servicePack : ""));
                        }
                    }
                    using (ToolsRegistryKey fullKey = ndpKey.OpenSubKey(@"v4\Full")) //No I18N
                    {
                        log.Info(@"v4\Full Release " + fullKey.GetValue("Release")); //No I18N
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in GetVersionFromRegistry: ", ex); //No I18N
            }
        }
    }
}

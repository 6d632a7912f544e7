using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace seltevo.Tests
{
    /// <summary>
    /// Makes a registry tree under a fresh folder and points the Advapi32 stand-in at it before
    /// ToolsRegistry first loads.
    /// </summary>
    public class RegistryTree : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "seltevo-tests-" + Guid.NewGuid());

        [DllImport("libc.so.6")]
        private static extern int setenv(string name, string value, int overwrite);

        public RegistryTree()
        {
            Directory.CreateDirectory(Root);
            setenv("REGISTRY_ROOT", Root, 1);
        }

        public void WriteValue(string keyPath, string name, int type, byte[] data)
        {
            string dir = Path.Combine(Root, "HKEY_LOCAL_MACHINE", keyPath.Replace('\\', '/'));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), BitConverter.GetBytes(type).Concat(data).ToArray());
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}

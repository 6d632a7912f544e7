/*
 * Reads the Windows registry by calling advapi32 through P/Invoke. The key wrapper opens a handle
 * in its constructor and holds it until CloseKey or Dispose, and that handle is the base for every
 * later call: OpenSubKey, GetSubKeyNames and GetValue. GetValue turns the raw bytes of a value
 * into a typed .NET object according to the registry type it reports. Any native call that fails
 * raises Win32Exception, except that a missing value in GetValue yields null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace seltevo
{

    public class RegistrySAM
    {
        public const int KEY_QUERY_VALUE = 0x0001;
        public const int KEY_SET_VALUE = 0x0002;
        public const int KEY_CREATE_SUB_KEY = 0x0004;
        public const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
        public const int KEY_NOTIFY = 0x0010;
        public const int KEY_CREATE_LINK = 0x0020;

        public const int KEY_WOW64_32KEY = 0x200;
        public const int KEY_WOW64_64KEY = 0x100;
        /// <summary>
        /// Both WOW64 view flags together, giving 0x300.
        /// </summary>
        public const int WOW64_Res = KEY_WOW64_32KEY | KEY_WOW64_64KEY;

        public const int KEY_READ = 0x20019;

        public const int KEY_WRITE = 0x20006;

        /// <summary>
        /// In this code the execute right has the same value as KEY_READ.
        /// </summary>
        public const int KEY_EXECUTE = KEY_READ;

        public const int KEY_ALL_ACCESS = 0xF003F;
    };

    public class RegistryValue
    {
        public const int REG_NONE = 0;
        public const int REG_SZ = 1;
        public const int REG_EXPAND_SZ = 2;
        public const int REG_BINARY = 3;
        public const int REG_DWORD = 4;
        public const int REG_DWORD_BIG_ENDIAN = 5;
        public const int REG_LINK = 6;
        public const int REG_MULTI_SZ = 7;
        public const int REG_RESOURCE_LIST = 8;
        public const int REG_FULL_RESOURCE_DESCRIPTOR = 9;
        public const int REG_RESOURCE_REQUIREMENTS_LIST = 10;
        public const int REG_QWORD = 11;
    }

    /// <summary>
    /// Predefined root handles. Opening one with an empty subkey path gives a usable handle to that
    /// root.
    /// </summary>
    public class RegistryHive
    {
        public static readonly UIntPtr HKEY_CLASSES_ROOT =
            new UIntPtr(0x80000000u);

        public static readonly UIntPtr HKEY_CURRENT_USER =
            new UIntPtr(0x80000001u);

        public static readonly UIntPtr HKEY_LOCAL_MACHINE =
            new UIntPtr(0x80000002u);

        public static readonly UIntPtr HKEY_USERS =
            new UIntPtr(0x80000003u);

        public static readonly UIntPtr HKEY_PERFORMANCE_DATA =
            new UIntPtr(0x80000004u);

        // Windows 95/98/Me
        public static readonly UIntPtr HKEY_DYN_DATA =
            new UIntPtr(0x80000006u);
    }

    public class WindowsError
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_MORE_DATA = 234;
    }

    /// <summary>
    /// These two roots are opened with KEY_READ when the type is first used, so an open failure
    /// surfaces during type initialization.
    /// </summary>
    public class ToolsRegistry
    {
        public static ToolsRegistryKey LocalMachine =
            new ToolsRegistryKey(RegistryHive.HKEY_LOCAL_MACHINE);
        public static ToolsRegistryKey Users =
            new ToolsRegistryKey(RegistryHive.HKEY_USERS);
    }

    /// <summary>
    /// Each instance owns one handle opened by its constructor, and Dispose releases it through
    /// CloseKey.
    /// </summary>
    public class ToolsRegistryKey : IDisposable
    {
        private nuint keyHandle;
        /// <summary>
        /// Stored when the key is opened, but OpenSubKey does not pass it on to child keys.
        /// </summary>
        private int regSAM;

        /// <summary>
        /// Capacity of the class-name buffer. GetSubKeyNames reports one more than this as the
        /// buffer length.
        /// </summary>
        private static int MAX_CLASS_LENGTH = 255;
        /// <summary>
        /// Passed for optional native out-parameters whose results are not wanted.
        /// </summary>
        private static nint NULL_PTR = IntPtr.Zero;

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(
            /* HKEY */ UIntPtr hKey,
            /* LPCTSTR */[In()] string lpSubKey,
            /* DWORD */ int ulOptions,
            /* REGSAM */ int samDesired,
            /* OUT PHKEY */ out nuint phkResult);

        /// <summary>
        /// lpcbData carries the buffer size in bytes on input and the number of bytes written, or
        /// the size needed, on output.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(
        /* HKEY */ UIntPtr hKey,
            /* LPCTSTR */[In()] string lpValueName,
            /* LPDWORD */ nint lpReserved,
            /* OUT LPDWORD */ out int lpType,
            /* OUT LPBYTE */[Out()] byte[] lpData,
            /* IN OUT LPDWORD */ ref int lpcbData);

        /// <summary>
        /// The optional outputs are declared as nint so that a caller can pass NULL_PTR to skip
        /// one, or a 4-byte unmanaged cell whose content is read back afterwards.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryInfoKey(
            /* HKEY */ UIntPtr hkey,
            /* LPCTSTR */ StringBuilder lpClass,
            /* LPDWORD */ ref int lpcbClass,
            /* LPDWORD */ nint lpReserved,
            /* LPDWORD */ nint lpcSubKeys,
            /* LPDWORD */ nint lpcbMaxSubKeyLen,
            /* LPDWORD */ nint lpcbMaxClassLen,
            /* LPDWORD */ nint lpcValues,
            /* LPDWORD */ nint lpcbMaxValueNameLen,
            /* LPDWORD */ nint lpcbMaxValueLen,
            /* LPDWORD */ nint lpcbSecurityDescriptor,
            /* out PFILETIME? */ nint lpftLastWriteTime
            );

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegEnumKeyEx(
            /* HKEY */ UIntPtr hkey,
            /* DWORD */ int index,
            /* LPCTSTR */ StringBuilder lpName,
            /* LPDWORD */ ref int lpcbName,
            /* LPDWORD */ nint reserved,
            /* LPDWORD */ nint lpClass,
            /* LPDWORD */ nint lpcbClass,
            /* PFILETIME? */ nint lpftLastWriteTime
            );

        [DllImport("Advapi32.dll")]
        private static extern int RegCloseKey(
            /* HKEY */ UIntPtr hKey);

        /// <summary>
        /// An empty subkey path reopens baseKey itself with read access.
        /// </summary>
        public ToolsRegistryKey(UIntPtr baseKey)
        {
            this.regSAM = RegistrySAM.KEY_READ;
            this.keyHandle = openKey(baseKey, "", this.regSAM);
        }

        public ToolsRegistryKey(UIntPtr baseKey, int SAM)
        {
            this.regSAM = SAM;
            this.keyHandle = openKey(baseKey, "", SAM);
        }

        public ToolsRegistryKey(UIntPtr baseKey, string subKey, int SAM)
        {
            this.regSAM = SAM;
            this.keyHandle = openKey(baseKey, subKey, SAM);
        }

        public ToolsRegistryKey(UIntPtr baseKey, string subKey)
        {
            this.regSAM = RegistrySAM.KEY_READ;
            this.keyHandle = openKey(baseKey, subKey, this.regSAM);
        }

        /// <summary>
        /// Turns any status other than success into a Win32Exception that carries the native error
        /// code.
        /// </summary>
        private void checkAndThrowErrorOnFailure(int result)
        {
            if (result != WindowsError.ERROR_SUCCESS)
            {
                throw new System.ComponentModel.Win32Exception(result);
            }
        }

        private nuint openKey(UIntPtr baseKey, string keyPath, int SAM)
        {
            nuint key;
            int result = RegOpenKeyEx(
                baseKey, keyPath, 0, SAM, out key);
            this.checkAndThrowErrorOnFailure(result);

            return key;
        }

        /// <summary>
        /// Each nint argument must be either NULL_PTR or a pointer to at least 4 writable bytes,
        /// because the native call writes a DWORD through it.
        /// </summary>
        private void getKeyInfo
            (nuint keyHandle, ref StringBuilder className,
            ref int classNameLength, nint numSubKeys,
            nint maxSubKeyLength, nint numValues,
            nint maxValueNameLength, nint largestValueSize)
        {
            int result = RegQueryInfoKey(
                keyHandle, className, ref classNameLength,
                NULL_PTR, numSubKeys, maxSubKeyLength,
                NULL_PTR, numValues, maxValueNameLength,
                largestValueSize, NULL_PTR, NULL_PTR);

            this.checkAndThrowErrorOnFailure(result);
        }

        /// <summary>
        /// keyNameLength holds the buffer size in characters on input. A failure, including an
        /// index past the last subkey, throws.
        /// </summary>
        private void enumSubKeys
            (nuint keyHandle, int index, ref StringBuilder keyName,
            ref int keyNameLength)
        {
            int result = RegEnumKeyEx(
                keyHandle, index, keyName, ref keyNameLength,
                NULL_PTR, NULL_PTR, NULL_PTR, NULL_PTR);

            this.checkAndThrowErrorOnFailure(result);
        }

        /// <summary>
        /// dataLength is the byte count reported by the query. Any bytes past it in dataBuffer are
        /// leftover space and are ignored.
        /// </summary>
        private object? getValueFromByte
            (int valueType, ref byte[] dataBuffer, in int dataLength)
        {
            switch(valueType)
            {
                case RegistryValue.REG_NONE:
                case RegistryValue.REG_BINARY:
                    // The range creates a new array holding exactly dataLength bytes.
                    return dataBuffer[..dataLength];

                case RegistryValue.REG_DWORD:
                    // The bytes are assembled in little-endian order into an int, so 0xFFFFFFFF
                    // comes back as -1.
                    return dataBuffer[0] | dataBuffer[1] << 8 |
                        dataBuffer[2] << 16 | dataBuffer[3] << 24;

                case RegistryValue.REG_DWORD_BIG_ENDIAN:
                    return dataBuffer[3] | dataBuffer[2] << 8 |
                        dataBuffer[1] << 16 | dataBuffer[0] << 24;

                case RegistryValue.REG_QWORD:
                    // Each half is cast to uint so that lo is not sign-extended when combined. For
                    // example, the bytes 01 00 00 00 02 00 00 00 give lo=1 and hi=2, which combine
                    // to 0x200000001.
                    uint lo =
                        (uint)(dataBuffer[0] |
                        dataBuffer[1] << 8 |
                        dataBuffer[2] << 16 |
                        dataBuffer[3] << 24);

                    uint hi =
                        (uint)(dataBuffer[4] |
                        dataBuffer[5] << 8 |
                        dataBuffer[6] << 16 |
                        dataBuffer[7] << 24);

                    return ((long)hi << 32) | lo;

                case RegistryValue.REG_SZ:
                    // Every NUL is removed, embedded ones included, and not just the terminator.
                    return Encoding.Unicode
                        .GetString(dataBuffer, 0, dataLength)
                        .Replace("\0", string.Empty);

                // The terminating NUL is dropped before the string is handed to
                // ExpandEnvironmentVariables.
                case RegistryValue.REG_EXPAND_SZ:
                    return Environment.ExpandEnvironmentVariables(
                        Encoding.Unicode
                        .GetString(dataBuffer, 0, dataLength)
                        .TrimEnd('\0'));

                // Splits the value on NUL. For "a\0bc\0\0", the loop adds "a", then "bc", then
                // stops when index equals pos at the double NUL. An empty entry in the middle also
                // ends the list, and data with no NUL yields an empty array.
                case RegistryValue.REG_MULTI_SZ:
                    List<string> list = new List<string>();
                    string values = Encoding.Unicode
                        .GetString(dataBuffer, 0, dataLength);
                    int pos = 0;
                    int index = values.IndexOf('\0', pos);
                    while (index > pos)
                    {
                        list.Add(values.Substring(pos, index - pos));
                        pos = index + 1;
                        index = values.IndexOf('\0', pos);
                    }
                    return list.ToArray();

                default:
                    // Types such as REG_LINK and the resource lists have no conversion here.
                    throw new NotSupportedException();
            }
        }

        public void Dispose()
        {
            this.CloseKey();
        }

        /// <summary>
        /// Exposes the raw handle. The wrapper keeps ownership of it, so it stays valid only until
        /// CloseKey.
        /// </summary>
        public static implicit operator nuint(ToolsRegistryKey reg)
        {
            return reg.keyHandle;
        }

        /// <summary>
        /// Opens keyPath relative to this open key with KEY_READ. The caller owns the returned key
        /// and must dispose of it.
        /// </summary>
        public ToolsRegistryKey OpenSubKey(string keyPath)
        {
            ToolsRegistryKey reg =
                new(this.keyHandle, keyPath);

            return reg;
        }

        public ToolsRegistryKey OpenSubKey(string keyPath, int SAM)
        {
            ToolsRegistryKey reg =
                new(this.keyHandle, keyPath, SAM);

            return reg;
        }

        /// <summary>
        /// Dispose calls this method too. A failing close throws.
        /// </summary>
        public void CloseKey()
        {
            int result = RegCloseKey(keyHandle);
            this.checkAndThrowErrorOnFailure(result);
        }

        /// <summary>
        /// This is an iterator, so the key-info query runs on the first MoveNext and not when the
        /// method is called. The subkey count is read once, so if a subkey is removed during
        /// enumeration, the enumeration call for a stale index throws.
        /// </summary>
        public IEnumerable<string> GetSubKeyNames()
        {
            StringBuilder className =
                new(ToolsRegistryKey.MAX_CLASS_LENGTH);

            int classNameLength = ToolsRegistryKey.MAX_CLASS_LENGTH + 1;

            // Unmanaged DWORD cells for the native call to fill with the subkey count and the
            // longest subkey name length.
            nint numSubKeys = Marshal.AllocHGlobal(4);
            nint maxSubKeyLen = Marshal.AllocHGlobal(4);
            this.getKeyInfo(
                this.keyHandle, ref className, ref classNameLength,
                numSubKeys, maxSubKeyLen,
                NULL_PTR, NULL_PTR, NULL_PTR);

            int retSubKeys = Marshal.ReadInt32(numSubKeys);
            int maxSubKeyLength = Marshal.ReadInt32(maxSubKeyLen);
            Marshal.FreeHGlobal(numSubKeys);
            Marshal.FreeHGlobal(maxSubKeyLen);

            for (int i = 0; i < retSubKeys; i++)
            {
                // The reported maximum name length excludes the terminator, which is why one is
                // added here.
                StringBuilder subKeyName =
                    new(maxSubKeyLength + 1);

                int subKeyNameLength = maxSubKeyLength + 1;

                this.enumSubKeys(
                    this.keyHandle, i, ref subKeyName,
                    ref subKeyNameLength);

                yield return subKeyName.ToString();
            }
        }

        /// <summary>
        /// Starts with a 10240-byte buffer and doubles it while the call reports ERROR_MORE_DATA,
        /// giving 20480, then 40960, and so on.
        /// </summary>
        public object? GetValue(string valueName)
        {
            int dataSize = 10240;
            byte[] data = new byte[dataSize];
            int cbData = dataSize;

            int type, result;
            while ((result = RegQueryValueEx(
                keyHandle, valueName,
                NULL_PTR, out type, data, ref cbData)
                ) == WindowsError.ERROR_MORE_DATA)
            {
                // cbData is reset to the new buffer size because the failed call overwrote it with
                // the size it needed.
                dataSize *= 2; cbData = dataSize; data = new byte[dataSize];
            }

            // A value that does not exist returns null instead of throwing.
            if (result == WindowsError.ERROR_FILE_NOT_FOUND)
                return null;

            checkAndThrowErrorOnFailure(result);

            // By this point cbData holds the number of bytes actually written.
            return getValueFromByte(type, ref data, cbData);
        }
    }

}

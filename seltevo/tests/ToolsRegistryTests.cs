/*
 * Exercises ToolsRegistry against a registry tree kept as files: how each value type is decoded,
 * reading a long value, how missing or unsupported entries fail, and how subkeys are listed. The
 * whole class shares one RegistryTree fixture, and each test writes under its own key (Types,
 * Long, Odd, Parent), so their entries stay apart.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using seltevo;
using Xunit;

namespace seltevo.Tests
{
    public class ToolsRegistryTests : IClassFixture<RegistryTree>
    {
        private readonly RegistryTree tree;

        public ToolsRegistryTests(RegistryTree tree)
        {
            this.tree = tree;
        }

        private static byte[] Utf16(string text)
        {
            return Encoding.Unicode.GetBytes(text);
        }

        [Fact]
        public void GetValueDecodesEachValueType()
        {
            // This is set before the read, because the REG_EXPAND_SZ value below expects
            // %SELTEVO_TEST_DIR% to be replaced from the environment.
            Environment.SetEnvironmentVariable("SELTEVO_TEST_DIR", "expanded");
            tree.WriteValue(@"SOFTWARE\Types", "Sz", RegistryValue.REG_SZ, Utf16("plain\0"));
            tree.WriteValue(@"SOFTWARE\Types", "Expand", RegistryValue.REG_EXPAND_SZ, Utf16("dir %SELTEVO_TEST_DIR%\0"));
            // Two terminators end the list, and the expected result has just two strings, with no
            // empty last one.
            tree.WriteValue(@"SOFTWARE\Types", "Multi", RegistryValue.REG_MULTI_SZ, Utf16("one\0two\0\0"));
            // Little-endian 78 56 34 12 and big-endian 12 34 56 78 both decode to 0x12345678,
            // which must come back boxed as an int.
            tree.WriteValue(@"SOFTWARE\Types", "Dword", RegistryValue.REG_DWORD, new byte[] { 0x78, 0x56, 0x34, 0x12 });
            tree.WriteValue(@"SOFTWARE\Types", "Big", RegistryValue.REG_DWORD_BIG_ENDIAN, new byte[] { 0x12, 0x34, 0x56, 0x78 });
            // Read little-endian, these eight bytes give 0x0000000180000001, which the test
            // expects as a long.
            tree.WriteValue(@"SOFTWARE\Types", "Qword", RegistryValue.REG_QWORD, new byte[] { 0x01, 0x00, 0x00, 0x80, 0x01, 0x00, 0x00, 0x00 });
            tree.WriteValue(@"SOFTWARE\Types", "Binary", RegistryValue.REG_BINARY, new byte[] { 1, 2, 3 });

            using ToolsRegistryKey key = ToolsRegistry.LocalMachine.OpenSubKey(@"SOFTWARE\Types");

            Assert.Equal("plain", key.GetValue("Sz"));
            Assert.Equal("dir expanded", (string?)key.GetValue("Expand"));
            Assert.Equal(new[] { "one", "two" }, key.GetValue("Multi"));
            Assert.Equal(0x12345678, key.GetValue("Dword"));
            Assert.Equal(0x12345678, key.GetValue("Big"));
            Assert.Equal(0x180000001L, key.GetValue("Qword"));
            Assert.Equal(new byte[] { 1, 2, 3 }, key.GetValue("Binary"));
        }

        [Fact]
        public void GetValueReadsAValueLongerThanItsFirstBuffer()
        {
            // 12000 characters plus the terminator make 24002 bytes, and the whole text must come
            // back.
            string text = new string('x', 12000);
            tree.WriteValue(@"SOFTWARE\Long", "Text", RegistryValue.REG_SZ, Utf16(text + "\0"));

            using ToolsRegistryKey key = ToolsRegistry.LocalMachine.OpenSubKey(@"SOFTWARE\Long");

            Assert.Equal(text, key.GetValue("Text"));
        }

        [Fact]
        public void MissingAndUndecodableEntriesFailAsDocumented()
        {
            tree.WriteValue(@"SOFTWARE\Odd", "Link", RegistryValue.REG_LINK, Utf16("target\0"));

            using ToolsRegistryKey key = ToolsRegistry.LocalMachine.OpenSubKey(@"SOFTWARE\Odd");

            // A missing value gives null, while a missing key throws Win32Exception with
            // ERROR_FILE_NOT_FOUND; REG_LINK is not decoded and throws NotSupportedException.
            Assert.Null(key.GetValue("Absent"));
            Assert.Throws<NotSupportedException>(() => key.GetValue("Link"));
            Win32Exception missingKey = Assert.Throws<Win32Exception>(() => ToolsRegistry.LocalMachine.OpenSubKey(@"SOFTWARE\NoSuchKey"));
            Assert.Equal(WindowsError.ERROR_FILE_NOT_FOUND, missingKey.NativeErrorCode);
        }

        [Fact]
        public void GetSubKeyNamesListsEverySubkey()
        {
            foreach (string name in new[] { "Gamma", "Alpha", "Beta" })
            {
                // WriteValue creates each subkey folder by writing a value into it. The subkeys
                // are made out of order, and their names must come back sorted.
                tree.WriteValue(@"SOFTWARE\Parent\" + name, "Version", RegistryValue.REG_SZ, Utf16("1\0"));
            }

            using ToolsRegistryKey key = ToolsRegistry.LocalMachine.OpenSubKey(@"SOFTWARE\Parent");

            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, key.GetSubKeyNames().ToArray());
        }
    }
}

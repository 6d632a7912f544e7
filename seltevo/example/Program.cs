using System;
using System.Linq;
using seltevo;

// Opens the HKEY_LOCAL_MACHINE key named by the first argument, then prints its subkey names and
// the values named by the other arguments.
if (args.Length == 0)
{
    Console.WriteLine("usage: seltevo.Example <key path under HKEY_LOCAL_MACHINE> [value name ...]");
    return 1;
}

using (ToolsRegistryKey key = ToolsRegistry.LocalMachine.OpenSubKey(args[0]))
{
    Console.WriteLine("Subkeys of " + args[0] + ":");
    foreach (string name in key.GetSubKeyNames())
    {
        Console.WriteLine("  " + name);
    }
    foreach (string valueName in args.Skip(1))
    {
        object? value = key.GetValue(valueName);
        string text = value switch
        {
            null => "(not set)",
            string[] list => string.Join(" | ", list),
            byte[] bytes => BitConverter.ToString(bytes),
            _ => value.ToString() ?? "",
        };
        Console.WriteLine(valueName + " = " + text);
    }
}
return 0;

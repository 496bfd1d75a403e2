// Working replacement for the CommandLineReader helper: reads `-CustomArgs:key=value;key=value` from the command line.
using System;
using System.Collections.Generic;

public class CommandLineReader
{
    public const string CustomArgsPrefix = "-CustomArgs:";
    const char ArgSeparator = ';';

    /// <summary>When set (by the host or a test), used instead of Environment.GetCommandLineArgs().</summary>
    public static string[] Args;

    public static string[] GetCommandLineArgs()
    {
        if (Args != null)
            return Args;
        try
        {
            return Environment.GetCommandLineArgs();
        }
        catch (NotSupportedException)
        {
            return new string[0];
        }
    }

    /// <summary>The text after -CustomArgs: (every such argument, joined by ';'), or "" when none.</summary>
    public static string GetCommandLine()
    {
        string joined = string.Empty;
        foreach (string arg in GetCommandLineArgs())
        {
            if (arg != null && arg.StartsWith(CustomArgsPrefix, StringComparison.OrdinalIgnoreCase))
                joined += (joined.Length > 0 ? ";" : "") + arg.Substring(CustomArgsPrefix.Length);
        }
        return joined;
    }

    /// <summary>Every key=value pair; a later key replaces an earlier one; a key without '=' has the value "".</summary>
    public static Dictionary<string, string> GetCustomArguments()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (string part in GetCommandLine().Split(new char[] { ArgSeparator }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            string key = (eq < 0 ? part : part.Substring(0, eq)).Trim();
            if (key.Length == 0)
                continue;
            result[key] = eq < 0 ? string.Empty : part.Substring(eq + 1).Trim();
        }
        return result;
    }

    /// <summary>The value of one custom argument, or string.Empty when it was not given.</summary>
    public static string GetCustomArgument(string argumentName)
    {
        string value;
        if (GetCustomArguments().TryGetValue(argumentName, out value))
            return value;
        return string.Empty;
    }
}

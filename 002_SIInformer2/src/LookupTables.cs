/*
 * Six static string-to-int dictionaries shared program-wide; each stays null until some code
 * assigns it.
 */
using System.Collections.Generic;

internal class LookupTables
{
    internal static Dictionary<string, int> Table1;
    internal static Dictionary<string, int> Table2;
    internal static Dictionary<string, int> Table3;
    internal static Dictionary<string, int> Table4;
    internal static Dictionary<string, int> Table5;
    internal static Dictionary<string, int> Table6;
}

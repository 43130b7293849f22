// Example of OfficeInteropeLibrary: sets a variable or reads it back through VariableTransport, which
// keeps the variables in its database beside the library (OfficeInterope.csb.config/OfficeInterope.csb).
using System;
using OfficeInteropeLibrary;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "set")
        {
            bool saved = VariableTransport.SetValue(args[1], args[2]);
            Console.WriteLine("set {0} = {1}: {2}", args[1], args[2], saved ? "saved" : "failed");
            return saved ? 0 : 1;
        }
        if (args.Length == 2 && args[0] == "get")
        {
            string value = VariableTransport.GetValue(args[1]);
            Console.WriteLine(null != value ? "{0} = {1}" : "{0} is not set", args[1], value);
            return null != value ? 0 : 1;
        }
        Console.Error.WriteLine("usage: OfficeInteropeExample set NAME VALUE | get NAME");
        return 2;
    }
}

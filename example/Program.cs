using System;
using System.ComponentModel;
using System.Reflection;
using com.hp.siam.provider;

// Plays WMI's part, which does not run here: binds the SW_ManagedAudio singleton, then calls one
// of its tasks with a request document, or reads or sets one of its probes.
static class Program
{
    static int Main(string[] args)
    {
        MethodInfo task = args.Length == 2 ? typeof(SW_ManagedAudio).GetMethod(args[0], BindingFlags.Public | BindingFlags.Static) : null;
        PropertyInfo probe = args.Length == 1 || args.Length == 2 ? typeof(SW_ManagedAudio).GetProperty(args[0]) : null;
        if (task == null && (probe == null || args.Length == 2 && !probe.CanWrite))
        {
            Console.Error.WriteLine("usage: Example.exe Get|Put|Exec \"<document>\" | PropertyName [value]");
            return 1;
        }

        SW_ManagedAudio provider = new SW_ManagedAudio();
        if (task != null)
        {
            object[] call = { args[1], null };
            Console.WriteLine(task.Invoke(null, call));
            Console.WriteLine(call[1]);
            return 0;
        }
        if (args.Length == 2)
            probe.SetValue(provider, TypeDescriptor.GetConverter(probe.PropertyType).ConvertFromInvariantString(args[1]));
        Console.WriteLine(probe.GetValue(provider));
        return 0;
    }
}

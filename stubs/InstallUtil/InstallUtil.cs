// Stand-in for installutil (Mono's does not run installers, and Mono's Installer.Install raises no
// events): creates each [RunInstaller(true)] class of the assembly, gives it an InstallContext with
// the arguments, and runs the install sequence, raising BeforeInstall and AfterInstall itself.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

internal static class InstallUtil
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: InstallUtil ASSEMBLY [/Name=Value ...]");
            return 2;
        }
        return Install(args[0], args.Skip(1).ToArray());
    }

    public static int Install(string assemblyPath, string[] arguments)
    {
        foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes())
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                continue;
            Installer installer = (Installer)Activator.CreateInstance(type);
            // Mono's InstallContext keeps the leading '/' or '-' in the parameter names
            installer.Context = new InstallContext(null, arguments.Select(a => a.TrimStart('/', '-')).ToArray());
            IDictionary state = new Hashtable();
            Console.WriteLine("Installing {0}", type.FullName);
            Raise(installer, "OnBeforeInstall", state);
            installer.Install(state);
            Raise(installer, "OnAfterInstall", state);
            installer.Commit(state);
            Console.WriteLine("Installed {0}", type.FullName);
        }
        return 0;
    }

    private static void Raise(Installer installer, string method, IDictionary state)
    {
        typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
    }
}

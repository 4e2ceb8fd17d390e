// Each job test runs as a fresh start of the program: the game's assemblies are loaded anew, so no static state of one
// run (settings, singletons, SmartFox events) reaches the next, as with a new process.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

public static class Fresh
{
    static bool inside;

    /// <summary>Runs the calling test again in a fresh load of the program and returns true; inside that run, returns false.</summary>
    public static bool Run(object test, [CallerMemberName] string method = null)
    {
        if (inside) return false;
        var context = new RunContext(Path.GetDirectoryName(typeof(Fresh).Assembly.Location));
        Assembly tests = context.LoadFromAssemblyPath(typeof(Fresh).Assembly.Location);
        tests.GetType(typeof(Fresh).FullName).GetField(nameof(inside), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        Type type = tests.GetType(test.GetType().FullName);
        object instance = Activator.CreateInstance(type);
        try { type.GetMethod(method).Invoke(instance, null); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        finally { (instance as IDisposable)?.Dispose(); }
        return true;
    }

    class RunContext : AssemblyLoadContext
    {
        readonly string folder;
        public RunContext(string folder) { this.folder = folder; }
        protected override Assembly Load(AssemblyName name)
        {
            string file = Path.Combine(folder, name.Name + ".dll");
            return name.Name == "Game" || name.Name == "Stubs" || name.Name == "Host" || name.Name == "Game.Tests" ? LoadFromAssemblyPath(file) : null;
        }
    }
}

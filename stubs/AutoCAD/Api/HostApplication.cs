// Stand-in only, not part of AutoCAD's API: what the AutoCAD program itself does for its plug-ins (NETLOAD,
// opening a drawing, the command line, quitting). acad.exe and the tests drive the stand-in through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>Stand-in only: the host program's side of AutoCAD (not an AutoCAD API).</summary>
    public static class HostApplication
    {
        static readonly HashSet<string> loadedPaths = new HashSet<string>();
        static readonly List<string> folders = new List<string>();
        static readonly List<IExtensionApplication> applications = new List<IExtensionApplication>();
        static readonly Dictionary<System.Type, object> instances = new Dictionary<System.Type, object>();
        static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly StringBuilder queue = new StringBuilder();

        static HostApplication()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        // A plug-in's references bind to what is already loaded (this AutoCAD.dll, other plug-ins), else to the plug-ins' folders.
        static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
            if (loaded != null) return loaded;
            string file = folders.Select(f => Path.Combine(f, name + ".dll")).FirstOrDefault(File.Exists);
            return file == null ? null : Assembly.LoadFrom(file);
        }

        /// <summary>As NETLOAD: loads the assembly, registers its [CommandMethod]s and initializes its IExtensionApplications.
        /// Loading a path again does nothing.</summary>
        public static void NetLoad(string dllPath)
        {
            string path = Path.GetFullPath(dllPath);
            if (loadedPaths.Contains(path)) return;
            string folder = Path.GetDirectoryName(path);
            if (!folders.Contains(folder)) folders.Add(folder);
            Assembly assembly = Assembly.LoadFrom(path);
            loadedPaths.Add(path);
            System.Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            foreach (System.Type type in types)
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    foreach (CommandMethodAttribute cmd in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                        commands[cmd.GlobalName] = method;
            foreach (System.Type type in types)
                if (type.IsClass && !type.IsAbstract && typeof(IExtensionApplication).IsAssignableFrom(type))
                {
                    var app = (IExtensionApplication)Activator.CreateInstance(type);
                    instances[type] = app;
                    applications.Add(app);
                    app.Initialize();
                }
        }

        /// <summary>Opens a drawing (the stand-in's XML format) as the active document.</summary>
        public static Document Open(string drawingXmlPath)
        {
            var document = new Document(DrawingReader.Read(drawingXmlPath));
            Application.DocumentManager.MdiActiveDocument = document;
            return document;
        }

        /// <summary>Runs a command by its global name (case-insensitive) on the calling thread; QUIT quits.</summary>
        public static void RunCommand(string name)
        {
            name = name.Trim();
            if (name.Equals("QUIT", StringComparison.OrdinalIgnoreCase))
            {
                Quit();
                return;
            }
            if (!commands.TryGetValue(name, out MethodInfo method))
            {
                Console.Write("\nUnknown command \"{0}\".  Press F1 for help.", name.ToUpperInvariant());
                return;
            }
            try
            {
                object target = null;
                if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                    instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                Console.Write("\n** Unhandled exception in command {0}: {1}", name.ToUpperInvariant(), ex.InnerException);
            }
        }

        /// <summary>Runs the commands that SendStringToExecute queued, in order; a space or a newline ends a command,
        /// leading ^C (cancel) characters are dropped, unfinished text stays queued.</summary>
        public static void RunQueuedCommands()
        {
            while (true)
            {
                string text = queue.ToString();
                int end = text.IndexOfAny(new[] { ' ', '\n' });
                if (end < 0) return;
                queue.Remove(0, end + 1);
                string name = text.Substring(0, end).TrimStart('\x03').Trim();
                if (name.Length > 0) RunCommand(name);
            }
        }

        /// <summary>Raises Application.BeginQuit and calls each plug-in's Terminate (last loaded first).</summary>
        public static void Quit()
        {
            queue.Clear();
            Application.OnBeginQuit();
            for (int i = applications.Count - 1; i >= 0; i--) applications[i].Terminate();
            applications.Clear();
        }

        internal static void Enqueue(string text) { queue.Append(text); }
    }
}

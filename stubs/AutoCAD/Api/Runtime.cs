// Stand-in for AutoCAD's runtime API (Autodesk.AutoCAD.Runtime): the plug-in entry interface, the command
// attribute that HostApplication.NetLoad registers, and a progress meter that writes to standard output.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }
        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    public class ProgressMeter
    {
        int limit, position;

        public void SetLimit(int max) { limit = max; }
        public void Start(string displayString) { position = 0; Console.Write("\n" + displayString); }
        public void MeterProgress() { position++; Console.Write(" {0}/{1}", position, limit); }
        public void Stop() { Console.WriteLine(); }
    }
}

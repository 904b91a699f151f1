// Stand-in for the AutoCAD program (acad.exe): `acad.exe <plug-in.dll>... <drawing.xml>` loads the plug-ins in
// the order given (as NETLOAD), opens the drawing, then reads commands at a "Command:" prompt from standard
// input and runs them on an STA thread (so that Windows Forms dialogs show). QUIT or the end of input quits.
using System;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;

namespace AcadHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            int rc = 0;
            var thread = new Thread(() => rc = Run(args));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return rc;
        }

        static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: acad.exe <plug-in.dll>... <drawing.xml>");
                return 2;
            }
            foreach (string arg in args)
            {
                try
                {
                    if (arg.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) HostApplication.NetLoad(arg);
                    else HostApplication.Open(arg);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot load {0}: {1}", arg, ex);
                }
            }
            bool quitting = false;
            Application.BeginQuit += (sender, e) => quitting = true;
            while (!quitting)
            {
                Console.Write("\nCommand: ");
                string line = Console.ReadLine();
                if (line == null)
                {
                    HostApplication.Quit();
                    break;
                }
                if (Console.IsInputRedirected) Console.WriteLine(line);
                foreach (string name in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (quitting) break;
                    HostApplication.RunCommand(name);
                    HostApplication.RunQueuedCommands();
                }
            }
            Console.WriteLine();
            return 0;
        }
    }
}

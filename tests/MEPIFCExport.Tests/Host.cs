using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MEPIFCExport.Tests
{
    /// <summary>The stand-in AutoCAD with both plug-ins loaded as the host loads them, and the files the tests make.</summary>
    public static class Host
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "mepifc-tests-" + Guid.NewGuid().ToString("N"));

        static Host()
        {
            Directory.CreateDirectory(Folder);
            // the user's application data folder (dictionaries.dat) is a folder of the tests' own
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            HostApplication.NetLoad(Path.Combine(bin, "MEPIFCIntegration.dll"));
            HostApplication.NetLoad(Path.Combine(bin, "MEPIFCExport.dll"));
        }

        /// <summary>Starts the host (once).</summary>
        public static void Start() { }

        public static string File(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Opens a drawing made of the given objects (profiles R 300x200 and C 50, systems Air and Water).</summary>
        public static Document Open(string objects, string units = "UnitType=\"Metric\" LinearUnit=\"Millimeter\"", string name = null)
        {
            return HostApplication.Open(File(name ?? "drawing" + Guid.NewGuid().ToString("N") + ".xml",
                "<Drawing " + units + "><Profile Name=\"R\" Shape=\"Rectangular\" Width=\"300\" Height=\"200\"/>" +
                "<Profile Name=\"C\" Shape=\"Circular\" Width=\"50\"/><Style Name=\"Duct\" Profile=\"R\"/><Style Name=\"Pipe\" Profile=\"C\"/>" +
                "<System Name=\"Air\"/><System Name=\"Water\"/>" + objects + "</Drawing>"));
        }

        /// <summary>The active drawing's MEP objects, selected as IFCExportMEP selects them.</summary>
        public static ObjectId[] MEPObjects()
        {
            PromptSelectionResult pr = Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(
                new SelectionFilter(new[] { new TypedValue(0, "AECB_*") }));
            return pr.Status == PromptStatus.OK ? pr.Value.GetObjectIds() : new ObjectId[0];
        }

        /// <summary>What the action writes to the command line.</summary>
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>Runs the action on an STA thread, as the host runs commands, so that dialogs show.</summary>
        public static void OnSta(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception("on the STA thread", error);
        }
    }
}

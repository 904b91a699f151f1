// Stand-in for AutoCAD's application and editor API (Autodesk.AutoCAD.ApplicationServices, .EditorInput):
// one active document; messages and alerts go to standard output; SelectAll applies a selection filter's
// (0, wildcard) pattern to the DXF names of the drawing's entities; SendStringToExecute queues commands
// for HostApplication.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static event EventHandler BeginQuit;
        public static void ShowAlertDialog(string message) { Console.WriteLine(message); }
        internal static void OnBeginQuit() { BeginQuit?.Invoke(null, EventArgs.Empty); }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(database);
        }

        public Database Database { get; }
        public Editor Editor { get; }

        /// <summary>Queues text for the command line; it runs once the current command has ended.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // In this stub the last three arguments are ignored, whereas in AutoCAD they choose
            // whether the document is activated, how an inactive document is wrapped up and
            // whether the command is echoed.
            HostApplication.Enqueue(command);
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        /// <summary>
        /// In this stub only OK and Error exist, whereas AutoCAD's PromptStatus also has values
        /// such as Cancel, None and Keyword.
        /// </summary>
        OK,
        Error
    }

    public class SelectionFilter
    {
        readonly TypedValue[] values;

        public SelectionFilter(TypedValue[] value) { values = value; }

        internal bool Matches(Entity entity)
        {
            foreach (TypedValue tv in values)
            {
                // Only group code 0 (the entity type) is handled and any other code throws,
                // whereas AutoCAD's selection filters also accept codes such as 8 for the layer.
                if (tv.TypeCode != 0) throw new NotSupportedException("selection filter group code " + tv.TypeCode);
                if (!WildcardMatch(entity.DxfName, (string)tv.Value)) return false;
            }
            return true;
        }

        /// <summary>AutoCAD wildcards: * ? # @ . [..] [~..] `x, a leading ~ negates, commas separate alternatives.</summary>
        static bool WildcardMatch(string text, string pattern)
        {
            foreach (string alternative in pattern.Split(','))
            {
                bool negate = alternative.StartsWith("~");
                string p = negate ? alternative.Substring(1) : alternative;
                var rx = new StringBuilder("^");
                for (int i = 0; i < p.Length; i++)
                {
                    int close = p[i] == '[' ? p.IndexOf(']', i + 1) : -1;
                    if (close > i)
                    {
                        string set = p.Substring(i + 1, close - i - 1).Replace("\\", "\\\\").Replace("^", "\\^");
                        rx.Append(set.StartsWith("~") ? "[^" + set.Substring(1) : "[" + set).Append(']');
                        i = close;
                        continue;
                    }
                    switch (p[i])
                    {
                        case '*': rx.Append(".*"); break;
                        case '?': rx.Append('.'); break;
                        case '#': rx.Append("[0-9]"); break;
                        case '@': rx.Append("[A-Za-z]"); break;
                        case '.': rx.Append("[^A-Za-z0-9]"); break;
                        case '`': if (++i < p.Length) rx.Append(Regex.Escape(p[i].ToString())); break;
                        default: rx.Append(Regex.Escape(p[i].ToString())); break;
                    }
                }
                if (Regex.IsMatch(text ?? "", rx.Append('$').ToString(), RegexOptions.IgnoreCase) != negate) return true;
            }
            return false;
        }
    }

    public class SelectionSet
    {
        readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        readonly Database database;

        internal Editor(Database database) { this.database = database; }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var ids = new List<ObjectId>();
            foreach (Entity entity in database.entities)
                if (filter.Matches(entity)) ids.Add(entity.ObjectId);
            return ids.Count == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }
    }
}

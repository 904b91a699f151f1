// Stand-in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices): a drawing is a table of
// objects keyed by handle (read by DrawingReader from the stand-in's XML drawing), opened through transactions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        /// <summary>
        /// In this stub only ForRead exists, whereas AutoCAD's OpenMode also has ForWrite and
        /// ForNotify.
        /// </summary>
        ForRead
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
    }

    public struct ObjectId
    {
        internal ObjectId(Database database, long handle) { Database = database; Handle = new Handle(handle); }
        public static ObjectId Null => default(ObjectId);
        public Database Database { get; }
        public Handle Handle { get; }
        public bool IsNull => Database == null;
        public bool IsValid => Database != null && Database.objects.ContainsKey(Handle.Value);
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public abstract class DBObject
    {
        public ObjectId ObjectId { get; internal set; }
        public Database Database => ObjectId.Database;
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; internal set; }
        /// <summary>The DXF class name that selection filters match with group code 0.</summary>
        internal abstract string DxfName { get; }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class Database
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal readonly List<Entity> entities = new List<Entity>();
        internal ObjectId setupVariablesId;

        internal Database(string filename)
        {
            Filename = filename;
            TransactionManager = new TransactionManager();
        }

        public string Filename { get; }
        public TransactionManager TransactionManager { get; }

        internal ObjectId Add(DBObject obj, long handle)
        {
            if (objects.ContainsKey(handle)) throw new FormatException("duplicate handle " + handle.ToString("X"));
            obj.ObjectId = new ObjectId(this, handle);
            objects.Add(handle, obj);
            if (obj is Entity entity) entities.Add(entity);
            return obj.ObjectId;
        }
    }

    public class TransactionManager
    {
        internal readonly List<Transaction> open = new List<Transaction>();

        public Transaction TopTransaction => open.Count == 0 ? null : open[open.Count - 1];

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this);
            open.Add(tr);
            return tr;
        }
    }

    public class Transaction : IDisposable
    {
        readonly TransactionManager manager;

        internal Transaction(TransactionManager manager) { this.manager = manager; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            // The mode argument is ignored and the stored object is returned as it is, whereas
            // AutoCAD opens the object for read or for write as the mode asks.
            if (id.IsNull) throw new ArgumentException("eNullObjectId");
            if (!id.Database.objects.TryGetValue(id.Handle.Value, out DBObject obj)) throw new ArgumentException("eUnknownHandle " + id.Handle);
            return obj;
        }

        public void Abort() { manager.open.Remove(this); }
        public void Dispose() { manager.open.Remove(this); }
    }
}

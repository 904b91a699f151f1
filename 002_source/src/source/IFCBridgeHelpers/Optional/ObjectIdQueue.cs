using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace IFCBridge.ZALRIMEX
{
    /// <summary>
    /// Provides an AutoCAD-specific implementation of Queue class for ObjectId's.
    /// </summary>
    public sealed class ObjectIdQueue : Queue<ObjectId>
    {
        /// <summary>
        /// Default ObjectIdQueue constructor.
        /// </summary>
        public ObjectIdQueue() : base()
        {
        }

        /// <summary>
        /// Creates a new instance of ObjectIdQueue class from the collection of ObjectId's.
        /// </summary>
        /// <param name="collection">Collectoin of ObjectId's to use.</param>
        public ObjectIdQueue(IEnumerable<ObjectId> collection) : base(collection)
        {
        }
    }
}

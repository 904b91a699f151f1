/*
 * Carries the settings of one export: the target file name, an ordered list of dictionary files
 * filled in by the caller, and the ids of the entities to write.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed class MEPExportOptions
    {
		private string m_target_file_name;
		public string FileName { get { return m_target_file_name; } set { m_target_file_name = value; } }		

		private List<string> m_dictionary_files = new List<string>();
		/// <summary>
		/// There is no setter; the list starts empty and callers add to it in place.
		/// </summary>
		public List<string> DictionaryFileNames { get { return m_dictionary_files; } }

		/// <summary>
		/// 1mm in meters
		/// </summary>
        public const double MinStraightSegmentLength = 0.001;
		private ObjectId[] m_mep_objects_to_write;
		public ObjectId[] ObjectsToWrite { get { return m_mep_objects_to_write; } set { m_mep_objects_to_write = value; } }

    }
}

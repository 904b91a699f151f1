/*
 * Exports a selection of AutoCAD MEP objects to an IFC file in one pass. Export loads the IFC
 * dictionaries, opens a transaction on the selection's database, writes the file header and builds
 * a fixed Project, Building and Ground storey hierarchy. It then drains a queue of object ids,
 * converts each supported part with a type-specific process method and streams the result to the
 * file. Parts that convert to an IfcElement are recorded as written so that their ports can be
 * paired once the queue is empty. The options, database, transaction, queues and IFC design live
 * in static fields that are cleared when Export returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.Aec.Building.Hvac.DatabaseServices;
using Autodesk.Aec.Building.Piping.DatabaseServices;
using IFCBridge.Enums;
using MEPIFCCommon;
using MEPIFCCommon.Data;
using MEPIFCCommon.Eval;
using IFCKernel;
using IFCKernel.IFCEnum;

using Vector3d = Autodesk.AutoCAD.Geometry.Vector3d;

namespace IFCBridge.ZALRIMEX.MEP
{
    public sealed partial class MEPExportBridge : ExportBridge
    {
        /// <summary>
        /// Returns eNoError on every path except a failing prepareExport, including after an
        /// exception has been caught and reported. A null options object or an empty selection
        /// returns at once, without touching the drawing or creating a file.
        /// </summary>
        [MTAThread]
        public static ErrorCode Export(MEPExportOptions options)
        {
            // at least one object should be selected
            if (null == options) return ErrorCode.eNoError;
            if (0 == options.ObjectsToWrite.Length) return ErrorCode.eNoError;
            // validity checks completed, start using AutoCAD
            ProgressMeter progressMeter = new ProgressMeter();
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                m_Options = options;
                ifcDictionary = new IFCDictionaryDataSet();
                ifcDictionary.ExceptionListener = (ex) =>
                {
                    Application.ShowAlertDialog(string.Format("\n** Exception: {0}\n** Source: {1}\n** Stack: {2}", ex.Message, ex.Source, ex.StackTrace));
                };
                // MergeMode is switched on before any Load. Each listed file that exists is loaded
                // in list order, and missing files are skipped without notice.
                ifcDictionary.MergeMode = true;
                foreach (string item in m_Options.DictionaryFileNames)
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(item);
                    if (fi.Exists)
                    {
                        ifcDictionary.Load(fi.FullName);
                    }
                }
                // The database of the first selected object is used for all of them, so the
                // selection is expected to come from one drawing.
                m_db = m_Options.ObjectsToWrite[0].Database;
                m_trman = m_db.TransactionManager;
                // The transaction is only read from and is aborted at the end, so nothing is
                // committed to the drawing.
                m_tr = m_trman.StartTransaction();
                // ifcDesign is used from here on. If preparation reports an error, Export returns
                // that code before the output file is opened, and finally still disposes the
                // transaction.
                ErrorCode rc = prepareExport();
                if (ErrorCode.eNoError != rc)
                {
                    return rc;
                }
                // FileMode.Create overwrites an existing file, and other processes may read the
                // file while it is being written. The writer uses ASCII with a 1 MB buffer.
                fs = System.IO.File.Open(m_Options.FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                sw = new StreamWriter(fs, Encoding.ASCII, 1024 * 1024);
                ifcDesign.WriteHeader(sw);
                ifcDesign.WriteDataStart(sw);
                // The to-write queue is seeded with the selection. Written ids go into a separate
                // queue, which decides below whether ports are paired.
                m_mep_objects_to_write = new ObjectIdQueue(m_Options.ObjectsToWrite);
                m_mep_objects_written = new ObjectIdQueue();
                // The spatial hierarchy is fixed: one building aggregated under the project and
                // one storey under the building. Both are placed at the origin with Z as axis and
                // X as reference direction.
                IfcRelAggregates projAggregation = ifcDesign.buyRoot<IfcRelAggregates>();
                projAggregation.RelatingObject = ifcDesign.Project;
                IfcBuilding building = ifcDesign.buyRoot<IfcBuilding>();
                projAggregation.RelatedObjects.Add(building);
                building.CompositionType = IfcElementCompositionEnum.ELEMENT;
                IfcLocalPlacement myBuildingLocalPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
                myBuildingLocalPlacement.RelativePlacement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
                ((IfcAxis2Placement3D)myBuildingLocalPlacement.RelativePlacement).Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(Vector3d.ZAxis.ToArray()));
                ((IfcAxis2Placement3D)myBuildingLocalPlacement.RelativePlacement).RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(Vector3d.XAxis.ToArray()));
                ((IfcAxis2Placement3D)myBuildingLocalPlacement.RelativePlacement).Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(Point3d.Origin.ToArray()));
                building.ObjectPlacement = myBuildingLocalPlacement;
                IfcRelAggregates buildingAggregation = ifcDesign.buyRoot<IfcRelAggregates>();
                buildingAggregation.RelatingObject = building;
                IfcBuildingStorey ground = ifcDesign.buyRoot<IfcBuildingStorey>();
                buildingAggregation.RelatedObjects.Add(ground);
                ground.CompositionType = IfcElementCompositionEnum.ELEMENT;
                ground.Name = ground.LongName = "Ground";
                ground.Elevation = 0.0;
                IfcLocalPlacement myStoreyLocalPlacement = ifcDesign.buyEntity<IfcLocalPlacement>();
                // The storey's placement is relative to the building's placement, not absolute.
                myStoreyLocalPlacement.PlacementRelTo = myBuildingLocalPlacement;
                myStoreyLocalPlacement.RelativePlacement = ifcDesign.buyEntity<IfcAxis2Placement3D>();
                ((IfcAxis2Placement3D)myStoreyLocalPlacement.RelativePlacement).Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(Vector3d.ZAxis.ToArray()));
                ((IfcAxis2Placement3D)myStoreyLocalPlacement.RelativePlacement).RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(Vector3d.XAxis.ToArray()));
                ((IfcAxis2Placement3D)myStoreyLocalPlacement.RelativePlacement).Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(Point3d.Origin.ToArray()));
                ground.ObjectPlacement = myStoreyLocalPlacement;
                //~ For each Storey in the building create a IfcRelContainedInSpatialStructure with a unique GlobalId
                m_current_spatial_structure = ifcDesign.buyRoot<IfcRelContainedInSpatialStructure>(true);
                m_current_spatial_structure.RelatingStructure = ground;
                // The limit is the queue count taken before the loop, and the meter advances once
                // for each dequeued id.
                progressMeter.SetLimit(m_mep_objects_to_write.Count);
                progressMeter.Start("Ongoing IFC export ...");
                while (0 < m_mep_objects_to_write.Count)
                {
                    progressMeter.MeterProgress();
                    object obj_out = null;
                    DBObject dbobj = m_tr.GetObject(m_mep_objects_to_write.Dequeue(), OpenMode.ForRead);
                    System.Type dbobj_type = dbobj.GetType();
                    // Only Member subclasses are handled. Any other object is dequeued and dropped
                    // without output.
                    if (dbobj_type.IsSubclassOf(typeof(Member)))
                    {
                        Member member_part = (Member)dbobj;
                        DataRecord partData = null;
                        try
                        {
                            // If reading part data fails, partData stays null, which skips the
                            // dictionary lookup and leaves ifcPsetDef null.
                            partData = PartManager.GetPartData(member_part);
                        }
                        catch
                        {
                        }
                        DictionaryDataTable ifcPsetDef = null;
                        bool bIsProxy = false;
                        if (null != partData)
                        {
                            try
                            {
                                DataField partAuid = partData.FindByContext(Context.PartAuid);
                                // The first lookup uses the part's AUID parsed as a Guid. A
                                // missing field, a malformed Guid or a failed lookup all end as
                                // null.
                                ifcPsetDef = ifcDictionary.Lookup(new Guid(partAuid.ValueString), false);
                            }
                            catch
                            {
                                ifcPsetDef = null;
                            }
                            if (null == ifcPsetDef)
                            {
                                // proxy search
                                try
                                {
                                    // Without a match, a proxy table named from the part's domain
                                    // and part type is tried. bIsProxy marks that the definition
                                    // came from this fallback.
                                    ifcPsetDef = ifcDictionary.Lookup(IFCDictionaryDataSet.GenerateProxyTableName((int)member_part.Domain, (int)member_part.PartType), false);
                                    bIsProxy = true;
                                }
                                catch
                                {
                                    ifcPsetDef = null;
                                }
                            }
                        }
                        // Types are matched exactly, not by inheritance. Ducts and pipes are
                        // converted whether or not a definition was found, and only pipes also
                        // receive the part data.
                        if (dbobj_type == typeof(Autodesk.Aec.Building.Hvac.DatabaseServices.Duct))
                        {
                            obj_out = processDuct((Autodesk.Aec.Building.Hvac.DatabaseServices.Duct)dbobj, false);
                        }
                        else if (dbobj_type == typeof(Autodesk.Aec.Building.Hvac.DatabaseServices.DuctFlex))
                        {
                            obj_out = processDuct((Autodesk.Aec.Building.Hvac.DatabaseServices.DuctFlex)dbobj, false);
                        }
                        else if (dbobj_type == typeof(Autodesk.Aec.Building.Piping.DatabaseServices.Pipe))
                        {
                            obj_out = processPipe((Autodesk.Aec.Building.Piping.DatabaseServices.Pipe)dbobj, partData, false);
                        }
                        else if (dbobj_type == typeof(Autodesk.Aec.Building.Piping.DatabaseServices.PipeFlex))
                        {
                            obj_out = processPipe((Autodesk.Aec.Building.Piping.DatabaseServices.PipeFlex)dbobj, partData, false);
                        }
                        else if (null != ifcPsetDef)
                        {
                            // Fittings and multi-view parts are converted only when a definition
                            // exists. Without one they produce no output.
                            if (dbobj_type == typeof(Autodesk.Aec.Building.Hvac.DatabaseServices.DuctFitting))
                            {
                                obj_out = processDuctFitting((Autodesk.Aec.Building.Hvac.DatabaseServices.DuctFitting)dbobj, partData, ifcPsetDef, bIsProxy);
                            }
                            else if (dbobj_type == typeof(Autodesk.Aec.Building.Piping.DatabaseServices.PipeFitting))
                            {
                                obj_out = processPipeFitting((Autodesk.Aec.Building.Piping.DatabaseServices.PipeFitting)dbobj, partData, ifcPsetDef, bIsProxy);
                            }
                            else if (dbobj_type == typeof(Autodesk.Aec.Building.DatabaseServices.MultiViewPart))
                            {
                                obj_out = processMVPart((Autodesk.Aec.Building.DatabaseServices.MultiViewPart)dbobj, partData, ifcPsetDef, bIsProxy);
                            }
                        }
                        // Only results deriving from IfcElement count. A null result or any other
                        // type is not marked as written, and its ports are not processed.
                        if (null != obj_out && obj_out.GetType().IsSubclassOf(typeof(IfcElement)))
                        {
                            // Process ports
                            processPorts(member_part, (IfcElement)obj_out, ifcPsetDef, partData);
                            // flag as already written
                            m_mep_objects_written.Enqueue(member_part.ObjectId);
                            // flush queued entities
                            ifcDesign.AddEntityToWriteQueue(obj_out as IfcEntity);
                            // Flushing after each element writes its entities to the file as they
                            // are produced, instead of waiting for the end.
                            ifcDesign.FlushEntityQueue(sw);
                            MessageLoop();
                        }
                    }
                }// end of while
                // Port pairing runs only if at least one element was written, and its entities are
                // flushed before the delayed queue.
                if (m_mep_objects_written.Count > 0)
                {
                    progressMeter.Start("Pairing ports...");
                    postProcessPorts();
                    ifcDesign.FlushEntityQueue(sw);
                }
                else
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n** There is no exportable MEP object in the drawing!");
                }
                // The delayed queue is written after all elements and port pairs, just before the
                // data section is closed.
                ifcDesign.FlushDelayedWriteQueue(sw);
                ifcDesign.WriteDataEnd(sw);
                sw.Close();
                // Abort discards the transaction, and finally disposes it afterwards.
                m_tr.Abort();
            }
            catch (System.Exception ex)
            {
                // complain a bit 
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                    "\n** Exception: {0}\n** Source: {1}\n** Stack: {2}", ex.Message, ex.Source, ex.StackTrace);
                if (null != sw)
                    sw.Close();
                try
                {
                    // The partial file is deleted only if it was opened, and a failure to delete
                    // it is ignored.
                    if (null != fs)
                        System.IO.File.Delete(m_Options.FileName);
                }
                catch { }
            }
            finally
            {
                // Clearing the static fields lets a later Export start from fresh state. The
                // dictionary is disposed here because this call created it.
                progressMeter.Stop();
                if (null != m_tr)
                    m_tr.Dispose();
                m_mep_objects_to_write = null;
                m_mep_objects_written = null;
                m_current_spatial_structure = null;
                ifcDesign = null;
                if (ifcDictionary != null)
                    ifcDictionary.Dispose();
            }

            return ErrorCode.eNoError;
        }
    }// end of MEPExportBridge
}// end of namespace

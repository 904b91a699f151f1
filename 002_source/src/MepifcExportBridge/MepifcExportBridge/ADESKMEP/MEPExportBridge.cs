/*
 * Turns the connection components of an MEP member into IFC distribution ports, then pairs ports
 * that face each other into port-to-port connections. processPorts places a port relative to the
 * element's own placement for each connection component, or for each attached object on a curve
 * connector. It attaches a domain port property set and a profile property set filled from the
 * profile definition, the routing data record and evaluated expressions. It also records the port
 * in the shared m_port_connection_data dictionary under the key
 * "memberHandle::connectedObjectHandle". postProcessPorts has to run after every member has been
 * processed: it drains that dictionary and connects each port to the port stored under the
 * reversed key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using Autodesk.Aec.Building.ApplicationServices;
using Autodesk.Aec.Building.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using IFCKernel;
using IFCKernel.IFCEnum;
using IFCEnum = IFCKernel.IFCEnum;
using MEPIFCCommon.Eval;
using MEPIFCCommon.Data;

namespace IFCBridge.ZALRIMEX.MEP
{
	public sealed partial class MEPExportBridge : ExportBridge
	{
		/// <summary>
		/// Always returns 0; the real output is the entities created through ifcDesign and the
		/// entries added to m_port_connection_data. drec supplies both the routing data and the
		/// evaluation context for expressions, and a null ifcPropSetDefinition skips the custom
		/// property rows.
		/// </summary>
		static object processPorts(Member member, IFCKernel.IfcElement element, DictionaryDataTable ifcPropSetDefinition, DataRecord drec)
		{
			// The element placement must be an IfcLocalPlacement or the cast throws. Its inverse
			// carries world points and directions into the element's local coordinates, which the
			// port placement below is relative to.
			Matrix3d trf = ZALRIMEXBridgeUtilities.resolveTransformation((IfcLocalPlacement)element.ObjectPlacement);
			Matrix3d trfm1 = trf.Inverse();
			EvalContext evalctx = new EvalContext(drec);

			// Fallback index for components whose NodeId is below 1, and it advances as ports are
			// made: if the first component has NodeId 0 it gets 1, and the next such component
			// gets 2.
			int next_port_index = 1;

			foreach (ConnectionComponentMember cc in member.ConnectionComponentMembers)
			{
				ObjectIdCollection cc_object_ids = member.GetObjectsAtConnectionComponent(cc);
				// A curve connector with nothing attached produces no port at all.
				if ((cc.IsCurveConnector == true) && (cc_object_ids.Count < 1))
					continue;

				// Only non-curve components get here with an empty list, because empty curve
				// connectors were skipped above. The null placeholder is never used as a
				// dictionary key, since null ids are filtered out when keys are built.
				if (cc_object_ids.Count == 0)
					cc_object_ids.Add(ObjectId.Null);

				int NodeIndex = cc.NodeId;
				if (NodeIndex < 1)
					NodeIndex = next_port_index;

				// A curve connector yields one port per attached object, all at the same point,
				// and NodeIndex rises per port: NodeId 3 with two objects gives indices 3 and 4
				// and leaves next_port_index at 5.
				if (cc.IsCurveConnector == true)
				{
					foreach (ObjectId id in cc_object_ids)
					{
						Vector3d dir;
						// This is an exact type comparison, so types derived from MultiViewPart
						// take the layout-node branch. A MultiViewPart uses the component's stored
						// direction, while other members query the layout at the connection point.
						if (member.GetType() == typeof(MultiViewPart))
							dir = cc.Direction;
						else
							dir = member.GetLayoutNodeDirectionAtPoint(cc.Point);

						IfcDistributionPort port = ifcDesign.buyRoot<IfcDistributionPort>();

						// Source and Sink are swapped: a Source component becomes a SINK port and
						// a Sink becomes SOURCE. Any other flow type leaves FlowDirection unset.
						switch (cc.FlowType)
						{
							case Autodesk.Aec.Building.DatabaseServices.FlowType.Bidirectional: port.FlowDirection = IFCEnum.IfcFlowDirectionEnum.BIDIRECTIONAL; break;
							case Autodesk.Aec.Building.DatabaseServices.FlowType.Source: port.FlowDirection = IFCEnum.IfcFlowDirectionEnum.SINK; break;
							case Autodesk.Aec.Building.DatabaseServices.FlowType.Sink: port.FlowDirection = IFCEnum.IfcFlowDirectionEnum.SOURCE; break;
						}

						IfcAxis2Placement3D port_placement = ifcDesign.buyEntity<IfcAxis2Placement3D>();

						// The reference direction starts as the member direction and is replaced
						// by the profile rotation direction whenever the raw NodeId, not the
						// fallback NodeIndex, is 0 or more.
						Vector3d norm = member.Direction; // refdir
						Vector3d tan = dir; // axis
						if (cc.NodeId >= 0)
							norm = member.GetLayoutNodeProfileDefinitionRotationDirection(cc.NodeId);
						// When the two directions are not perpendicular, arbitraryAxis rebuilds an
						// orthogonal frame from the tangent, overwriting both norm and tan; its U
						// output is not used afterwards.
						if (norm.IsPerpendicularTo(tan) == false)
						{
							Vector3d W = new Vector3d(tan.ToArray());
							ZALRIMEXBridgeUtilities.arbitraryAxis(W, out norm, out Vector3d U, out tan);
						}
						else
						{
							Vector3d vec = tan.CrossProduct(norm);
							Vector3d U = vec.GetNormal();
						}

						// The connection point is in world coordinates, so it is moved into the
						// element's local frame before being stored.
						port_placement.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(cc.Point.TransformBy(trfm1).ToArray()));

						// MultiViewPart directions are written unchanged; for other members the
						// axis and reference direction go through the same inverse transform as
						// the location.
						if (member.GetType() == typeof(MultiViewPart))
						{
							port_placement.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(tan.ToArray()));
							port_placement.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(norm.ToArray()));
						}
						else
						{
							port_placement.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection((tan.TransformBy(trfm1)).ToArray()));
							port_placement.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection((norm.TransformBy(trfm1)).ToArray()));
						}

						// The port's placement is chained to the element's placement, which is why
						// the location and directions above were expressed in element-local
						// coordinates.
						IfcLocalPlacement port_lp = ifcDesign.buyEntity<IfcLocalPlacement>();
						port_lp.PlacementRelTo = element.ObjectPlacement;
						port_lp.RelativePlacement = port_placement;
						port.ObjectPlacement = port_lp;

						IfcPropertySingleValue psVfdm = null;
						IfcPropertySet _psd_port = null;
						// HVAC components get a duct port set and piping components a pipe port
						// set, each holding NodeIndex. psVfdm keeps that property so an "Index"
						// expression can overwrite it later; other domains get no port set, and
						// _psd_port stays null.
						switch (cc.Domain)
						{
							case Autodesk.Aec.Building.DatabaseServices.Domain.DomainHvac:
								{
									Pset_DistributionPortDuct psd_port = ifcDesign.buyRoot<Pset_DistributionPortDuct>();
									psVfdm = (IfcPropertySingleValue)psd_port.addProperty(Pset_DistributionPortDuct.Property.NodeIndex, NodeIndex);
									_psd_port = psd_port;
								}
								break;
							case Autodesk.Aec.Building.DatabaseServices.Domain.DomainPiping:
								{
									Pset_DistributionPortPipe psd_port = ifcDesign.buyRoot<Pset_DistributionPortPipe>();
									psVfdm = (IfcPropertySingleValue)psd_port.addProperty(Pset_DistributionPortPipe.Property.NodeIndex, NodeIndex);
									_psd_port = psd_port;
								}
								break;
							default: break;
						}

						// The profile property set (shape, sizes, system) is built only when the
						// component references a valid profile.
						if (cc.ProfileId.IsValid)
						{
							ProfileDefinition pd = m_tr.GetObject(cc.ProfileId, OpenMode.ForRead) as ProfileDefinition;
							IfcPropertySet psd_pd = ifcDesign.buyRoot<IfcPropertySet>();
							switch (cc.Domain)
							{
								case Autodesk.Aec.Building.DatabaseServices.Domain.DomainHvac:
									psd_pd.Name = "MEPPortDuct";
									break;
								case Autodesk.Aec.Building.DatabaseServices.Domain.DomainPiping:
									psd_pd.Name = "MEPPortPipe";
									break;
								default:
									psd_pd.Name = "MEPPort";
									break;
							};

							// Circular maps to ROUND and Oval to FLATOVAL. Any other shape is
							// written as its enum member name in upper case.
							switch (pd.ProfileShape)
							{
								case BuiltInShape.Circular: psd_pd.addProperty("ProfileShape", "ROUND"); break;
								case BuiltInShape.Oval: psd_pd.addProperty("ProfileShape", "FLATOVAL"); break;
								default: psd_pd.addProperty("ProfileShape", System.Enum.GetName(typeof(Autodesk.Aec.Building.DatabaseServices.BuiltInShape), pd.ProfileShape).ToUpper()); break;
							};

							psd_pd.addProperty("NominalWidth", pd.NominalWidth, IfcValue.ValueType.Length);
							psd_pd.addProperty("NominalHeight", pd.NominalHeight, IfcValue.ValueType.Length);

							IfcPropertySingleValue psVOd = null;
							// For piping, OuterDiameter comes from a numeric Routing field at the
							// component's NodeId, or falls back to the nominal width. psVOd keeps
							// the property so a ConnectorOuterDiameter expression can replace it.
							if (cc.Domain == Autodesk.Aec.Building.DatabaseServices.Domain.DomainPiping)
							{
								DataField row = drec.FindByContextAndIndex(Autodesk.Aec.Building.DatabaseServices.Context.Routing, cc.NodeId);
								if ((null != row) && (CatalogDataType.Number == row.Type))
									psVOd = (IfcPropertySingleValue)psd_pd.addProperty("OuterDiameter", row.ValueDouble, IfcValue.ValueType.Length);
								else
									psVOd = (IfcPropertySingleValue)psd_pd.addProperty("OuterDiameter", pd.NominalWidth, IfcValue.ValueType.Length);
							}

							string systemName = string.Empty;
							// The system name is read through the member database's top
							// transaction. Any failure is swallowed and leaves MEPSystem as an
							// empty string.
							if (cc.SystemId.IsValid)
							{
								try
								{
									Autodesk.Aec.Building.DatabaseServices.SystemDefinition sysdef = member.Database.TransactionManager.TopTransaction.GetObject(cc.SystemId, OpenMode.ForRead) as Autodesk.Aec.Building.DatabaseServices.SystemDefinition;
									systemName = sysdef.Name;
								}
								catch { }
							}
							psd_pd.addProperty("MEPSystem", systemName);
							psd_pd.addProperty("MEPSystemType", System.Enum.GetName(typeof(Autodesk.Aec.Building.DatabaseServices.SystemType), cc.SystemType));
							if (ifcPropSetDefinition != null)
							{
								try
								{
									// Selects the definition rows whose type column is the Port
									// property type and whose index column equals cc.NodeId. The
									// fallback NodeIndex is not used here, so components with
									// NodeId below 1 only match rows stored under that raw value.
									string selectClause = String.Format("{0}={1} AND {2}={3}", DictionaryDataTable.ColType, (short)PropertyType.Port, DictionaryDataTable.ColIndex, cc.NodeId);
									DataRow[] rows = ifcPropSetDefinition.Select(selectClause);
									// Split keeps the captured groups, so a name such as
									// "Port[2].Length" splits into four parts: an empty string,
									// "2", "Length" and an empty string. Names with no match, or
									// with more than one match, give another count and are
									// skipped. The captured number is not compared with the node.
									Regex regex1 = new Regex(@"(?:Port\[)(\d+)(?:\]\.)(\w+)");
									foreach (DataRow row in rows)
									{
										string evalString = row[DictionaryDataTable.ColValue].ToString();
										// Rows with empty expressions are ignored. A failure while
										// evaluating or converting one row drops only that row,
										// and the outer catch guards the Select itself.
										if (evalString.Length > 0)
										{
											try
											{
												object rval = Eval.Evaluate(evalctx, evalString);
												string[] split = regex1.Split((string)(row[DictionaryDataTable.ColName]));
												if (4 != split.Length)
													continue;
												switch (split[2])
												{
													// The Index value overwrites NodeIndex in the port
													// set when one exists; otherwise it is added to the
													// profile set as an integer property named "Index".
													case "Index": { int val = Convert.ToInt32(rval); if (psVfdm != null) { psVfdm.NominalValue.intVal = val; } else { psd_pd.addProperty(split[2], val, IfcValue.ValueType.Integer); } } break;
													case "ConnectionType":
														{
															int val = Convert.ToInt32(rval);
															// The value is cast to the pipe end-treatment enum.
															// For a non-pipe port the as-cast gives null, the
															// resulting exception is swallowed and nothing is
															// added.
															try { (_psd_port as IFCKernel.Pset_DistributionPortPipe).addProperty(IFCKernel.Pset_DistributionPortPipe.Property.PipeEndType, (IFCKernel.Pset_DistributionPortPipe.PEnum_PipeEndStyleTreatment)val); }
															catch { }
														}
														break;
													case "ConnectorOuterDiameter":
														{
															// Negative results are made positive, and zero is
															// ignored. Only piping ports have psVOd, so an
															// expression giving -25 replaces OuterDiameter with
															// 25 there and changes nothing elsewhere.
															Double val = Math.Abs(Convert.ToDouble(rval));
															if (val > 0.0 && psVOd != null) { psVOd.NominalValue.dblVal = val; }
														}
														break;
													case "Length":
													case "ConnectorDiameter":
													case "ConnectorWidth":
														{
															// Length, ConnectorDiameter and ConnectorWidth are
															// stored as absolute values of type PositiveLength,
															// each under its own name in the profile set.
															Double val = Math.Abs(Convert.ToDouble(rval));
															psd_pd.addProperty(split[2], Convert.ToDouble(val), IfcValue.ValueType.PositiveLength);
														}
														break;
													default: break;
												}
											}
											catch { }
										}
									}
								}
								catch { }
							}
							// Attaches the profile property set to this port alone.
							IfcRelDefinesByProperties rel_psd_pd = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
							rel_psd_pd.RelatingPropertyDefinition = psd_pd;
							rel_psd_pd.RelatedObjects.Add(port);
						}

						if (_psd_port != null)
						{
							IfcRelDefinesByProperties rel_psd_port = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
							rel_psd_port.RelatingPropertyDefinition = _psd_port;
							rel_psd_port.RelatedObjects.Add(port);
						}

						// Links the port to its owning element.
						IfcRelConnectsPortToElement rel_conport_2_el = ifcDesign.buyRoot<IfcRelConnectsPortToElement>();
						rel_conport_2_el.RelatedElement = element;
						rel_conport_2_el.RelatingPort = port;

						// The key pairs this member's handle with the connected object's handle.
						// Only the first port registered under a key is kept, and later duplicates
						// are ignored.
						if (!id.IsNull)
						{
							string dictPortObjectsKey = member.ObjectId.Handle.ToString() + "::" + id.Handle.ToString();
							if (m_port_connection_data.ContainsKey(dictPortObjectsKey) == false)
							{
								m_port_connection_data[dictPortObjectsKey] = port;
							}
						}
						// Moves to the next index for both the following object of this connector
						// and the next fallback component.
						next_port_index = ++NodeIndex;
					}
				}
				else
				{
					// A non-curve component makes a single port, whatever number of objects are
					// attached to it.
					next_port_index = NodeIndex + 1;

					Vector3d dir;
					if (member.GetType() == typeof(MultiViewPart))
						dir = cc.Direction;
					else
						dir = member.GetLayoutNodeDirectionAtPoint(cc.Point);

					IfcDistributionPort port = ifcDesign.buyRoot<IfcDistributionPort>();

					switch (cc.FlowType)
					{
						case Autodesk.Aec.Building.DatabaseServices.FlowType.Bidirectional: port.FlowDirection = IFCEnum.IfcFlowDirectionEnum.BIDIRECTIONAL; break;
						case Autodesk.Aec.Building.DatabaseServices.FlowType.Source: port.FlowDirection = IFCEnum.IfcFlowDirectionEnum.SINK; break;
						case Autodesk.Aec.Building.DatabaseServices.FlowType.Sink: port.FlowDirection = IFCEnum.IfcFlowDirectionEnum.SOURCE; break;
					}

					IfcAxis2Placement3D port_placement = ifcDesign.buyEntity<IfcAxis2Placement3D>();

					Vector3d norm = member.Direction; // refdir
					Vector3d tan = dir; // axis
					if (cc.NodeId >= 0)
						norm = member.GetLayoutNodeProfileDefinitionRotationDirection(cc.NodeId);
					if (norm.IsPerpendicularTo(tan) == false)
					{
						Vector3d W = new Vector3d(tan.ToArray());
						ZALRIMEXBridgeUtilities.arbitraryAxis(W, out norm, out Vector3d U, out tan);
					}
					else
					{
						Vector3d vec = tan.CrossProduct(norm);
						Vector3d U = vec.GetNormal();
					}

					port_placement.Location = ifcDesign.buyEntity<IfcCartesianPoint>(new IfcCartesianPoint(cc.Point.TransformBy(trfm1).ToArray()));

					if (member.GetType() == typeof(MultiViewPart))
					{
						port_placement.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(tan.ToArray()));
						port_placement.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection(norm.ToArray()));
					}
					else
					{
						port_placement.Axis = ifcDesign.buyEntity<IfcDirection>(new IfcDirection((tan.TransformBy(trfm1)).ToArray()));
						port_placement.RefDirection = ifcDesign.buyEntity<IfcDirection>(new IfcDirection((norm.TransformBy(trfm1)).ToArray()));
					}

					IfcLocalPlacement port_lp = ifcDesign.buyEntity<IfcLocalPlacement>();
					port_lp.PlacementRelTo = element.ObjectPlacement;
					port_lp.RelativePlacement = port_placement;
					port.ObjectPlacement = port_lp;

					IfcPropertySingleValue psVfdm = null;
					IfcPropertySet _psd_port = null;
					switch (cc.Domain)
					{
						case Autodesk.Aec.Building.DatabaseServices.Domain.DomainHvac:
							{
								Pset_DistributionPortDuct psd_port = ifcDesign.buyRoot<Pset_DistributionPortDuct>();
								psVfdm = (IfcPropertySingleValue)psd_port.addProperty(Pset_DistributionPortDuct.Property.NodeIndex, NodeIndex);
								_psd_port = psd_port;
							}
							break;
						case Autodesk.Aec.Building.DatabaseServices.Domain.DomainPiping:
							{
								Pset_DistributionPortPipe psd_port = ifcDesign.buyRoot<Pset_DistributionPortPipe>();
								psVfdm = (IfcPropertySingleValue)psd_port.addProperty(Pset_DistributionPortPipe.Property.NodeIndex, NodeIndex);
								_psd_port = psd_port;
							}
							break;
						default: break;
					}

					if (cc.ProfileId.IsValid)
					{
						ProfileDefinition pd = m_tr.GetObject(cc.ProfileId, OpenMode.ForRead) as ProfileDefinition;
						IfcPropertySet psd_pd = ifcDesign.buyRoot<IfcPropertySet>();
						switch (cc.Domain)
						{
							case Autodesk.Aec.Building.DatabaseServices.Domain.DomainHvac:
								psd_pd.Name = "MEPPortDuct";
								break;
							case Autodesk.Aec.Building.DatabaseServices.Domain.DomainPiping:
								psd_pd.Name = "MEPPortPipe";
								break;
							default:
								psd_pd.Name = "MEPPort";
								break;
						};

						switch (pd.ProfileShape)
						{
							case BuiltInShape.Circular: psd_pd.addProperty("ProfileShape", "ROUND"); break;
							case BuiltInShape.Oval: psd_pd.addProperty("ProfileShape", "FLATOVAL"); break;
							default: psd_pd.addProperty("ProfileShape", System.Enum.GetName(typeof(Autodesk.Aec.Building.DatabaseServices.BuiltInShape), pd.ProfileShape).ToUpper()); break;
						};

						psd_pd.addProperty("NominalWidth", pd.NominalWidth, IfcValue.ValueType.Length);
						psd_pd.addProperty("NominalHeight", pd.NominalHeight, IfcValue.ValueType.Length);

						IfcPropertySingleValue psVOd = null;
						if (cc.Domain == Autodesk.Aec.Building.DatabaseServices.Domain.DomainPiping)
						{
							DataField row = drec.FindByContextAndIndex(Autodesk.Aec.Building.DatabaseServices.Context.Routing, cc.NodeId);
							if ((null != row) && (CatalogDataType.Number == row.Type))
								psVOd = (IfcPropertySingleValue)psd_pd.addProperty("OuterDiameter", row.ValueDouble, IfcValue.ValueType.Length);
							else
								psVOd = (IfcPropertySingleValue)psd_pd.addProperty("OuterDiameter", pd.NominalWidth, IfcValue.ValueType.Length);
						}

						string systemName = string.Empty;
						if (cc.SystemId.IsValid)
						{
							try
							{
								Autodesk.Aec.Building.DatabaseServices.SystemDefinition sysdef = member.Database.TransactionManager.TopTransaction.GetObject(cc.SystemId, OpenMode.ForRead) as Autodesk.Aec.Building.DatabaseServices.SystemDefinition;
								systemName = sysdef.Name;
							}
							catch { }
						}
						psd_pd.addProperty("MEPSystem", systemName);
						psd_pd.addProperty("MEPSystemType", System.Enum.GetName(typeof(Autodesk.Aec.Building.DatabaseServices.SystemType), cc.SystemType));
						if (ifcPropSetDefinition != null)
						{
							try
							{
								string selectClause = String.Format("{0}={1} AND {2}={3}", DictionaryDataTable.ColType, (short)PropertyType.Port, DictionaryDataTable.ColIndex, cc.NodeId);
								DataRow[] rows = ifcPropSetDefinition.Select(selectClause);
								Regex regex1 = new Regex(@"(?:Port\[)(\d+)(?:\]\.)(\w+)");
								foreach (DataRow row in rows)
								{
									string evalString = row[DictionaryDataTable.ColValue].ToString();
									if (evalString.Length > 0)
									{
										try
										{
											object rval = Eval.Evaluate(evalctx, evalString);
											string[] split = regex1.Split((string)(row[DictionaryDataTable.ColName]));
											if (4 != split.Length)
												continue;
											switch (split[2])
											{
												case "Index": { int val = Convert.ToInt32(rval); if (psVfdm != null) { psVfdm.NominalValue.intVal = val; } else { psd_pd.addProperty(split[2], val, IfcValue.ValueType.Integer); } } break;
												case "ConnectionType":
													{
														int val = Convert.ToInt32(rval);
														try { (_psd_port as IFCKernel.Pset_DistributionPortPipe).addProperty(IFCKernel.Pset_DistributionPortPipe.Property.PipeEndType, (IFCKernel.Pset_DistributionPortPipe.PEnum_PipeEndStyleTreatment)val); }
														catch { }
													}
													break;
												case "ConnectorOuterDiameter":
													{
														Double val = Math.Abs(Convert.ToDouble(rval));
														if (val > 0.0 && psVOd != null) { psVOd.NominalValue.dblVal = val; } 
													}
													break;
												case "Length":
												case "ConnectorDiameter":
												case "ConnectorWidth":
													{
														Double val = Math.Abs(Convert.ToDouble(rval));
														psd_pd.addProperty(split[2], Convert.ToDouble(val), IfcValue.ValueType.PositiveLength);
													}
													break;
												default: break;
											}
										}
										catch { }
									}
								}
							}
							catch { }
						}
						IfcRelDefinesByProperties rel_psd_pd = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
						rel_psd_pd.RelatingPropertyDefinition = psd_pd;
						rel_psd_pd.RelatedObjects.Add(port);
					}

					if (_psd_port != null)
					{
						IfcRelDefinesByProperties rel_psd_port = ifcDesign.buyRoot<IfcRelDefinesByProperties>();
						rel_psd_port.RelatingPropertyDefinition = _psd_port;
						rel_psd_port.RelatedObjects.Add(port);
					}

					IfcRelConnectsPortToElement rel_conport_2_el = ifcDesign.buyRoot<IfcRelConnectsPortToElement>();
					rel_conport_2_el.RelatedElement = element;
					rel_conport_2_el.RelatingPort = port;

					// Every attached object is registered against this same port, so the port can
					// pair with several neighbours in postProcessPorts.
					foreach (ObjectId id in cc_object_ids)
					{
						if (!id.IsNull)
						{
							string dictPortObjectsKey = member.ObjectId.Handle.ToString() + "::" + id.Handle.ToString();
							if (m_port_connection_data.ContainsKey(dictPortObjectsKey) == false)
							{
								m_port_connection_data[dictPortObjectsKey] = port;
							}
						}
					}
				}
			}
			return (0);
		}

		/// <summary>
		/// Consumes m_port_connection_data: member A (handle 1A) touching B (handle 2B) stored
		/// "1A::2B", and B stored "2B::1A". Taking the first removes it, finds the second, connects
		/// the two ports and removes the second too. An entry without a reversed partner is simply
		/// dropped. Always returns 0, and the dictionary is left empty.
		/// </summary>
		static private object postProcessPorts()
		{
			string[] sep = new string[] { "::" };
			while (m_port_connection_data.Count > 0)
			{
				// A new enumerator is made on each pass because the dictionary is changed inside
				// the loop.
				var _enum = m_port_connection_data.GetEnumerator();
				if (_enum.MoveNext() == false)
					break;

				IfcPort port_a = _enum.Current.Value;
				string key = _enum.Current.Key;
				m_port_connection_data.Remove(key);
				// Keys made by processPorts always have two parts, the member handle then the
				// connected object's handle, so reversing them names the partner's entry.
				string[] ids = key.Split(sep, StringSplitOptions.RemoveEmptyEntries);
				string connectionKey = ids[1] + "::" + ids[0];

				IfcPort port_b;
				// The ID comparison keeps a port from being connected to itself when both keys
				// lead to the same port.
				if ((ids.Length == 2) && (m_port_connection_data.TryGetValue(connectionKey, out port_b)) && (null != port_b) && ((port_a.ID != port_b.ID)))
				{
					m_port_connection_data.Remove(connectionKey);
					IfcRelConnectsPorts rel_con_2_prt = ifcDesign.buyRoot<IfcRelConnectsPorts>();
					rel_con_2_prt.RelatingPort = port_a;
					rel_con_2_prt.RelatedPort = port_b;
				}
			}
			return (0);
		}

	} //class MEPExportBridge {
} //namespace IFCBridge.ZALRIMEX.MEP {

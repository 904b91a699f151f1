/*
 * Builds AutoCAD coordinate frames either from a single plane normal or from a chain of IFC local
 * placements. arbitraryAxis turns one normal into three unit axes, with the normal as Z.
 * resolveTransformation walks a placement up to its outermost parent and then works back inward.
 * It returns one matrix that maps coordinates in the innermost placement's frame to world
 * coordinates.
 */
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IFCBridge.ZALRIMEX
{
    public static class ZALRIMEXBridgeUtilities
    {
        public static void arbitraryAxis(
            Vector3d normal, 
            out Vector3d ax, out Vector3d ay, out Vector3d az)
        {
          az = normal.GetNormal();

          // When the normal lies within 1/64 of world Z in both X and Y, crossing with world Z
          // would give a near-zero vector, so world Y is crossed instead. For example, normal
          // (0,0,5) gives az (0,0,1), ax (1,0,0) and ay (0,1,0).
          if ((Math.Abs(az.X) < (1.0 / 64.0)) && (Math.Abs(az.Y) < (1.0 / 64.0)))
          {
            ax = Vector3d.YAxis.CrossProduct(az);
            ax = ax.GetNormal();
          }
          else
            ax = Vector3d.ZAxis.CrossProduct(az).GetNormal();

          // Z cross X gives Y, so the three axes form a right-handed set.
          ay = az.CrossProduct(ax);
          ay = ay.GetNormal();
        }

        public static Matrix3d resolveTransformation(IFCKernel.IfcLocalPlacement placement)
        {
            Stack<IFCKernel.IfcLocalPlacement> stack = new Stack<IFCKernel.IfcLocalPlacement>();

            IFCKernel.IfcLocalPlacement _placement = placement;
            // Each PlacementRelTo is cast to IfcLocalPlacement, so every parent must be that type
            // or null. Pushing onto the stack makes the outermost parent pop first. A null
            // placement leaves the stack empty and returns Identity.
            while (_placement != null)
            {
                stack.Push(_placement);
                _placement = (IFCKernel.IfcLocalPlacement)_placement.PlacementRelTo;
            }

            // Continue on with the processing.
            Matrix3d ocsMatrix = Matrix3d.Identity;
            while (0 < stack.Count)
            {
                _placement = stack.Pop();

                var ax = (IFCKernel.IfcAxis2Placement3D)_placement.RelativePlacement;

                Point3d Local_LocationXYZ = new Point3d(ax.Location.ToArray());
                Vector3d Local_RefDirection = new Vector3d(ax.RefDirection.ToArray());
                Vector3d z = new Vector3d(ax.Axis.ToArray());
                // Z cross X gives the local Y axis. RelativePlacement must be an
                // IfcAxis2Placement3D with Location, RefDirection and Axis all set.
                Vector3d Local_Normal = z.CrossProduct(Local_RefDirection);
                Local_Normal = Local_Normal.GetNormal();

                // Mapping the local frame through the parents' matrix expresses it in world
                // coordinates. That is why the matrix below can be built fresh from the world axes
                // rather than multiplied onto the previous one.
                Local_LocationXYZ = Local_LocationXYZ.TransformBy(ocsMatrix);
                Local_RefDirection = Local_RefDirection.TransformBy(ocsMatrix);
                Local_Normal = Local_Normal.TransformBy(ocsMatrix);
                z = z.TransformBy(ocsMatrix);

                ocsMatrix = Matrix3d.AlignCoordinateSystem(
                    Point3d.Origin, //fromBaseCoordinateSystem.Origin
                    Vector3d.XAxis, //fromVectorX
                    Vector3d.YAxis, //fromVectorY
                    Vector3d.ZAxis, //fromVectorZ
                    Local_LocationXYZ, //toBaseCoordinateSystem.Origin
                    Local_RefDirection, //toVectorX
                    Local_Normal, //toVectorY
                    z); //toVectorZ
            }
            return ocsMatrix;
        }
    }    
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// Class for storing connector "path" presented with ConnectionPoints
    /// </summary>
    public class ConnectorPath : IEquatable<ConnectorPath>
    {
        /// <summary>
        /// Points are kept in path order, and the cleanup methods below compare each point only
        /// with its neighbours, so that order is what they rely on.
        /// </summary>
        private List<ConnectionPoint> connectionPoints;
            /// <summary>
            /// Creates an empty connection path
            /// </summary>
            public ConnectorPath()
            {
                connectionPoints = new List<ConnectionPoint>();
            }

            /// <summary>
            /// Creates a new connector path from diagram key and connector path stored in 2D-array. In two dimensional array each connection point take totally three 
            /// array objects of type int. The set for each connectionpoint is table[i,0] = x-coordinate, table[i,1] = y-coordinate, table[i,2] = diagram-id
            /// </summary>
            /// <param name="connectionPointsArray">Connectorpath defined with two dimensional arrays</param>
            public ConnectorPath(object[,] connectionPointsArray)
            {
                connectionPoints = new List<ConnectionPoint>();

                // Length counts every cell, so Length / 3 gives the row count only when the array
                // has exactly three columns. Each cell is unboxed with (int), so a cell that holds
                // another numeric type throws.
                for (int i = 0; i < (connectionPointsArray.Length / 3); i++)
                {
                connectionPoints.Add(new ConnectionPoint((int)connectionPointsArray[i, 0], (int)connectionPointsArray[i, 1], (int)connectionPointsArray[i, 2]));
                }
            }

            /// <summary>
            /// Gets the count of connection points in connector path
            /// </summary>
            /// <returns>Count of connection points</returns>
            public int Count()
            {
                return this.connectionPoints.Count;
            }


            /// <summary>
            /// Store connectionpoint into connectorpath
            /// </summary>
            /// <param name="connectionPoint">Connectionpoint to store</param>
            public void Add(ConnectionPoint connectionPoint)
            {
                this.connectionPoints.Add(connectionPoint);
            }


            /// <summary>
            /// Removes connectionpoint from path given by index
            /// </summary>
            /// <param name="index">Index of the connection point to destroy</param>
            public void Remove(int index)
            {
                this.connectionPoints.RemoveAt(index);
            }


            /// <summary>
            /// Gets connection point in the path store in index
            /// </summary>
            /// <param name="index">Index of the connection point</param>
            /// <returns></returns>
            /// 
            public ConnectionPoint Get(int index)
            {
                // A negative index is not caught here and throws. An index at or past the end
                // returns null instead of throwing.
                if (this.connectionPoints.Count > index)
                {
                    // A copy is returned, so changing the result never alters this path.
                    return this.connectionPoints[index].Copy();
                }
                else
                {
                    return null;
                }
            }


            /// <summary>
            /// Offsets connectorpath coordinates
            /// </summary>
            /// <param name="offsetX">Offset value for x-coordinate</param>
            /// <param name="offsetY">Offset value for y-coordinate</param>
            /// <returns>Connector path after calculating offset</returns>
            public ConnectorPath Offset(int offsetX, int offsetY)
            {
                // Builds a new path and leaves this one unchanged. ConnectionPoint.Offset already
                // returns new points, so nothing is shared with the original.
                ConnectorPath path = new ConnectorPath();
                foreach (ConnectionPoint cp in connectionPoints)
                {
                    path.Add(cp.Offset(offsetX, offsetY));
                }
                return path;
            }

            /// <summary>
            /// Copies a connector path object to new connector path object
            /// </summary>
            /// <returns>Copy of current connector path</returns>
            public ConnectorPath Copy()
            {
                ConnectorPath path = new ConnectorPath();
                foreach (ConnectionPoint cp in connectionPoints)
                {
                	path.Add(cp.Copy());
                }
                return path;
            }

        /// <summary>
        /// Removes connectionpoints between start and end points if they are all in the same line
        /// </summary>
        public void RemoveConnectionPointsInSameLine()
        {
            // Starts at 1 and stops before the last point, so the start and end points are never
            // removed. Paths with fewer than three points are left as they are.
            int i = 1;
            while(i < connectionPoints.Count()-1)
            {
                // After a removal i is not advanced, so the next point is checked against the same
                // predecessor. This collapses a whole straight run, for example
                // (0,0),(0,5),(0,9),(0,12) becomes (0,0),(0,12).
                if (connectionPoints[i].isInSameLine(connectionPoints[i - 1], connectionPoints[i + 1]))
                {
                    connectionPoints.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// In some cases connector path can have same consecutive connection points. This function goes throuh connectorpath and destroy 
        /// connectionpoint that is exactly the same than previous one.
        /// </summary>
        public void RemoveSameConsecutiveConnectionPoints()
        {
            int i = 1;
            // Equal points are removed one at a time while i stays put, so a run of three equal
            // points shrinks to one.
            while (i < connectionPoints.Count())
            {
                if (connectionPoints[i - 1].Equals(connectionPoints[i]))
                {
                    connectionPoints.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// In wome cases connector start point is not exactly the same than start point in connection path. 
        /// This method helps on those cases to determine if start points differ
        /// </summary>
        /// <param name="diagramId"></param>
        /// <returns></returns>
        public bool differenceInConnectorBeginning(int diagramId)
        {
            // Only points on the given diagram count. The result is true when its first two points
            // lie within 1 unit on both axes; for example (10,10) and (11,9) gives true, and
            // (10,10) and (12,10) gives false.
            List<ConnectionPoint> diagramConnectionPoints = new List<ConnectionPoint>();
            foreach (ConnectionPoint cp in connectionPoints)
            {
                if (cp.diagram == diagramId)
                {
                    diagramConnectionPoints.Add(cp.Copy());
                }
            }
            // With fewer than two points on the diagram there is nothing to compare, so the result
            // is false.
            if (diagramConnectionPoints.Count > 1)
            {
                return (Math.Abs(diagramConnectionPoints[0].x - diagramConnectionPoints[1].x) < 2 && Math.Abs(diagramConnectionPoints[0].y - diagramConnectionPoints[1].y) < 2);
            }
            return false;
        }

        /// <summary>
        /// Store information of the connector boundaries to string in form x_coordinate_start, y_coordinate_start, width, height
        /// </summary>
        /// <param name="diagramId">ID of the diagram</param>
        /// <returns></returns>
        public string getConnectorBoundariesInDiagram(int diagramId)
        {
            List<ConnectionPoint> diagramConnectionPoints = new List<ConnectionPoint>();
            foreach (ConnectionPoint cp in connectionPoints)
            {
                if (cp.diagram == diagramId)
                {
                    diagramConnectionPoints.Add(cp.Copy());
                }
            }
            // Uses only the first and last points on the diagram, so bends in between do not widen
            // the box. For example, (30,5) to (10,20) gives "10,5,20,15". With fewer than two
            // points the result is the empty string.
            if (diagramConnectionPoints.Count > 1)
            {
                int x1 = diagramConnectionPoints[0].x;
                int x2 = diagramConnectionPoints[diagramConnectionPoints.Count - 1].x;
                int y1 = diagramConnectionPoints[0].y;
                int y2 = diagramConnectionPoints[diagramConnectionPoints.Count - 1].y;
                return ((x1 < x2) ? x1 : x2) + "," + ((y1 < y2) ? y1 : y2) + "," + Math.Abs(x1 - x2) + "," + Math.Abs(y1 - y2); 
            }
            return "";
        }
        
        /// <summary>
        /// Sometimes A is connected to B with (001,001) to (002,002) while A can be connected to B
        /// with single (001,002) to (002,002).
        /// 
        /// Smoothing one pixel differences makes no change in appearance but it helps to compare connector objects
        /// </summary>
        public void SmoothOnePixesDifference()
        {
            // Points are changed in place and each change is seen by the next pair, so a shift can
            // carry along the path. Only points on the same diagram are adjusted.
            for (int i = 0; i < (connectionPoints.Count() - 1) ; i++)
            {
                // When x differs by exactly 1 and y differs, the next point takes the current x so
                // the segment becomes vertical. For example, (1,1) to (2,5) becomes (1,1) to
                // (1,5).
                if (connectionPoints[i].diagram == connectionPoints[i + 1].diagram 
                    && Math.Abs(connectionPoints[i].x - connectionPoints[i+1].x) == 1 && connectionPoints[i].y != connectionPoints[i+1].y)
                {
                    connectionPoints[i + 1].x = connectionPoints[i].x;
                }
                // This check reads the x value the first check may have just written. After that
                // change the two x values are equal, so the y adjustment is skipped for that pair.
                if (connectionPoints[i].diagram == connectionPoints[i + 1].diagram
                   && Math.Abs(connectionPoints[i].y - connectionPoints[i+1].y) == 1 && connectionPoints[i].x != connectionPoints[i+1].x)
                {
                    connectionPoints[i + 1].y = connectionPoints[i].y;
                }
            }
        }

            /// <summary>
            /// Checks if two connector paths are identical
            /// </summary>
            /// <param name="other">Connector path to compare</param>
            /// <returns>true/false</returns>
            public bool Equals(ConnectorPath other)
            {
                // other must not be null. Points are compared in order, so the same points in
                // reverse order do not count as equal.
                if (connectionPoints.Count == other.Count()) {
                    for (int i = 0; i < connectionPoints.Count; i++)
                    {
                        if (!connectionPoints[i].Equals(other.Get(i)))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Transforms connector path to two dimensional array
            /// </summary>
            /// <returns>Connection path as two dimensional array</returns>
            public int[,] toArray()
            {
                // Gives one row per point, with columns x, y and diagram in the same layout the
                // object[,] constructor reads.
                int[,] array = new int[connectionPoints.Count, 3];
                int i = 0;
                while (i < connectionPoints.Count)
                {
                    array[i, 0] = connectionPoints[i].x;
                    array[i, 1] = connectionPoints[i].y;
                    array[i, 2] = connectionPoints[i].diagram;
                    i++;
                }
                return array;
            }
        }
    }

using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// Container class for Connection point and diagram where point is located
    /// </summary>
    public class ConnectionPoint:IEquatable<ConnectionPoint>, IComparable<ConnectionPoint>
    {
        /// <summary>
        /// These fields are public and can be changed. ConnectorPath changes them in place when
        /// smoothing, so anything holding a reference sees the change.
        /// </summary>
        public int x;
        public int y;
        public int diagram;

        /// <summary>
        /// Creates new instance of type ConnectionPoint
        /// 
        /// </summary>
        /// <param name="x">x-coordinate</param>
        /// <param name="y">y-coordinate</param>
        /// <param name="diagram">diagram-id</param>
        public ConnectionPoint(int x, int y, int diagram)
        {
            this.x = x;
            this.y = y;
            this.diagram = diagram;
        }

        /// <summary>
        /// Checks if two connection points are one and the same or not
        /// </summary>
        /// <param name="other">Connection point to compare</param>
        /// <returns>true/false</returns>
        public bool Equals(ConnectionPoint other)
        {
            // other must not be null. All three fields must match, so points at the same place on
            // different diagrams are not equal.
            return (this.x == other.x && this.y == other.y && this.diagram == other.diagram);
        }

        /// <summary>
        /// Definition of how connection points can be compared if needed
        /// </summary>
        /// <param name="other">Connection point to compare</param>
        /// <returns>Difference of the x-coordinates</returns>
        public int CompareTo(ConnectionPoint other)
        {
            // Orders by x only, so points with the same x compare as equal whatever their y or
            // diagram. Subtraction can overflow for coordinates far apart.
            return (this.x - other.x);
        }

        /// <summary>
        /// True when all three points are on the same diagram and share the same x, or share the
        /// same y. Points on one diagonal line do not count.
        /// </summary>
        public bool isInSameLine(ConnectionPoint other1, ConnectionPoint other2)
        {
            if (diagram != other1.diagram  || diagram != other2.diagram)
            {
                return false;
            }
            if ((x == other1.x && x == other2.x) || (y == other1.y && y == other2.y))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Offsets connector coordinates
        /// </summary>
        /// <param name="offsetX">Coordinate Offset value for x-coordinate</param>
        /// <param name="offsetY">Coordinate Offset value for y-coordinate</param>
        /// <returns>>Connector Coordinates after calculating offset</returns>
        public ConnectionPoint Offset(int offsetX, int offsetY)
        {
            return new ConnectionPoint(this.x + offsetX, this.y + offsetY, this.diagram);
        }

        /// <summary>
        /// Copies current connector point into new one
        /// </summary>
        /// <returns>A copy of current </returns>
        public ConnectionPoint Copy(){
            return new ConnectionPoint(this.x, this.y, this.diagram);
        }

        public static int[,] toConnectionPointArray(List<ConnectionPoint> input)
        {
            // One row per point, with columns x, y and diagram, the same layout as
            // ConnectorPath.toArray.
            int[,] array = new int[input.Count, 3];
            for(int i=0; i < input.Count; i++)
            {
                array[i, 0] = input[i].x;
                array[i, 1] = input[i].y;
                array[i, 2] = input[i].diagram;
            }
            return array;
        }
    }
}

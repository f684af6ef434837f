/*
 * Unit checks of two importer parts: ConnectorPath's clean-up of connector points, and shape
 * property lookup that falls back from a shape to its master.
 */
using System.Xml.Linq;
using Xunit;

namespace SELVANO.SELVANOSuite.VisioImporter.Tests
{
    public class PartsTests
    {
        [Fact]
        public void ConnectorPathCleanupDropsRepeatedAndStraightRunPointsAndSmoothsOnePixel()
        {
            // Rows are x, y and diagram id. The repeated (0,0) goes. (0,5) lies on the x = 0 run
            // between (0,0) and (0,9), so it goes too. (1,12) is one pixel off (0,9) in x and
            // becomes (0,12). (0,9) is kept because the straight-run pass runs before smoothing.
            ConnectorPath path = new ConnectorPath(new object[,] { { 0, 0, 1 }, { 0, 0, 1 }, { 0, 5, 1 }, { 0, 9, 1 }, { 1, 12, 1 }, { 30, 12, 1 } });
            path.RemoveSameConsecutiveConnectionPoints();
            path.RemoveConnectionPointsInSameLine();
            path.SmoothOnePixesDifference();
            Assert.Equal(new int[,] { { 0, 0, 1 }, { 0, 9, 1 }, { 0, 12, 1 }, { 30, 12, 1 } }, path.toArray());
            Assert.Equal("0,0,30,12", path.getConnectorBoundariesInDiagram(1));
            // No points lie on diagram 2, so the boundaries are an empty string.
            Assert.Equal("", path.getConnectorBoundariesInDiagram(2));
            Assert.True(path.Equals(path.Offset(1, 0).Offset(-1, 0)));
            Assert.False(path.Equals(path.Offset(0, 1)));
        }

        [Fact]
        public void ShapePropertyMissingOnTheShapeIsFoundOnItsMaster()
        {
            XNamespace v = VisioDocument.VISIO_NAMESPACE;
            XElement master = XElement.Parse("<Shape xmlns='" + v.NamespaceName + "'><Cell N='Width' V='1' U='IN'/><Cell N='PinX' V='9'/>" +
                "<Section N='Property'><Row N='Owner'><Cell N='Value' V='Master'/></Row></Section></Shape>");
            XElement shape = XElement.Parse("<Shape xmlns='" + v.NamespaceName + "'><Cell N='PinX' V='2'/></Shape>");

            // The shape's own PinX of 2 wins over the master's 9.
            Assert.Equal("2", VisioDocument.getShapeProperty(master, shape, null, null, "PinX").getStringValue());
            PropertyValue width = VisioDocument.getShapeProperty(master, shape, null, null, "Width");
            // Width exists only on the master, at 1 in, which is 2.54 cm and 25.4 mm.
            Assert.Equal(2.54, width.getNumericalValue("cm"), 6);
            Assert.Equal(25.4, width.getNumericalValue("mm"), 6);
            Assert.Equal("Master", VisioDocument.getShapeProperty(master, shape, "Property", "Owner", "Value").getStringValue());
            // Height is on neither the shape nor the master, so the result is null. When a default
            // is given it is returned instead, even with no master.
            Assert.Null(VisioDocument.getShapeProperty(master, shape, null, null, "Height"));
            Assert.Equal("0", VisioDocument.getShapeProperty(null, shape, null, null, "Width", new PropertyValue("0")).getStringValue());
        }
    }
}

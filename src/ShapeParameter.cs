/*
 * Wraps one shape element together with its document and resolves the shape's master element and
 * master shape from the document's dictionaries. A shape's own Master attribute takes precedence.
 * A shape without one looks up its MasterShape reference under the parent master id passed in by
 * the caller.
 */
using System;
using System.Xml.Linq;


namespace SELVANO.SELVANOSuite.VisioImporter
{
    public class ShapeParameter
    {
        public String masterElementId;
        public VisioDocument document = null;
        public XElement shape = null;
        public XElement masterShape = null;
        public XElement masterElement = null;
        
        public ShapeParameter(XElement shape, String parentMasterElementId, VisioDocument document)
        {
            this.document = document;
            this.shape = shape;
            this.masterElementId = VisioDocument.getOptionalAttribute(shape, "Master", null);
            String masterShapeId = VisioDocument.getOptionalAttribute(shape, "MasterShape", null);
            // The master element stays null when the Master id is not in masterElements.
            if (masterElementId != null && this.document.masterElements.ContainsKey(this.masterElementId))
                this.masterElement = this.document.masterElements[this.masterElementId];
            
            
            if (this.masterElementId != null && this.masterElementId != "")
            {
                // The masterShapes indexer is used without a key check, so a Master id missing
                // from masterShapes throws KeyNotFoundException. For example, Master="5" looks up
                // masterShapes["5"]["Master5"].
                if (this.document.masterShapes[this.masterElementId].ContainsKey("Master" + this.masterElementId))
                    this.masterShape = this.document.masterShapes[this.masterElementId]["Master" + this.masterElementId];
            }
            else if (masterShapeId != null && masterShapeId != "" && parentMasterElementId != null &&
                this.document.masterShapes[parentMasterElementId].ContainsKey("MasterShape" + masterShapeId))
            {
                this.masterShape = this.document.masterShapes[parentMasterElementId]["MasterShape" + masterShapeId];
            }
        }
        
    }
}

/*
 * Imports one Visio page's XML into the modelling client as elements, roles and connectors placed
 * on a diagram. processPage finds or creates the parent diagram and indexes the page's Connect
 * records by connector shape and cell. It then walks the shape tree three times, each pass with a
 * different rule-type filter: roles are collected as OrganizationItems, sorted and imported; then
 * ordinary and diagram elements; then connectors. processShape picks the first matching mapping
 * rule, hands the shape to a type-specific handler and recurses into child shapes with the shape's
 * offset. Connectors look up the "element.instance" strings that the element handler stored in
 * createdElementsByShapeId, so they must come after elements. Positions are clamped to the drawing
 * area and sent in pixels with Y negated.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    /** 
     * 
     * Class to help in processing Visio pages.
     *  
     */
    public class VisioPage
    {

        /// <summary>
        /// Pairs of (first, second) offsets passed to ConnectorPath.Offset in this order, starting
        /// with no shift. The loop in processConnectorShape counts pairs as Length / 2, so this 5x2
        /// array gives 10 / 2 = 5 attempts.
        /// </summary>
        public static int[,] CONNECTOR_ADJUSTMENTS = {   {0, 0}, {0, 1}, {0, -1}, {1,0}, {-1,0}   };
        /// <summary>
        /// The four limits bound the drawing area in page units, because they are compared with
        /// coordinates before those are scaled by pixelsPerInch. The box runs from -32700 to 32700
        /// on both axes.
        /// </summary>
        public static int DRAWING_AREA_X_LEFT_LIMIT = -32700;
        public static int DRAWING_AREA_X_RIGHT_LIMIT = 32700;
        public static int DRAWING_AREA_Y_TOP_LIMIT = -32700;
        public static int DRAWING_AREA_Y_BOTTOM_LIMIT = 32700;

        /// <summary>
        /// Shared importer state: master shapes, the organizationItems list, the namespace manager
        /// for XPath, and through visioImporter the logger, modelling client, expression engine,
        /// mapping rules and the registries of imported elements and diagrams.
        /// </summary>
        public VisioDocument document;
        private PackagePart pagePart;
        /// <summary>
        /// Maps a Visio shape ID to the "elementId.instance" string of the element created for it.
        /// processElementShape fills it and processConnectorShape reads it for From and To.
        /// Dictionary.Add throws if a shape ID is recorded twice.
        /// </summary>
        public Dictionary<string, string> createdElementsByShapeId = new Dictionary<string, string>();
        /// <summary>
        /// The three connection maps share one layout: connector shape ID (FromSheet), then the
        /// connector cell (FromCell, such as "BeginX" or "EndX"), then the value of ToPart, ToCell
        /// or ToSheet. The connector handler reads connectionsToShape to find which shape each end
        /// is glued to.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> connectionsToPart = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> connectionsToCell = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> connectionsToShape = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Modelling-client id of the diagram that holds this page's elements. Zero means not yet
        /// resolved. It becomes the ProcessLevel of every created element and the diagram number of
        /// the connector points written for this page.
        /// </summary>
        private int parentDiagram = 0;

        /// <summary>
        /// Only stores references; the page XML is not read until processPage is called.
        /// </summary>
        public VisioPage(VisioDocument document, PackagePart pagePart)
        {
            this.document = document;
            this.pagePart = pagePart;

        }

        /// <summary>
        /// Runs the whole import for this page. The diagram name is the key looked up in
        /// importedDiagrams, so a page whose name matches an earlier Diagram-type element is placed
        /// inside that element instead of a new diagram.
        /// </summary>
        public void processPage(String diagramName)
        {
            // The Connects and Shapes collections are read from this document's root element.
            XDocument xDocument = VisioDocument.getXMLFromPart(this.pagePart);

            // ParentDiagram id to use as a parent for the elements.
            if (document.visioImporter.importedDiagrams.ContainsKey(diagramName))
                parentDiagram = document.visioImporter.importedDiagrams[diagramName];

            // Reached both when no diagram with this name was imported and when the registered id
            // is 0. The new diagram's id is then used as ProcessLevel for everything on the page.
            if (parentDiagram == 0)
                parentDiagram = createNewDiagram(diagramName);

            // Process the shape connections, so that they are mapped to the right visio shape ids.
            foreach (XElement connect in xDocument.Root.Elements(VisioDocument.VISIO_NAMESPACE + "Connects").Elements(VisioDocument.VISIO_NAMESPACE + "Connect"))
            {
                // Each Connect record gives the connector shape (FromSheet), its glued cell
                // (FromCell) and the target shape, part and cell (ToSheet, ToPart, ToCell).
                String connectToPart = VisioDocument.getMandatoryAttribute(connect, "ToPart");
                String connectToCell = VisioDocument.getMandatoryAttribute(connect, "ToCell");
                String connectToSheet = VisioDocument.getMandatoryAttribute(connect, "ToSheet");
                String connectFromCell = VisioDocument.getMandatoryAttribute(connect, "FromCell");
                String connectFromSheet = VisioDocument.getMandatoryAttribute(connect, "FromSheet");

                // Creates the per-connector inner maps on the first Connect seen for that
                // connector shape.
                if (!connectionsToPart.ContainsKey(connectFromSheet))
                    connectionsToPart.Add(connectFromSheet, new Dictionary<string, string>());
                if (!connectionsToCell.ContainsKey(connectFromSheet))
                    connectionsToCell.Add(connectFromSheet, new Dictionary<string, string>());
                if (!connectionsToShape.ContainsKey(connectFromSheet))
                    connectionsToShape.Add(connectFromSheet, new Dictionary<string, string>());
                // When several Connect records share a connector and cell, only the first is kept;
                // later duplicates are ignored in all three maps.
                if (!connectionsToPart[connectFromSheet].ContainsKey(connectFromCell))
                    connectionsToPart[connectFromSheet].Add(connectFromCell, connectToPart);
                if (!connectionsToCell[connectFromSheet].ContainsKey(connectFromCell))
                    connectionsToCell[connectFromSheet].Add(connectFromCell, connectToCell);
                if (!connectionsToShape[connectFromSheet].ContainsKey(connectFromCell))
                    connectionsToShape[connectFromSheet].Add(connectFromCell, connectToSheet);
            }


            // Import elements by role-type shapes
            document.organizationItems = new List<OrganizationItem>();
            // The role pass starts after organizationItems is reset, so the list holds only roles
            // from this page.
            document.visioImporter.context.getLogger().writeLog("Start processing shapes roles", LogLevel.DEBUG);
            // Top-level shapes start at offset (0, 0) with no inherited master. Only direct Shape
            // children of the root Shapes element are visited here; processShape recurses into
            // nested shapes.
            foreach (XElement shapeNode in xDocument.Root.Elements(VisioDocument.VISIO_NAMESPACE + "Shapes").Elements(VisioDocument.VISIO_NAMESPACE + "Shape"))
            {
                // With only Role allowed, shapes whose first matching rule has another type take
                // the non-matching path. That path only computes offsets, so their role children
                // are still reached with correct positions.
                processShape(shapeNode, 0, 0, null, new RuleType[] { RuleType.Role });
            }
            // Role import order comes from OrganizationItem's own comparison, not from the order
            // of shapes in the page.
            document.organizationItems.Sort();
            foreach (OrganizationItem organizationItem in document.organizationItems)
            {
                // Each collected role is imported now, before any ordinary element or connector
                // pass begins.
                organizationItem.import();
            }

            // Import elements (other than role-type) 
            document.visioImporter.context.getLogger().writeLog("Start processing shapes elements", LogLevel.DEBUG);
            // Second walk of the same tree. This pass fills createdElementsByShapeId, which the
            // connector pass depends on, so it must run before the connector pass.
            foreach (XElement shapeNode in xDocument.Root.Elements(VisioDocument.VISIO_NAMESPACE + "Shapes").Elements(VisioDocument.VISIO_NAMESPACE + "Shape"))
            {
                processShape(shapeNode, 0, 0, null, new RuleType[] { RuleType.None, RuleType.Other, RuleType.Diagram });
            }

            // Import element other connectors 
            document.visioImporter.context.getLogger().writeLog("Start processing shapes connectors", LogLevel.DEBUG);
            // Last walk. By now every element shape has its id recorded, so connector ends can be
            // resolved to From and To.
            foreach (XElement shapeNode in xDocument.Root.Elements(VisioDocument.VISIO_NAMESPACE + "Shapes").Elements(VisioDocument.VISIO_NAMESPACE + "Shape"))
            {
                processShape(shapeNode, 0, 0, null, new RuleType[] { RuleType.Connector });
            }
        }




        /*
         * 
         * Processes a single Visio shape.
         * 
        */
        public void processShape(XElement shapeNode, double parentXCoordinate, double parentYCoordinate, string parentMasterElementId, RuleType[] filter)
        {

            // The shape ID keys createdElementsByShapeId and connectionsToShape, and it appears in
            // the log and in the wrapping exception below.
            String shapeId = VisioDocument.getMandatoryAttribute(shapeNode, "ID");
            document.visioImporter.context.getLogger().writeLog("Start processing shape id=\"" + shapeId + "\"", LogLevel.DEBUG);

            XElement masterShape = null;
            // A Master attribute names a master directly; MasterShape names a sub-shape inside the
            // master inherited from an ancestor.
            String masterElementId = VisioDocument.getOptionalAttribute(shapeNode, "Master", null);
            String masterShapeId = VisioDocument.getOptionalAttribute(shapeNode, "MasterShape", null);

            // A shape with its own Master becomes the master context for all its descendants,
            // because parentMasterElementId is passed down in the recursive call below.
            if (masterElementId != null && masterElementId != "")
            {
                parentMasterElementId = masterElementId;
                // The master is stored in the document under the key "Master" plus its id. If that
                // key is absent, masterShape stays null.
                if (document.masterShapes[masterElementId].ContainsKey("Master" + masterElementId))
                    masterShape = document.masterShapes[masterElementId]["Master" + masterElementId];
            }
            else if (masterShapeId != null && masterShapeId != "" && document.masterShapes[parentMasterElementId].ContainsKey("MasterShape" + masterShapeId))
            {
                // Child shapes of a master instance look up their sub-shape under "MasterShape"
                // plus its id, inside the master inherited from the nearest ancestor that had a
                // Master attribute.
                masterShape = document.masterShapes[parentMasterElementId]["MasterShape" + masterShapeId];
            }

            Dictionary<String, Object> expressionArguments = new Dictionary<string, object>();
            // The shape is exposed to rule expressions under the name "shape". The same argument
            // dictionary is reused for the name, identifier, useExisting and the remaining
            // attributes.
            expressionArguments.Add("shape", new ShapeParameter(shapeNode, parentMasterElementId, this.document));

            ElementMapping matchingMappingRule = null;
            int matchingMappingRuleNumber = 0;
            // Rule order matters because the first match wins, and its shape is imported only in
            // the pass of its type. The counter is the rule's 1-based position and is used only in
            // log messages.
            foreach (ElementMapping mappingRule in document.visioImporter.mappingRules)
            {
                matchingMappingRuleNumber++;
                if (mappingRule.isMatch(expressionArguments))
                {
                    // Only the first matching rule is considered. If its type is outside this
                    // pass's filter, the loop still stops and the shape is left unmatched. For
                    // example, a connector shape in the role pass gets only its offset computed
                    // and is imported later, in the connector pass.
                    if (filter.Contains(mappingRule.type))
                        matchingMappingRule = mappingRule;
                    break;
                }
            }

            // These become the origin for child shapes. Each handler overwrites them through its
            // out parameters, starting from the parent's offset.
            double leftXCoordinate = 0;
            double topYCoordinate = 0;

            // Any failure in a handler is wrapped with this shape's ID. For nested shapes, each
            // enclosing processShape adds its own layer, so the chain of inner exceptions follows
            // the path from the outermost shape down.
            try
            {
                if (matchingMappingRule == null)
                {
                    document.visioImporter.context.getLogger().writeLog("No matching rule found", LogLevel.DEBUG);
                    processNonMatchingShape(shapeNode, masterShape, parentXCoordinate, parentYCoordinate, out leftXCoordinate, out topYCoordinate);
                }
                else if (matchingMappingRule.type == RuleType.Role)
                {
                    document.visioImporter.context.getLogger().writeLog("Importing role element using mapping " + matchingMappingRuleNumber, LogLevel.INFO);
                    processRoleShape(shapeNode, masterShape, matchingMappingRule, expressionArguments, parentXCoordinate, parentYCoordinate, out leftXCoordinate, out topYCoordinate);
                }
                else if (matchingMappingRule.type == RuleType.Connector)
                {
                    document.visioImporter.context.getLogger().writeLog("Importing connector element using mapping " + matchingMappingRuleNumber, LogLevel.INFO);
                    processConnectorShape(shapeNode, masterShape, matchingMappingRule, expressionArguments, parentXCoordinate, parentYCoordinate, out leftXCoordinate, out topYCoordinate);
                }
                else if (matchingMappingRule.type == RuleType.None || matchingMappingRule.type == RuleType.Other || matchingMappingRule.type == RuleType.Diagram)
                {
                    document.visioImporter.context.getLogger().writeLog("Importing element using mapping " + matchingMappingRuleNumber, LogLevel.INFO);
                    processElementShape(shapeNode, masterShape, matchingMappingRule, expressionArguments, parentXCoordinate, parentYCoordinate, out leftXCoordinate, out topYCoordinate);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error occurred when processing shape id=\"" + shapeId + "\"", e);
            }

            // Process the child shapes of this shape.
            foreach (XElement childShape in shapeNode.Elements(VisioDocument.VISIO_NAMESPACE + "Shapes").Elements(VisioDocument.VISIO_NAMESPACE + "Shape"))
            {
                // Children inherit this shape's computed left/top as their origin, along with the
                // current master context and the same pass filter. The recursion runs even when
                // the shape itself was skipped or failed a geometry check.
                processShape(childShape, leftXCoordinate, topYCoordinate, parentMasterElementId, filter);
            }
        }

        /*
          * 
          * Processes a Visio shape for which there was no matching rule. This is only called
          * when the shape contains sub-shapes.
          * 
          */
        private void processNonMatchingShape(XElement shapeNode, XElement masterShape, double parentXCoordinate, double parentYCoordinate, out double leftXCoordinate, out double topYCoordinate)
        {
            // Defaults keep children at the parent's origin whenever the position cannot be
            // computed.
            leftXCoordinate = parentXCoordinate;
            topYCoordinate = parentYCoordinate;

            // A leaf shape with no match needs no offset, so it returns before the geometry
            // lookups and their warnings.
            if (shapeNode.Elements(VisioDocument.VISIO_NAMESPACE + "Shapes").Elements(VisioDocument.VISIO_NAMESPACE + "Shape").Count() == 0)
                return;

            // Each cell is looked up with both the master and the shape node available, so cells
            // that the page shape does not override can still resolve.
            PropertyValue pinXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "PinX");
            PropertyValue pinYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "PinY");
            PropertyValue locPinXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "LocPinX");
            PropertyValue locPinYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "LocPinY");

            if (pinXProperty == null)
                document.visioImporter.context.getLogger().writeLog("pinX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (pinYProperty == null)
                document.visioImporter.context.getLogger().writeLog("pinY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (locPinXProperty == null)
                document.visioImporter.context.getLogger().writeLog("locPinX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (locPinYProperty == null)
                document.visioImporter.context.getLogger().writeLog("locPinY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);

            // If any pin cell is missing, the defaults from above stand and the children are
            // placed relative to the parent's origin.
            if (pinXProperty == null || pinYProperty == null || locPinXProperty == null || locPinYProperty == null)
                return;

            double pinX = pinXProperty.getNumericalValue();
            double pinY = pinYProperty.getNumericalValue();
            double locPinX = locPinXProperty.getNumericalValue();
            double locPinY = locPinYProperty.getNumericalValue();

            // PinX - LocPinX is the shape's local origin in the parent's coordinates. Example:
            // PinX 3, LocPinX 1 and a parent offset of 1.5 give a left edge of 1.5 + 2 = 3.5 for
            // the children.
            double locX = pinX - locPinX;
            double locY = pinY - locPinY;
            leftXCoordinate = parentXCoordinate + locX;
            topYCoordinate = parentYCoordinate + locY;
        }

        /*
          * 
          * Processes a Visio shape as an element.
          * 
          */
        private void processElementShape(XElement shapeNode, XElement masterShape, ElementMapping matchingMappingRule, Dictionary<String, Object> expressionArguments, double parentXCoordinate, double parentYCoordinate, out double leftXCoordinate, out double topYCoordinate)
        {
            // The shape ID is needed later as the key in createdElementsByShapeId.
            String shapeId = VisioDocument.getMandatoryAttribute(shapeNode, "ID");
            // Newlines are removed from the name before it is used as the element name and as the
            // fallback identifier.
            String elementName = matchingMappingRule.getAttributeValue("name", expressionArguments).Replace("\n","");

            // If the geometry checks below return early, children fall back to the parent's
            // origin. No element is created and no entry is added to createdElementsByShapeId, so
            // connectors glued to this shape get no From or To.
            leftXCoordinate = parentXCoordinate;
            topYCoordinate = parentYCoordinate;

            PropertyValue pinXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "PinX");
            PropertyValue pinYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "PinY");
            PropertyValue locPinXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "LocPinX");
            PropertyValue locPinYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "LocPinY");
            PropertyValue widthProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "Width");
            PropertyValue heightProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "Height");

            if (pinXProperty == null)
                document.visioImporter.context.getLogger().writeLog("pinX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (pinYProperty == null)
                document.visioImporter.context.getLogger().writeLog("pinY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (locPinXProperty == null)
                document.visioImporter.context.getLogger().writeLog("locPinX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (locPinYProperty == null)
                document.visioImporter.context.getLogger().writeLog("locPinY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (widthProperty == null)
                document.visioImporter.context.getLogger().writeLog("width is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (heightProperty == null)
                document.visioImporter.context.getLogger().writeLog("height is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);

            // All six cells are required; any one missing skips creation of this element.
            if (pinXProperty == null || pinYProperty == null || locPinXProperty == null || locPinYProperty == null || widthProperty == null || heightProperty == null)
                return;

            double width = widthProperty.getNumericalValue();
            double height = heightProperty.getNumericalValue();

            // A near-zero size is only logged; the element is still created with that size.
            if (Math.Abs(width) < 0.0000001)
                document.visioImporter.context.getLogger().writeLog("Visio element width is near zero", LogLevel.INFO);
            if (Math.Abs(height) < 0.0000001)
                document.visioImporter.context.getLogger().writeLog("Visio Element height is near zero", LogLevel.INFO);


            // A negative size is turned into zero before the edges are computed, so the right and
            // bottom edges never lie before the left and top edges.
            if (width < 0)
            {
                document.visioImporter.context.getLogger().writeLog("Visio element width is negative (" + width + "), adjusting it to zero", LogLevel.WARNING);
                width = 0;
            }
            if (height < 0)
            {
                document.visioImporter.context.getLogger().writeLog("Visio Element height is negative (" + height + "), adjusting it to zero", LogLevel.WARNING);
                height = 0;
            }


            double pinX = pinXProperty.getNumericalValue();
            double pinY = pinYProperty.getNumericalValue();
            double locPinX = locPinXProperty.getNumericalValue();
            double locPinY = locPinYProperty.getNumericalValue();

            // Same origin rule as for unmatched shapes, added to the parent's offset so nested
            // shapes get page coordinates.
            double locX = pinX - locPinX;
            double locY = pinY - locPinY;
            leftXCoordinate = parentXCoordinate + locX;
            topYCoordinate = parentYCoordinate + locY;

            double rightXCoordinate = leftXCoordinate + width;
            double bottomYCoordinate = topYCoordinate + height;

            // Left overflow moves the whole box right while keeping its width. Example: left
            // -32710 with width 20 becomes left -32700 and right -32680.
            if (leftXCoordinate < DRAWING_AREA_X_LEFT_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element left side was outside of drawing area (" + leftXCoordinate + ")", LogLevel.WARNING);
                leftXCoordinate = DRAWING_AREA_X_LEFT_LIMIT;
                rightXCoordinate = leftXCoordinate + width;
            }
            // Right overflow shifts the box left by the excess while keeping the width. Example:
            // left 32690 with width 20 gives right 32710 and excess 10, so the box becomes 32680
            // to 32700. A box wider than the whole area is pinned at the left limit and ends up
            // shorter.
            if (rightXCoordinate > DRAWING_AREA_X_RIGHT_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element right side was outside of drawing area (" + rightXCoordinate + ")", LogLevel.WARNING);
                double difference = rightXCoordinate - DRAWING_AREA_X_RIGHT_LIMIT;
                rightXCoordinate = DRAWING_AREA_X_RIGHT_LIMIT;
                if (leftXCoordinate - difference < DRAWING_AREA_X_LEFT_LIMIT)
                {
                    leftXCoordinate = DRAWING_AREA_X_LEFT_LIMIT;
                }
                else
                {
                    leftXCoordinate = leftXCoordinate - difference;
                }
            }
            // Top overflow works the same way as left overflow, but along Y.
            if (topYCoordinate < DRAWING_AREA_Y_TOP_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element top was outside of drawing area (" + topYCoordinate + ")", LogLevel.WARNING);
                topYCoordinate = DRAWING_AREA_Y_TOP_LIMIT;
                bottomYCoordinate = topYCoordinate + height;
            }
            // Bottom overflow works the same way as right overflow: shift up by the excess, or pin
            // at the top limit if the box is taller than the area.
            if (bottomYCoordinate > DRAWING_AREA_Y_BOTTOM_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element bottom side was outside of drawing area (" + bottomYCoordinate + ")", LogLevel.WARNING);
                double difference = bottomYCoordinate - DRAWING_AREA_Y_BOTTOM_LIMIT;
                bottomYCoordinate = DRAWING_AREA_Y_BOTTOM_LIMIT;
                if (topYCoordinate - difference < DRAWING_AREA_Y_TOP_LIMIT)
                {
                    topYCoordinate = DRAWING_AREA_Y_TOP_LIMIT;
                }
                else
                {
                    topYCoordinate = topYCoordinate - difference;
                }
            }

            Dictionary<String, String> elementCreationProperties = new Dictionary<string, string>();
            // Width and height are recomputed from the clamped edges, so a box pinned at both
            // limits reports the reduced size.
            width = Math.Abs(rightXCoordinate - leftXCoordinate);
            height = Math.Abs(bottomYCoordinate - topYCoordinate);
            // The value is "x,y,width,height" in pixels. Y is the negated far edge, -(top +
            // height). Example with pixelsPerInch 100, left 1, top 2 and size 3 x 1:
            // "100,-300,300,100".
            elementCreationProperties.Add("InstanceGraphicalProperties", (Math.Round(leftXCoordinate * document.visioImporter.pixelsPerInch)) + "," + (-Math.Round((topYCoordinate + height) * document.visioImporter.pixelsPerInch)) + "," + (Math.Round(width * document.visioImporter.pixelsPerInch)) + "," + (Math.Round(height * document.visioImporter.pixelsPerInch)));
            elementCreationProperties.Add("ProcessLevel", "" + this.parentDiagram);
            // The identifier falls back to the cleaned name. Since elementName came from Replace,
            // id is never null after this point, only possibly empty.
            String id = matchingMappingRule.getIdentifier(expressionArguments);
            if (String.IsNullOrEmpty(id))
                id = elementName;
            bool useExisting = matchingMappingRule.getUseExisting(expressionArguments);
            // An empty identifier only produces a log entry; it forces the creation branch below
            // because the reuse test requires a non-empty id.
            if (string.IsNullOrEmpty(id) && useExisting)
                document.visioImporter.context.getLogger().writeLog("Identifier was found to be empty, and thus the element has to be created as new.", LogLevel.INFO);

            int elementId = 0;
            string elementIdAndInstance = null;
            // Reuse happens only when the id is non-empty, the rule allows reuse, and an element
            // with this id was already imported on any page. In that case a new instance of the
            // existing element is placed on this diagram.
            if (!string.IsNullOrEmpty(id) && useExisting != false && document.visioImporter.importedElements.ContainsKey(id))
            {
                document.visioImporter.context.getLogger().writeLog("Existing element found with identifier \"" + id + "\", creating an instance.", LogLevel.INFO);
                int existingElementId = document.visioImporter.importedElements[id];
                elementIdAndInstance = document.visioImporter.context.getModellingClient().createInstance(0, existingElementId, ModellingClient.parametersDictionaryToString(elementCreationProperties));
                // createInstance returns "elementId.instanceNumber". The element id is the part
                // before the first dot and is needed for setProperty below.
                elementId = int.Parse(elementIdAndInstance.Substring(0, elementIdAndInstance.IndexOf(".")));
            }
            else
            {
                // A new element is created on the diagram given by ProcessLevel. Its first
                // placement is recorded as instance ".0", matching the format returned by
                // createInstance.
                elementId = document.visioImporter.context.getModellingClient().createElement(0, matchingMappingRule.elementType, elementName, ModellingClient.parametersDictionaryToString(elementCreationProperties));
                elementIdAndInstance = elementId + ".0";
            }
            // Connectors look up this value to fill their From and To properties.
            createdElementsByShapeId.Add(shapeId, elementIdAndInstance);

            // Registration by identifier: the first element imported under an id keeps it. Later
            // shapes with the same id either become instances of it through the branch above, or,
            // when reuse is off, become separate elements that are not registered.
            if (id != "")
            {
                if (document.visioImporter.importedElements.ContainsKey(id))
                {
                    document.visioImporter.context.getLogger().writeLog("Element with identifier \"" + id + "\" has already been imported.", LogLevel.INFO);
                }
                else
                {
                    document.visioImporter.importedElements.Add(id, elementId);
                }
            }

            // Diagram-type rules also register the element as a diagram. A later page whose name
            // equals this id then uses the element as its parent in processPage.
            if (id != "" && matchingMappingRule.type == RuleType.Diagram)
            {
                if (document.visioImporter.importedDiagrams.ContainsKey(id))
                {
                    document.visioImporter.context.getLogger().writeLog("Diagram with identifier \"" + id + "\" has already been imported.", LogLevel.INFO);
                }
                else
                {
                    document.visioImporter.importedDiagrams.Add(id, elementId);
                }
            }

            // Set the rest of the visio element properties
            foreach (String key in matchingMappingRule.attributes.Keys)
            {
                // The name was already set at creation, so it is skipped. ToLower makes the skip
                // case-insensitive.
                if (key.ToLower() != "name")
                {
                    // Each remaining attribute is evaluated with the same shape arguments. A null
                    // result leaves that property untouched.
                    object value = document.visioImporter.context.getExpressionEngine().evaluateExpressionAsObject(matchingMappingRule.attributes[key], expressionArguments);
                    if (value != null)
                    {
                        // Properties are set on the element id, so for a reused element they apply
                        // to the shared element, not just to this instance.
                        document.visioImporter.context.getModellingClient().setProperty(0, elementId, key, value);
                    }
                }
            }


        }

        /*
          * 
          * Processes a Visio shape as a role element.
          * 
          */
        private void processRoleShape(XElement shapeNode, XElement masterShape, ElementMapping matchingMappingRule, Dictionary<String, Object> expressionArguments, double parentXCoordinate, double parentYCoordinate, out double leftXCoordinate, out double topYCoordinate )
        {
            // Same geometry as processElementShape, but no element is created here. The result is
            // an OrganizationItem that processPage imports after the whole role pass.
            String shapeId = VisioDocument.getMandatoryAttribute(shapeNode, "ID");
            String elementName = matchingMappingRule.getAttributeValue("name", expressionArguments).Replace("\n", "");

            // An early return below means no OrganizationItem is added for this shape, and
            // children fall back to the parent's origin.
            leftXCoordinate = parentXCoordinate;
            topYCoordinate = parentYCoordinate;

            PropertyValue pinXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "PinX");
            PropertyValue pinYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "PinY");
            PropertyValue locPinXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "LocPinX");
            PropertyValue locPinYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "LocPinY");
            PropertyValue widthProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "Width");
            PropertyValue heightProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "Height");

            if (pinXProperty == null)
                document.visioImporter.context.getLogger().writeLog("pinX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (pinYProperty == null)
                document.visioImporter.context.getLogger().writeLog("pinY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (locPinXProperty == null)
                document.visioImporter.context.getLogger().writeLog("locPinX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (locPinYProperty == null)
                document.visioImporter.context.getLogger().writeLog("locPinY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (widthProperty == null)
                document.visioImporter.context.getLogger().writeLog("width is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (heightProperty == null)
                document.visioImporter.context.getLogger().writeLog("height is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);

            // Any missing cell among pin, loc pin, width and height drops the role shape entirely.
            if (pinXProperty == null || pinYProperty == null || locPinXProperty == null || locPinYProperty == null || widthProperty == null || heightProperty == null)
                return;

            double width = widthProperty.getNumericalValue();
            double height = heightProperty.getNumericalValue();

            if (Math.Abs(width) < 0.0000001)
                document.visioImporter.context.getLogger().writeLog("Visio element width is near zero", LogLevel.INFO);
            if (Math.Abs(height) < 0.0000001)
                document.visioImporter.context.getLogger().writeLog("Visio Element height is near zero", LogLevel.INFO);


            // Negative sizes become zero, as in the element handler.
            if (width < 0)
            {
                document.visioImporter.context.getLogger().writeLog("Visio element width is negative (" + width + "), adjusting it to zero", LogLevel.WARNING);
                width = 0;
            }
            if (height < 0)
            {
                document.visioImporter.context.getLogger().writeLog("Visio Element height is negative (" + height + "), adjusting it to zero", LogLevel.WARNING);
                height = 0;
            }


            double pinX = pinXProperty.getNumericalValue();
            double pinY = pinYProperty.getNumericalValue();
            double locPinX = locPinXProperty.getNumericalValue();
            double locPinY = locPinYProperty.getNumericalValue();

            double locX = pinX - locPinX;
            double locY = pinY - locPinY;
            // The origin is the parent's offset plus PinX - LocPinX, as for other shapes.
            leftXCoordinate = parentXCoordinate + locX;
            topYCoordinate = parentYCoordinate + locY;

            double rightXCoordinate = leftXCoordinate + width;
            double bottomYCoordinate = topYCoordinate + height;

            // The clamping matches processElementShape: overflowing boxes are shifted back inside
            // while keeping their size, and pinned when they are larger than the whole area.
            if (leftXCoordinate < DRAWING_AREA_X_LEFT_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element left side was outside of drawing area (" + leftXCoordinate + ")", LogLevel.WARNING);
                leftXCoordinate = DRAWING_AREA_X_LEFT_LIMIT;
                rightXCoordinate = leftXCoordinate + width;
            }
            if (rightXCoordinate > DRAWING_AREA_X_RIGHT_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element right side was outside of drawing area (" + rightXCoordinate + ")", LogLevel.WARNING);
                double difference = rightXCoordinate - DRAWING_AREA_X_RIGHT_LIMIT;
                rightXCoordinate = DRAWING_AREA_X_RIGHT_LIMIT;
                if (leftXCoordinate - difference < DRAWING_AREA_X_LEFT_LIMIT)
                {
                    leftXCoordinate = DRAWING_AREA_X_LEFT_LIMIT;
                }
                else
                {
                    leftXCoordinate = leftXCoordinate - difference;
                }
            }
            if(topYCoordinate < DRAWING_AREA_Y_TOP_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element top was outside of drawing area (" + topYCoordinate + ")", LogLevel.WARNING);
                topYCoordinate = DRAWING_AREA_Y_TOP_LIMIT;
                bottomYCoordinate = topYCoordinate + height;
            }
            if (bottomYCoordinate > DRAWING_AREA_Y_BOTTOM_LIMIT)
            {
                document.visioImporter.context.getLogger().writeLog("Element bottom side was outside of drawing area (" + bottomYCoordinate + ")", LogLevel.WARNING);
                double difference = bottomYCoordinate - DRAWING_AREA_Y_BOTTOM_LIMIT;
                bottomYCoordinate = DRAWING_AREA_Y_BOTTOM_LIMIT;
                if (topYCoordinate - difference < DRAWING_AREA_Y_TOP_LIMIT)
                {
                    topYCoordinate = DRAWING_AREA_Y_TOP_LIMIT;
                }
                else
                {
                    topYCoordinate = topYCoordinate - difference;
                }
            }

            Dictionary<String, String> elementCreationProperties = new Dictionary<string, string>();
            width = Math.Abs(rightXCoordinate - leftXCoordinate);
            height = Math.Abs(bottomYCoordinate - topYCoordinate);
            // Same "x,y,width,height" pixel string with negated Y, stored in the item and used
            // when it is imported.
            elementCreationProperties.Add("InstanceGraphicalProperties", (Math.Round(leftXCoordinate * document.visioImporter.pixelsPerInch)) + "," + (-Math.Round((topYCoordinate + height) * document.visioImporter.pixelsPerInch)) + "," + (Math.Round(width * document.visioImporter.pixelsPerInch)) + "," + (Math.Round(height * document.visioImporter.pixelsPerInch)));
            elementCreationProperties.Add("ProcessLevel", "" + this.parentDiagram);
            // The identifier falls back to the cleaned role name, so roles with the same name on
            // different pages can resolve to one element.
            String id = matchingMappingRule.getIdentifier(expressionArguments);
            if (String.IsNullOrEmpty(id))
                id = elementName;
            bool useExisting = matchingMappingRule.getUseExisting(expressionArguments);
            if (string.IsNullOrEmpty(id) && useExisting == true)
                document.visioImporter.context.getLogger().writeLog("Identifier was found to be empty, and thus it cannot be used to compare elements.", LogLevel.INFO);

            OrganizationItem organizationItem;
            // Reuse needs a non-empty id, reuse allowed by the rule, and a match in
            // importedElements. The item is then built with the flag true and the existing element
            // id, and with no type or name.
            if (!string.IsNullOrEmpty(id) && useExisting != false && document.visioImporter.importedElements.ContainsKey(id))
            {
                
                int existingElementId = document.visioImporter.importedElements[id];
                organizationItem = new OrganizationItem(this, true, null, null, existingElementId, shapeId, id, elementCreationProperties);
            }
            else
            {
                // A new role carries the rule's element type and the name, with element id 0
                // because nothing exists yet.
                organizationItem = new OrganizationItem(this, false, matchingMappingRule.elementType, elementName, 0, shapeId, id, elementCreationProperties);
            }


            // Set the rest of the visio element properties
            foreach (String key in matchingMappingRule.attributes.Keys)
            {
                if (key.ToLower() != "name")
                {
                    object value = document.visioImporter.context.getExpressionEngine().evaluateExpressionAsObject(matchingMappingRule.attributes[key], expressionArguments);
                    if (value != null)
                    {
                        // OrganizationItem stores properties as strings, so any other value type
                        // raises an exception, which processShape wraps with the shape ID.
                        if (!(value is String))
                            throw new Exception("Attribute \"" + key + "\" value is not string");
                        organizationItem.addProperty(key, (String)value);
                    }
                }
            }

            // The item is only queued here. processPage sorts the whole list and imports it after
            // every shape has been visited.
            document.organizationItems.Add(organizationItem);

        }

        /*
         * 
         * Processes a Visio shape as a connector.
         * 
         */
        private void processConnectorShape(XElement shapeNode, XElement masterShape, ElementMapping matchingMappingRule, Dictionary<String, Object> expressionArguments, double parentXCoordinate, double parentYCoordinate, out double leftXCoordinate, out double topYCoordinate)
        {

            // The connector's own shape ID keys connectionsToShape, which holds the shapes its
            // ends are glued to.
            String shapeId = VisioDocument.getMandatoryAttribute(shapeNode, "ID");
          
            // Ensure that the connector has a name attribute defined
            String elementName = matchingMappingRule.getAttributeValue("name", expressionArguments).Replace("\n", "");

            // If an endpoint cell is missing, no connector is created and children use the
            // parent's origin.
            leftXCoordinate = parentXCoordinate;
            topYCoordinate = parentYCoordinate;

            PropertyValue beginXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "BeginX");
            PropertyValue beginYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "BeginY");
            PropertyValue endXProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "EndX");
            PropertyValue endYProperty = VisioDocument.getShapeProperty(masterShape, shapeNode, null, null, "EndY");

            if (beginXProperty == null)
                document.visioImporter.context.getLogger().writeLog("beginX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (beginYProperty == null)
                document.visioImporter.context.getLogger().writeLog("beginY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (endXProperty == null)
                document.visioImporter.context.getLogger().writeLog("endX is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);
            if (endYProperty == null)
                document.visioImporter.context.getLogger().writeLog("endY is missing (perhaps the shape is mapped to a wrong type of element, e.g. element vs. flow)", LogLevel.WARNING);

            // All four endpoint cells are required; a shape without them is likely a 2D shape
            // mapped by a Connector rule.
            if (beginXProperty == null || beginYProperty == null || endXProperty == null || endYProperty == null)
                return;

            double beginX = beginXProperty.getNumericalValue();
            double beginY = beginYProperty.getNumericalValue();
            double endX = endXProperty.getNumericalValue();
            double endY = endYProperty.getNumericalValue();

            Dictionary<String, String> elementCreationProperties = new Dictionary<string, string>();

            // Connector width and height
            double width = Math.Abs(endX - beginX);
            // Sizes are absolute, so the drawing direction does not matter. Example: begin (4, 1)
            // and end (2, 3) give width 2 and height 2.
            double height = Math.Abs(endY - beginY);

            // Connector global location
            leftXCoordinate = parentXCoordinate + (beginX < endX ? beginX : endX);
            // The box starts at the smaller endpoint coordinate on each axis; with the example
            // above, left is parent + 2 and top is parent + 1. Unlike element shapes, connectors
            // are not clamped to the drawing area.
            topYCoordinate = parentYCoordinate + (beginY < endY ? beginY : endY);

            // Same pixel string format as for elements: x, negated far Y edge, width, height.
            elementCreationProperties.Add("InstanceGraphicalProperties", (Math.Round(leftXCoordinate * document.visioImporter.pixelsPerInch)) + "," + (-Math.Round((topYCoordinate + height) * document.visioImporter.pixelsPerInch)) + "," + (Math.Round(width * document.visioImporter.pixelsPerInch)) + "," + (Math.Round(height * document.visioImporter.pixelsPerInch)));

            // Connector parent diagram
            elementCreationProperties.Add("ProcessLevel", "" + this.parentDiagram);

            // Connected shapes
            if (connectionsToShape.ContainsKey(shapeId) && connectionsToShape[shapeId].ContainsKey("BeginX"))
            {
                // The shape glued to the connector's BeginX cell is its start.
                String beginShapeId = connectionsToShape[shapeId]["BeginX"];
                String fromElementIdAndInstance = null;
                // TryGetValue leaves the string null when the glued shape created no element, for
                // example a role or a shape that failed its geometry checks.
                createdElementsByShapeId.TryGetValue(beginShapeId, out fromElementIdAndInstance);
                // An unresolved start is only logged; the connector is still created without a
                // From property.
                if (fromElementIdAndInstance == null)
                {
                    document.visioImporter.context.getLogger().writeLog("Connector is connected to an element which is not imported (connector start)", LogLevel.INFO);
                }
                else
                {
                    // From takes the "elementId.instance" form, so the connector attaches to the
                    // specific placed instance.
                    elementCreationProperties.Add("From", fromElementIdAndInstance);
                }
            }
            // Try to find connections to shape on the master shape
            else if (shapeNode.Parent != null // The parent of the element (i.e. <Shapes> element)
                && shapeNode.Parent.Parent != null // The parent of the container (i.e. <Shape> element)
                && shapeNode.Parent.Parent.Name.LocalName == "Shape")
            {
                /* Example XML:
                  <Shapes>
                  <Shape>
                   <Shapes>
                    <Shape ID="19" NameU="Connector.47">
                     <Text>
                      from
                     </Text>
                     <XForm1D>
                      <BeginX F="Sheet.17!PinX"/>
                      <BeginY F="Sheet.17!PinY"/>
                      <EndX F="Width*0.5"/>
                      <EndY F="Height*0.52294"/>
                     </XForm1D>
                    </Shape>
                   </Shapes>
                  </Shape> <-- shapeNode.Parent.Parent
                 ...
                */
                String parentShapeId = VisioDocument.getMandatoryAttribute(shapeNode.Parent.Parent, "ID");
                // Without a Connect record, a connector nested in a group starts at the enclosing
                // group shape, if that shape created an element.
                String fromElementIdAndInstance = null;
                createdElementsByShapeId.TryGetValue(parentShapeId, out fromElementIdAndInstance);
                // Nothing is logged when the group created no element.
                if (!string.IsNullOrEmpty(fromElementIdAndInstance))
                    elementCreationProperties.Add("From", fromElementIdAndInstance);
            }

            // The end is resolved the same way as the start, from the shape glued to EndX.
            if (connectionsToShape.ContainsKey(shapeId) && connectionsToShape[shapeId].ContainsKey("EndX"))
            {
                String endShapeId = connectionsToShape[shapeId]["EndX"];
                String toElementIdAndInstance = null;
                createdElementsByShapeId.TryGetValue(endShapeId, out toElementIdAndInstance);
                // An empty stored value counts as unresolved here, as well as a missing one.
                if (string.IsNullOrEmpty(toElementIdAndInstance))
                {
                    document.visioImporter.context.getLogger().writeLog("Connector is connected to an element which is not imported (connector end)", LogLevel.INFO);
                }
                else
                {
                    elementCreationProperties.Add("To", toElementIdAndInstance);
                }
            }
            // Try to find connections to shape on the master shape
            else if (shapeNode.Parent != null // The parent of the element (i.e. <Shapes> element)
                && shapeNode.Parent.Parent != null) // The parent of the container (i.e. <Shape> element)
            {
                // Example: <Cell N="Relationships" F="DEPENDSON(6,Sheet.767!Controlled_x0020_flow) + CONCAT(DOUBLE(&quot;0x1B 0c &quot;),THESEUS(&quot;Q.cpString&quot;,&quot;&quot;,&quot;&quot;,&quot;Path_x0020_=#&quot;,&quot;&quot;))"/>
                XElement relationshipTag = shapeNode.Parent.Parent.XPathSelectElement("visio:Cell[@N='Relationships']", document.namespaceManager);
                // Stays null when the cell or its F attribute is missing, which skips the text
                // parsing below.
                String relationshipTagValue = null;
                if (relationshipTag != null)
                {
                    XAttribute fAttribute = relationshipTag.Attribute("F");
                    if (fAttribute != null)
                    {
                        relationshipTagValue = fAttribute.Value;
                    }
                }
                if (relationshipTagValue != null && relationshipTagValue != "")
                {
                    // The target shape ID is the text between this prefix and the next "!". With
                    // the sample formula in the comment above, "DEPENDSON(6,Sheet.767!..." yields
                    // "767". Only the first occurrence of the prefix is used.
                    String toExpressionBegin = "DEPENDSON(6,Sheet.";
                    String toExpressionEnd = "!";
                    int expressionBeginIndex = relationshipTagValue.IndexOf(toExpressionBegin);
                    if (expressionBeginIndex != -1)
                    {
                        // The search for "!" starts after the prefix, so an earlier "!" in the
                        // formula cannot end the match.
                        int expressionEndIndex = relationshipTagValue.IndexOf(toExpressionEnd, expressionBeginIndex + toExpressionBegin.Length);
                        if (expressionEndIndex != -1)
                        {
                            // The ID is taken between the two indexes, skipping the prefix length
                            // itself.
                            String endShapeId = relationshipTagValue.Substring(expressionBeginIndex + toExpressionBegin.Length, expressionEndIndex - (expressionBeginIndex + toExpressionBegin.Length));
                            String toElementIdAndInstance = null;
                            createdElementsByShapeId.TryGetValue(endShapeId, out toElementIdAndInstance);
                            // To is set only when that sheet created an element; otherwise the
                            // connector has no end.
                            if (!string.IsNullOrEmpty(toElementIdAndInstance))
                                elementCreationProperties.Add("To", toElementIdAndInstance);
                        }
                    }
                }
            }

            // Disable connector path optimizing 
            elementCreationProperties.Add("OptimizeRoute", "False");

            // Create connector element
            int elementId = document.visioImporter.context.getModellingClient().createElement(0, matchingMappingRule.elementType, elementName,  ModellingClient.parametersDictionaryToString(elementCreationProperties));

            // Connector route properties
            IEnumerable<XElement> lineToElements = shapeNode.XPathSelectElements("visio:Section[@N='Geometry']/visio:Row[@T='LineTo' and (@Del='0' or not(boolean(@Del)))]", document.namespaceManager);
                /* Elements are of teh form:
                 <Row T="MoveTo" IX="1">
                    <Cell N="X" V="6.0005128693115"/>
                    <Cell N="Y" V="0"/>
                  </Row>
                 */

            if (lineToElements.Count() > 0)
            {
                // The route is rebuilt only when the geometry has LineTo rows that are not deleted
                // (Del absent or "0"). The client's current FlowPoints, returned as a
                // two-dimensional object array, is the starting point.
                ConnectorPath origPath = new ConnectorPath((Object[,])document.visioImporter.context.getModellingClient().getProperty(0, elementId, "FlowPoints"));
                // Remove the diagram paths that the importer added when importing the shape
                ConnectorPath path = new ConnectorPath();
                // The rebuilt path keeps the leading points that belong to other diagrams,
                // replaces this diagram's points with the Visio route, and then appends the
                // remaining points after this diagram's run.
                int pos = 0;
                // Copies points until the first one on parentDiagram. If none is on this diagram,
                // all points are copied and the Visio route is appended at the end.
                while (origPath.Count() > pos && origPath.Get(pos).diagram != parentDiagram)
                {
                    path.Add(origPath.Get(pos));
                    pos++;
                }

                // The first point is the connector's begin in page coordinates, converted to
                // pixels with Y negated. Example with pixelsPerInch 100, parent (0, 0) and begin
                // (1, 2): (100, -200).
                path.Add(new ConnectionPoint((int)Math.Round((parentXCoordinate + beginX) * document.visioImporter.pixelsPerInch), -(int)Math.Round((parentYCoordinate + beginY) * document.visioImporter.pixelsPerInch), parentDiagram));

                // Missing MoveTo cells default to 0, so LineTo values are then used as plain
                // offsets from the begin point.
                double moveToX = 0;
                double moveToY = 0;
                // Only the first MoveTo row's X is used. InvariantCulture means "6.0005" is read
                // with a dot as the decimal separator on any locale.
                XElement moveToXElement = shapeNode.XPathSelectElements("visio:Section[@N='Geometry']/visio:Row[@T='MoveTo']/visio:Cell[@N='X']", document.namespaceManager).FirstOrDefault();
                if (moveToXElement != null)
                    moveToX = double.Parse(moveToXElement.Attribute("V").Value, CultureInfo.InvariantCulture);
                XElement moveToYElement = shapeNode.XPathSelectElements("visio:Section[@N='Geometry']/visio:Row[@T='MoveTo']/visio:Cell[@N='Y']", document.namespaceManager).FirstOrDefault();
                if (moveToYElement != null)
                    moveToY = double.Parse(moveToYElement.Attribute("V").Value, CultureInfo.InvariantCulture);
                /*
                 * LineTo points are offset by the defined moveTo position of the shape. These are stored in X and Y.
                 * In addition this shape is found in a master shape that may have its child shape offset by the location pin position, which 
                 * we take into consideration here.
                 * 
                 */
                foreach (XElement lineToElement in lineToElements)
                {

                    // A LineTo row with no X cell, or an empty value, is treated as 0; the same
                    // applies to Y below.
                    XElement lineToXElement = lineToElement.XPathSelectElement("visio:Cell[@N='X']", document.namespaceManager);
                    String lineToXString = null;
                    if (lineToXElement != null)
                        lineToXString = lineToXElement.Attribute("V").Value;
                    if (string.IsNullOrEmpty(lineToXString))
                        lineToXString = "0";

                    XElement lineToYElement = lineToElement.XPathSelectElement("visio:Cell[@N='Y']", document.namespaceManager);
                    String lineToYString = null;
                    if (lineToYElement != null)
                        lineToYString = lineToYElement.Attribute("V").Value;
                    if (string.IsNullOrEmpty(lineToYString))
                        lineToYString = "0";

                    // Each LineTo point is (lineTo - moveTo) added to the begin point in page
                    // coordinates, then scaled with Y negated. Example with pixelsPerInch 100,
                    // parent 0, begin X 1, moveTo X 0 and lineTo X 3: (3 + 1 - 0) * 100 = 400.
                    path.Add(new ConnectionPoint((int)Math.Round(((double.Parse(lineToXString, CultureInfo.InvariantCulture) + (parentXCoordinate + beginX) - moveToX) * document.visioImporter.pixelsPerInch)), -(int)Math.Round(((double.Parse(lineToYString, CultureInfo.InvariantCulture) + (parentYCoordinate + beginY) - moveToY) * document.visioImporter.pixelsPerInch)), parentDiagram));
         
                }
                // Continue to add the rest of the connector points created by the importer (will be addded when importing the shapes with the connectors)
                while (origPath.Count() > pos && origPath.Get(pos).diagram == parentDiagram)
                {
                    // Skips the client's old points for this diagram, which the Visio route has
                    // replaced.
                    pos++;
                }
                while (origPath.Count() > pos)
                {
                    // The points for later diagrams are appended unchanged, keeping their order.
                    path.Add(origPath.Get(pos));
                    pos++;
                }

                // The three clean-up steps run in this order: duplicates are dropped first, then
                // collinear middle points, then one-pixel differences are evened out.
                path.RemoveSameConsecutiveConnectionPoints();
                path.RemoveConnectionPointsInSameLine();
                path.SmoothOnePixesDifference();

                // When the cleaned path equals what the client already has, the connector is left
                // as it is.
                if (!path.Equals(origPath))
                {
                    // The bounding box is recomputed from this diagram's points. When it differs
                    // from the creation box, the connector is deleted and created again with the
                    // new box, because the box is only passed at creation. elementId then refers
                    // to the new element.
                    String boundaries = path.getConnectorBoundariesInDiagram(parentDiagram);
                    if (!string.IsNullOrEmpty(boundaries) && elementCreationProperties["InstanceGraphicalProperties"] != boundaries)
                    {
                        elementCreationProperties.Remove("InstanceGraphicalProperties");
                        elementCreationProperties.Add("InstanceGraphicalProperties", boundaries); 
                        document.visioImporter.context.getModellingClient().deleteElement(0, elementId, "");
                        elementId = document.visioImporter.context.getModellingClient().createElement(0, matchingMappingRule.elementType, elementName,  ModellingClient.parametersDictionaryToString(elementCreationProperties));
                    }
                    // Each pair from CONNECTOR_ADJUSTMENTS is tried in turn, and the first path
                    // the client accepts ends the loop.
                    for (int i = 0; i < CONNECTOR_ADJUSTMENTS.Length / 2; i++)
                    {
                        // The path is shifted by the current pair before it is written; pair 0
                        // writes it unshifted.
                        if (setConnectorPath(path.Offset(CONNECTOR_ADJUSTMENTS[i, 0], CONNECTOR_ADJUSTMENTS[i, 1]), elementId))
                        {
                            break;
                        }
                        else
                        {
                            // A rejected write leaves the element with altered points, so it is
                            // replaced by a freshly created one before the next attempt. elementId
                            // changes each time.
                            document.visioImporter.context.getModellingClient().deleteElement(0, elementId, "");
                            elementId = document.visioImporter.context.getModellingClient().createElement(0, matchingMappingRule.elementType, elementName,  ModellingClient.parametersDictionaryToString(elementCreationProperties));
                            // After the fifth rejection, the unshifted path is written to the last
                            // fresh element without checking the result.
                            if (i == CONNECTOR_ADJUSTMENTS.Length / 2 - 1)
                                setConnectorPath(path, elementId);
                        }
                    }
                }
            }

            // Set the rest of the visio element properties
            foreach (String key in matchingMappingRule.attributes.Keys)
            {
                // Attributes are set on the final elementId, after any delete and re-create above,
                // so they land on the connector that remains.
                if (key.ToLower() != "name")
                {
                    object value = document.visioImporter.context.getExpressionEngine().evaluateExpressionAsObject(matchingMappingRule.attributes[key], expressionArguments);
                    if (value != null)
                    {
                        document.visioImporter.context.getModellingClient().setProperty(0, elementId, key, value);
                    }
                }
            }
        }



        /*
         * Modelling server has a defect that causes it's calculation for the "from" connector path to add a point with value "0,0",
         * if the from element is the first element of this path. Due to this defect, this method is used to try setting the connector
         * path with either a difference with the point (0,0) being or not being included. 
         */
        private bool setConnectorPath(ConnectorPath connectorPath, int elementId)
        {
            // Writes the points and reads them back, so the check compares what the client
            // actually stored with what was sent.
            document.visioImporter.context.getModellingClient().setProperty(0, elementId, "FlowPoints", connectorPath.toArray());
            ConnectorPath appliedConnectorPath = new ConnectorPath((Object[,])document.visioImporter.context.getModellingClient().getProperty(0, elementId, "FlowPoints"));
            // Success means the same number of points, or exactly one extra point when
            // differenceInConnectorBeginning reports it at the start of this diagram's part of the
            // path.
            return (appliedConnectorPath.Count() == connectorPath.Count()
                                || (appliedConnectorPath.Count() == connectorPath.Count() + 1 && appliedConnectorPath.differenceInConnectorBeginning(parentDiagram)));
        }

        /*
         * 
         * Creates a diagram element with the name of the visio file page and using the 
         * diagram-element-id and y-coordinate setting of the importer.
         * 
         */
        private int createNewDiagram(String diagramName)
        {
            // Each new diagram is 150 x 60 at x 0 and at the importer's running Y. Example: with
            // the counter at 0 the box is "0,0,150,60", and the next diagram gets Y 100.
            Dictionary<String, String> creationProperties = new Dictionary<string, string>();
            creationProperties.Add("InstanceGraphicalProperties", "0," + document.visioImporter.createdDiagramYCoordinate + ",150,60");
            // Advancing the shared counter by 100 keeps diagrams from successive pages from being
            // placed on top of each other.
            document.visioImporter.createdDiagramYCoordinate += 100;
            // ProcessLevel 0 places the diagram at the top level rather than inside another
            // diagram.
            creationProperties.Add("ProcessLevel", "0");
            document.visioImporter.context.getLogger().writeLog("Creating diagram for page \"" + diagramName + "\"", LogLevel.INFO);
            // The returned id becomes parentDiagram. It is not added to importedDiagrams here.
            return document.visioImporter.context.getModellingClient().createElement(0, document.visioImporter.diagramElementType, diagramName, ModellingClient.parametersDictionaryToString(creationProperties));
        }
    }
}

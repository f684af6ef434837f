using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.Linq;


namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// Class is used for processing Visio VSDX documents
    /// </summary>
    public class VisioDocument : IDisposable
    {
        /// <summary>
        /// Namespace constants for Microsoft Visio
        /// </summary>
        public static XNamespace VISIO_NAMESPACE = "http://schemas.microsoft.com/office/visio/2012/main";
        /// <summary>
        /// The relationship type URIs below are matched against the package's relationship types,
        /// so they must equal the type strings written in the file exactly.
        /// </summary>
        public static string VISIO_DOCUMENT_NAMESPACE = "http://schemas.microsoft.com/visio/2010/relationships/document";
        public static string VISIO_PAGES_NAMESPACE = "http://schemas.microsoft.com/visio/2010/relationships/pages";
        public static string VISIO_MASTERS_NAMESPACE = "http://schemas.microsoft.com/visio/2010/relationships/masters";

        /// <summary>
        /// The package reads from this stream, so the stream must stay open until the package has
        /// been closed in Dispose.
        /// </summary>
        private MemoryStream documentStream;
        private Package package;
        public VisioImporter visioImporter;
        public XmlNamespaceManager namespaceManager;

        // Collection for master shapes indexed by master id. For the cases where master shape is defined using more than 1 level of shapes (grouping of simple shapes for example)
        public Dictionary<string, Dictionary<string, XElement>> masterShapes = new Dictionary<string, Dictionary<string, XElement>>();

        // Collection for master elements indexed by master id
        public Dictionary<string, XElement> masterElements = new Dictionary<string, XElement>();

        // Collection for Visio pages indexed by page relationship id
        private Dictionary<string, VisioPage> pages = new Dictionary<string, VisioPage>();

        // This variable is only used when SELVANO DataFiller is used for updating styles. DataFiller is not able to update styles if
        // element has been moved already, because object's shape change is reflected alredy to database object without Client's
        // knowledge. So after the model has been restructured, this variable is used to fill missing attributes/styles.
        public List<OrganizationItem> organizationItems = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="documentData">Visio file as byte array</param>
        /// <param name="visioImporter">Reference to VisioImporter</param>
        public VisioDocument(byte[] documentData, VisioImporter visioImporter)
        {
            this.documentStream = new MemoryStream(documentData);
            // The package is opened read-only, so nothing is ever written back into the Visio
            // file.
            this.package = Package.Open(this.documentStream, FileMode.Open, FileAccess.Read);
            this.visioImporter = visioImporter;
            this.namespaceManager = new XmlNamespaceManager(new NameTable());
            // The "visio" prefix registered here is the one XPath queries through this manager
            // must use.
            this.namespaceManager.AddNamespace("visio", VISIO_NAMESPACE.ToString());
        }

        /// <summary>
        /// Processes VSDX document
        /// </summary>
        public void processDocument()
        {
            // Get visio package part
            PackagePart visioPart = getPackagePart(VISIO_DOCUMENT_NAMESPACE);

            // Get pages package
            PackagePart pagesPart = getPackagePart(visioPart, VISIO_PAGES_NAMESPACE);
            // If the document has no pages or masters relationship, the part is null and this call
            // throws.
            XDocument pagesXML = getXMLFromPart(pagesPart);

            // Get master package
            PackagePart mastersPart = getPackagePart(visioPart, VISIO_MASTERS_NAMESPACE);
            XDocument mastersXML = getXMLFromPart(mastersPart);

            // Extract master names (file names) using master relationIDs
            Dictionary<string, PackagePart> masterParts = new Dictionary<string, PackagePart>();
            PackageRelationshipCollection masterRelationships = mastersPart.GetRelationships();
            var relationshipEnumerator = masterRelationships.GetEnumerator();
            relationshipEnumerator.Reset();
            while (relationshipEnumerator.MoveNext())
            {
                var current = relationshipEnumerator.Current;
                if (current != null)
                {
                    var uri = PackUriHelper.ResolvePartUri(mastersPart.Uri, current.TargetUri);
                    // Entries are keyed by relationship id so that each Master element's Rel
                    // attribute can look up its part. A duplicate id throws.
                    masterParts.Add(relationshipEnumerator.Current.Id, package.GetPart(uri));
                }
            }

            // Process masters
            var masterEnumerator = mastersXML.Root.Elements(VISIO_NAMESPACE + "Master").GetEnumerator();
            while (masterEnumerator.MoveNext())
            {
                string masterId = getMandatoryAttribute(masterEnumerator.Current, "ID");
                // The first attribute of the first Rel element is taken as the relationship id. A
                // master without a Rel element throws a NullReferenceException.
                string masterRelId = masterEnumerator.Current.Elements(VISIO_NAMESPACE + "Rel").FirstOrDefault().FirstAttribute.Value;

                // If the Rel id has no matching relationship, the indexer throws
                // KeyNotFoundException.
                XDocument masterXML = getXMLFromPart(masterParts[masterRelId]);

                // A master ID that appears twice throws on Add, which stops the whole document.
                masterElements.Add(masterId, masterEnumerator.Current);
                masterShapes.Add(masterId, new Dictionary<string, XElement>());

                XElement masterShape = masterXML.Root.Elements(VISIO_NAMESPACE + "Shapes").Elements(VISIO_NAMESPACE + "Shape").FirstOrDefault();
                // The top shape is stored under "Master"+id, and its nested shapes under
                // "MasterShape"+shape id, so both kinds of key can live in one dictionary.
                masterShapes[masterId].Add("Master" + masterId, masterShape);
                // Masters must all be read before any page is processed, because shapes on a page
                // look up their master here.
                this.processMasterShape(masterShape, masterId);
            }

            // Extract page names (file names) using page id's
            masterRelationships = pagesPart.GetRelationships();
            relationshipEnumerator = masterRelationships.GetEnumerator();
            relationshipEnumerator.Reset();
            while (relationshipEnumerator.MoveNext())
            {
                var current = relationshipEnumerator.Current;
                if (current != null)
                {
                    var uri = PackUriHelper.ResolvePartUri(pagesPart.Uri, current.TargetUri);
                    // Pages are only built here; they are processed later in the order of the Page
                    // elements, not the order of the relationships.
                    pages.Add(relationshipEnumerator.Current.Id, new VisioPage(this, package.GetPart(uri)));
                }
            }

            // Process pages sequentially
            var pageEnumerator = pagesXML.Root.Elements(VISIO_NAMESPACE + "Page").GetEnumerator();
            while (pageEnumerator.MoveNext())
            {
                string pageName = getMandatoryAttribute(pageEnumerator.Current, "Name");
                string pageRelId = pageEnumerator.Current.Elements(VISIO_NAMESPACE + "Rel").FirstOrDefault().FirstAttribute.Value;

                try
                {
                    // An unknown relationship id throws KeyNotFoundException, which is then
                    // wrapped with the page name.
                    pages[pageRelId].processPage(pageName);
                }
                catch (Exception e)
                {
                    // The first failing page stops the document, and any pages after it are not
                    // processed.
                    throw new System.Exception("Error occurred when processing page \"" + pageName + "\"", e);
                }

            }
        }

        /// <summary>
        /// Function for processing master shapes (external diagrams) recursively
        /// </summary>
        /// <param name="masterShape">Master shape as XML</param>
        /// <param name="masterId">Id of the master shape</param>
        private void processMasterShape(XElement masterShape, string masterId)
        {
            var subShapes = masterShape.Elements(VISIO_NAMESPACE + "Shapes").Elements(VISIO_NAMESPACE + "Shape");
            foreach (var subShape in subShapes)
            {
                string subMasterShapeId = getMandatoryAttribute(subShape, "ID");
                // Shape IDs are only unique within one master, so a repeated ID anywhere in the
                // nested tree throws on Add.
                this.masterShapes[masterId].Add("MasterShape" + subMasterShapeId, subShape);
                // The recursion goes through every level of grouping; its depth is the nesting
                // depth of the master.
                this.processMasterShape(subShape, masterId);
            }
        }

        /// <summary>
        /// Function for fetching shape property from XML element. If shape has master shape defined, search for value is done at master shape's
        /// corresponding segment if the property is not found from the shape.
        /// </summary>
        /// <param name="masterShape">Shape's master shape as XML element (can be null)</param>
        /// <param name="shape">Shape as XML element</param>
        /// <param name="section">Name of shape's parent section in export file</param>
        /// <param name="row">Name of shape's parent row in export file</param>
        /// <param name="cell">Name of the cell element in export file</param>
        /// <param name="defaultValue">Value that is returned if the property is not found in masters or shape</param>
        /// <returns>PropertyValue object containing the value and the unit of the property. If searched element is not found, default value is returned.</returns>
        public static PropertyValue getShapeProperty(XElement masterShape, XElement shape, string section, string row, string cell, PropertyValue defaultValue = null)
        {
            // Variable to hold Section/Row/Cell element
            XElement element = null;

            // Search section, returns shape if section name is not defined
            if (String.IsNullOrWhiteSpace(section))
            {
                // With no section, the search looks for rows or cells straight under the shape
                // element.
                element = shape;
            }
            else
            {
                // Find section from the shape
                foreach (var shapeSection in shape.Elements(VISIO_NAMESPACE + "Section"))
                {
                    if (getMandatoryAttribute(shapeSection, "N") == section)
                    {
                        element = shapeSection;
                        break;
                    }
                }

                // if section wasn't found from the shape and it has master shape, find corresponding section from master shape
                if (element == null)
                {
                    if (masterShape != null)
                    {
                        // Passing null as the master makes the lookup go at most one level, from
                        // shape to master, and never further.
                        return getShapeProperty(null, masterShape, section, row, cell, defaultValue);
                    }
                    else return defaultValue;
                }
            }

            // Search Row
            if (String.IsNullOrWhiteSpace(row))
            {
                // With no row, the search starts again from the shape and not from the section
                // already found, so cells are read directly under the shape.
                element = shape;
            }
            else
            {
                // Find row from the shape
                foreach (var shapeRow in element.Elements(VISIO_NAMESPACE + "Row"))
                {
                    if (getMandatoryAttribute(shapeRow, "N") == row)
                    {
                        element = shapeRow;
                        break;
                    }
                }

                // if row wasn't found from the shape and it has master shape, find corresponding section from master shape
                if (element == null)
                {
                    if (masterShape != null)
                    {
                        // The section is passed as null here, so the master is searched for the
                        // row straight under its shape and not inside the section.
                        return getShapeProperty(null, masterShape, null, row, cell, defaultValue);
                    }
                    else return defaultValue;
                }
            }

            // find property's value from the shape's corresponding section and row
            foreach (var shapeSectionRowCell in element.Elements(VISIO_NAMESPACE + "Cell"))
            {
                if (getMandatoryAttribute(shapeSectionRowCell, "N") == cell)
                {
                    // A cell with no V attribute carries its value as element text, for example a
                    // formula result stored as content.
                    if (shapeSectionRowCell.Attribute("V") == null)
                    {
                        return new PropertyValue(shapeSectionRowCell.Value, getOptionalAttribute(shapeSectionRowCell, "U", ""));
                    }
                    else
                    {
                        // V is known to exist in this branch, so the default passed here is never
                        // used.
                        return new PropertyValue(getOptionalAttribute(shapeSectionRowCell, "V", defaultValue == null ? null : defaultValue.getStringValue()), getOptionalAttribute(shapeSectionRowCell, "U", ""));
                    }
                }
            }

            // if value wasn't found from the corresponding shape's section and row, search it from the master shape's corresponding section and row
            if (masterShape == null)
            {
                return defaultValue;
            }
            // The cell was not on the shape, so the same section, row and cell path is tried on
            // the master.
            return getShapeProperty(null, masterShape, section, row, cell, defaultValue);
        }

        /// <summary>
        /// Function for fetching mandatory attribute of shape/cell XML element.
        /// </summary>
        /// <param name="shapeNode">Shape XML element</param>
        /// <param name="attribute">Name of requested attribute</param>
        /// <returns>String representation of attribute's value. Throws an exception of attribute was not found.</returns>
        public static string getMandatoryAttribute(XElement shapeNode, string attribute)
        {
            // A null element gives null rather than an exception, so callers have to handle null
            // even for a mandatory attribute.
            if (shapeNode == null) return null;
            XAttribute attributeNode = shapeNode.Attribute(attribute);
            if (attributeNode == null)
                throw new Exception("Attribute \"" + attribute + "\" was not found.");
            return attributeNode.Value;
        }

        /// <summary>
        /// Function for fetching optional attribute of shape/cell XML element.
        /// </summary>
        /// <param name="shapeNode">Shape XML element</param>
        /// <param name="attribute">Name of requested attribute</param>
        /// <param name="defaultValue">Value that is returned if attribute is not found</param>
        /// <returns>String representation of attribute's value. Returns default value if not found.</returns>
        public static string getOptionalAttribute(XElement shapeNode, string attribute, string defaultValue)
        {
            // A null element gives null, not defaultValue.
            if (shapeNode == null) return null;
            XAttribute attributeNode = shapeNode.Attribute(attribute);
            if (attributeNode == null)
                return defaultValue;
            return attributeNode.Value;
        }

        /// <summary>
        /// Gets specific part of Visio package
        /// </summary>
        /// <param name="relationship">Name of the part of the package</param>
        /// <returns>PackagePart object of the requested package part. null if not found.</returns>
        private PackagePart getPackagePart(string relationship)
        {
            PackageRelationship packageRelationship = package.GetRelationshipsByType(relationship).FirstOrDefault();
            PackagePart packagePart = null;

            // Get page's XML file object
            if (packageRelationship != null)
            {
                // Relationships at package level are resolved from the package root "/".
                Uri pagesUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), packageRelationship.TargetUri);
                packagePart = package.GetPart(pagesUri);
            }
            return packagePart;
        }

        /// <summary>
        /// Gets specific part of Visio package
        /// </summary>
        /// <param name="sourcePart">Package part that sub part will be fetched from</param>
        /// <param name="relationship">Name of the part of the package</param>
        /// <returns>PackagePart object of the requested package part. null if not found.</returns>
        private PackagePart getPackagePart(PackagePart sourcePart, string relationship)
        {
            PackageRelationship packageRelationship = sourcePart.GetRelationshipsByType(relationship).FirstOrDefault();
            PackagePart packagePart = null;

            // Get page's XML file object
            if (packageRelationship != null)
            {
                Uri pagesUri = PackUriHelper.ResolvePartUri(sourcePart.Uri, packageRelationship.TargetUri);
                packagePart = package.GetPart(pagesUri);
            }
            return packagePart;
        }

        /// <summary>
        /// Gets an XML element for a spesific package part
        /// </summary>
        /// <param name="packagePart">Package part for XML extraction</param>
        /// <returns>XML document</returns>
        public static XDocument getXMLFromPart(PackagePart packagePart)
        {
            // Read the Xml document from the part's stream.
            // The part stream is not disposed here; it is released when the package is closed.
            return XDocument.Load(packagePart.GetStream());
        }

        /// <summary>
        /// Used for cleaning the memory
        /// </summary>
        public void Dispose()
        {
            // The package has to be closed before the stream that backs it.
            this.package.Close();
            this.documentStream.Close();
            this.documentStream.Dispose();
        }
    }
}

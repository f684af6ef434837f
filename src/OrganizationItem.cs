using SELVANO.SELVANOSuite.AcceleratorTools;
using System;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// Class to handle organization tree structure definition
    /// </summary>
    public class OrganizationItem : IComparable<OrganizationItem>
    {
        VisioPage page;
        bool createInstance;
        String typeName;
        int elementId;
        String instanceId;
        String elementName;
        String shapeId;
        String identifier;
        Dictionary<String, String> parameters = null;
        Dictionary<String, String> properties = new Dictionary<String, String>();

        int yCoordinate;

        /// <summary>
        /// Creates a new instance of ogranization item
        /// </summary>
        /// <param name="page">Page to import items</param>
        /// <param name="createInstance">Should the new instance be created</param>
        /// <param name="typeName">Type name of element to create</param>
        /// <param name="elementName">Name of element if new element. Else null.</param>
        /// <param name="elementId">Id of element definition</param>
        /// <param name="shapeId">Identifier to visio shape</param>
        /// <param name="identifier">Define a custom identifier, if needed</param>
        /// <param name="parameters">Name/value collection for parameters to new element/instance</param>
        public OrganizationItem(VisioPage page, bool createInstance, String typeName, String elementName, int elementId, string shapeId, String identifier, Dictionary<String, String> parameters)
        {
            this.page = page;
            this.createInstance = createInstance;
            this.typeName = typeName;
            this.elementName = elementName;
            this.elementId = elementId;
            this.shapeId = shapeId;
            this.identifier = identifier;
            this.parameters = parameters;
            // InstanceGraphicalProperties must be present and be comma-separated, with y as the
            // second field. For example, "10,250,80,40" gives yCoordinate 250. The items are
            // sorted by this value.
            string location = this.parameters["InstanceGraphicalProperties"];
            location = location.Substring(location.IndexOf(",") + 1);
            location = location.Substring(0, location.IndexOf(","));
            this.yCoordinate = int.Parse(location);
        }


        /// <summary>
        /// Definition for compare function
        /// </summary>
        /// <param name="other">Organization item to compare</param>
        /// <returns></returns>
        public int CompareTo(OrganizationItem other)
        {
            // Return difference between top location of boxes
            return this.yCoordinate - other.getYCoordinate();
        }

        /// <summary>
        /// Add additional property values that will be written to element/instance after creation
        /// </summary>
        /// <param name="name">Name of field</param>
        /// <param name="value">Value to write</param>
        public void addProperty(string name, string value)
        {
            this.properties.Add(name, value);
        }

        /// <summary>
        /// Import function
        /// </summary>
        public void import()
        {
            if (this.createInstance)
            {
                // The instance id is read as "element.instance". Its prefix becomes elementId, so
                // properties are written to the element.
                page.document.visioImporter.context.getLogger().writeLog("Existing element found with identifier \"" + identifier + "\", creating an instance.", LogLevel.Information);
                this.instanceId = page.document.visioImporter.context.getModellingClient().createInstance(0, this.elementId, ModellingClient.parametersDictionaryToString(this.parameters));
                this.elementId = int.Parse(instanceId.Substring(0, instanceId.IndexOf(".")));
            }
            else
            {
                this.elementId = page.document.visioImporter.context.getModellingClient().createElement(0, this.typeName, this.elementName, ModellingClient.parametersDictionaryToString(this.parameters));
                // New elements are referred to as instance 0 of that element.
                this.instanceId = this.elementId + ".0";
            }

            // Add throws if a shape id is imported twice on the same page.
            page.createdElementsByShapeId.Add(this.shapeId, this.instanceId);
            // The first import with a given identifier wins. Later ones are not recorded, and an
            // empty identifier is never recorded.
            if (this.identifier != ""  && !page.document.visioImporter.importedElements.ContainsKey(this.identifier))
            {
                page.document.visioImporter.importedElements.Add(this.identifier, this.elementId);
            }

            foreach (String name in this.properties.Keys)
            {
                // Properties are written only after the element or instance exists, because they
                // need its elementId.
                page.document.visioImporter.context.getModellingClient().setProperty(0, this.elementId, name, this.properties[name]);
            }
        }


        /// <summary>
        /// Getter for y coordinate of organization item
        /// </summary>
        /// <returns></returns>
        public int getYCoordinate()
        {
            return this.yCoordinate;
        }
    }
}

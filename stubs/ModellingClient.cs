// Stand-in for the client of the modelling application that the importer writes into; that
// application is a host these machines lack. It keeps the open model in memory, does only what
// the importer calls, and saveModel writes the model to a readable XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    public class ModellingClient
    {
        private class Element
        {
            public int id;
            public string type;
            public string name;
            public string parameters;
            public Dictionary<string, object> properties = new Dictionary<string, object>();
            public List<string> instances = new List<string>();
        }

        private string modelName;
        private SortedDictionary<int, Element> elements;
        private int lastElementId;

        /// <summary>
        /// Every name names a model here: a new, empty one.
        /// </summary>
        public int getModelIdByName(string modelName)
        {
            this.modelName = modelName;
            return 1;
        }

        public void openModel(int modelId)
        {
            this.elements = new SortedDictionary<int, Element>();
            this.lastElementId = 0;
        }

        /// <summary>
        /// Creates an element and returns its id.
        /// </summary>
        public int createElement(int model, string type, string name, string parameters)
        {
            Element element = new Element { id = ++this.lastElementId, type = type, name = name, parameters = parameters };
            this.elements.Add(element.id, element);
            return element.id;
        }

        /// <summary>
        /// Creates another instance of an element and returns "elementId.instance"; instance 0 is
        /// the element itself.
        /// </summary>
        public string createInstance(int model, int elementId, string parameters)
        {
            Element element = getElement(elementId);
            element.instances.Add(parameters);
            return elementId + "." + element.instances.Count;
        }

        public void deleteElement(int model, int elementId, string options)
        {
            this.elements.Remove(getElement(elementId).id);
        }

        /// <summary>
        /// Returns the property, null when it is not set. FlowPoints is an object[,] of boxed
        /// ints, a row (x, y, diagram id) a point, empty when not set.
        /// </summary>
        public object getProperty(int model, int elementId, string name)
        {
            object value;
            if (getElement(elementId).properties.TryGetValue(name, out value)) return value;
            return name == "FlowPoints" ? new object[0, 3] : null;
        }

        public void setProperty(int model, int elementId, string name, object value)
        {
            int[,] points = value as int[,];
            if (points != null)
            {
                object[,] boxed = new object[points.GetLength(0), points.GetLength(1)];
                for (int i = 0; i < points.GetLength(0); i++)
                    for (int j = 0; j < points.GetLength(1); j++)
                        boxed[i, j] = points[i, j];
                value = boxed;
            }
            getElement(elementId).properties[name] = value;
        }

        /// <summary>
        /// Writes the model to the file named after it, model name + ".xml".
        /// </summary>
        public void saveModel()
        {
            XElement model = new XElement("model", new XAttribute("name", this.modelName));
            foreach (Element element in this.elements.Values)
            {
                model.Add(new XElement("element",
                    new XAttribute("id", element.id), new XAttribute("type", element.type ?? ""), new XAttribute("name", element.name ?? ""),
                    new XAttribute("parameters", element.parameters ?? ""),
                    element.properties.Select(property => new XElement("property", new XAttribute("name", property.Key), propertyToString(property.Value))),
                    element.instances.Select((parameters, i) => new XElement("instance", new XAttribute("id", element.id + "." + (i + 1)), new XAttribute("parameters", parameters ?? "")))));
            }
            new XDocument(model).Save(this.modelName + ".xml");
        }

        /// <summary>
        /// Creation parameters as the client takes them: "name=value" pairs separated by ";".
        /// </summary>
        public static string parametersDictionaryToString(Dictionary<string, string> parameters)
        {
            return string.Join(";", parameters.Select(parameter => parameter.Key + "=" + parameter.Value));
        }

        private Element getElement(int elementId)
        {
            Element element;
            if (this.elements == null || !this.elements.TryGetValue(elementId, out element))
                throw new Exception("Element " + elementId + " does not exist in the open model.");
            return element;
        }

        private static string propertyToString(object value)
        {
            object[,] points = value as object[,];
            if (points == null) return Convert.ToString(value, CultureInfo.InvariantCulture);
            List<string> rows = new List<string>();
            for (int i = 0; i < points.GetLength(0); i++)
                rows.Add(points[i, 0] + "," + points[i, 1] + "," + points[i, 2]);
            return string.Join(" ", rows);
        }
    }
}

/*
 * Functions that read Visio shape XML from inside evaluated expressions. Each class reads its
 * arguments from the parameters list filled by CustomFunctionBase and casts the first one to a
 * ShapeParameter. When that first argument is null, the function returns null, so a missing shape
 * carries on as a null value instead of failing on a member access here. The attribute and
 * property readers return strings, with empty text when nothing is found. numericalproperty
 * returns a double. childshapes, parentshape and xpath return new ShapeParameter objects that keep
 * the document and a master element id, so later calls can still resolve masters.
 */
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.NCalc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    public class attribute : CustomFunctionBase
    {
        public attribute(FunctionArgs args, IContextManager context) :
            base(args, context, 2, new string[] { "ShapeParameter", "String", "String" }) { }

        public override object evaluate()
        {
            // The cast needs the first argument to be a ShapeParameter or null; any other type
            // throws InvalidCastException.
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string name = (string)this.parameters[1];
            string defaultValue = (string)this.parameters[2];
            // The lookup goes from the shape itself to its master shape and then to its master
            // element, and stops at the first lookup that gives a non-null value. If all three
            // give null, the result is the empty string, never null.
            string value = VisioDocument.getOptionalAttribute(shapeParameter.shape, name, defaultValue);
            if (value == null && shapeParameter.masterShape != null)
            {
                value = VisioDocument.getOptionalAttribute(shapeParameter.masterShape, name, defaultValue);
            }
            if (value == null && shapeParameter.masterElement != null)
            {
                value = VisioDocument.getOptionalAttribute(shapeParameter.masterElement, name, defaultValue);
            }
            if (value == null) value = "";
            return value;
        }
    }

    public class childshapes : CustomFunctionBase
    {
        public childshapes(FunctionArgs args, IContextManager context) : 
            base(args, context, 1, new string[] {"ShapeParameter"} ) {}

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }

            // Only direct children of the shape's own Shapes element are read, not deeper
            // descendants. A shape with no Shapes element gives an empty array.
            var childShapes = shapeParameter.shape.Elements(VisioDocument.VISIO_NAMESPACE + "Shapes").Elements(VisioDocument.VISIO_NAMESPACE + "Shape");
            List<ShapeParameter> result = new List<ShapeParameter>();
            foreach (XElement childShape in childShapes)
            {
                // The parent's master element id is passed on so that ShapeParameter can resolve a
                // child's MasterShape reference against the parent's master when the child has no
                // Master of its own.
                result.Add(new ShapeParameter(childShape, shapeParameter.masterElementId, shapeParameter.document));
            }
            return result.ToArray();
        }
    }


    public class containsproperty : CustomFunctionBase
    {
        public containsproperty(FunctionArgs args, IContextManager context) :
            base(args, context, 4, new string[] { "ShapeParameter", "String", "String", "String", "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string section = (string)this.parameters[1];
            // Parameters 2 and 3 go to getShapeProperty unchanged. Parameter 4 is wrapped as a
            // PropertyValue in the default unit and passed along with them.
            string value = VisioDocument.getShapeProperty(shapeParameter.masterShape, shapeParameter.shape, section, (string)this.parameters[2], (string)this.parameters[3], new PropertyValue((string)this.parameters[4])).getStringValue();

            // The result is a boolean, so it only tells whether getShapeProperty gave back a
            // non-null string. The string itself is discarded.
            return value != null;
        }
    }

    public class masterattribute : CustomFunctionBase
    {
        public masterattribute(FunctionArgs args, IContextManager context) :
            base(args, context, 2, new string[] { "ShapeParameter", "String", "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string name = (string)this.parameters[1];
            string defaultValue = (string)this.parameters[2];
            // Unlike attribute, only the master element is read, with no fallback to the shape or
            // the master shape. A null result becomes empty text.
            string value = VisioDocument.getOptionalAttribute(shapeParameter.masterElement, name, defaultValue);
            if (value == null) value = "";
            return value;
        }
    }

    public class mastershapeattribute : CustomFunctionBase
    {
        public mastershapeattribute(FunctionArgs args, IContextManager context) :
            base(args, context, 2, new string[] { "ShapeParameter", "String", "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string name = (string)this.parameters[1];
            string defaultValue = (string)this.parameters[2];
            // Only the master shape is read. When the shape has no resolved master shape, the
            // result depends on how getOptionalAttribute treats a null element.
            string value = VisioDocument.getOptionalAttribute(shapeParameter.masterShape, name, defaultValue);
            if (value == null) value = "";
            return value;
        }
    }

    public class numericalproperty : CustomFunctionBase
    {
        public numericalproperty(FunctionArgs args, IContextManager context) :
            base(args, context, 5, new string[] { "ShapeParameter", "String", "String", "String", "String", "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string section = (string)this.parameters[1];
            // The fifth argument is the wanted output unit. A null unit returns the stored number
            // without conversion; otherwise PropertyValue converts through centimetres. For
            // example, 2 in inches asked as "mm" gives 50.8.
            string unit = (string)this.parameters[4];
            return VisioDocument.getShapeProperty(shapeParameter.masterShape,shapeParameter.shape, section, (string)this.parameters[2], (string)this.parameters[3], new PropertyValue((string)this.parameters[5])).getNumericalValue(unit);
        }
    }


    public class parentshape : CustomFunctionBase
    {
        public parentshape(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "ShapeParameter" }) { }
        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            // Shapes are nested as Shape, Shapes, Shape (the layout childshapes reads), so the
            // grandparent of a nested shape is the shape that owns it.
            XElement parentShape = shapeParameter.shape.Parent.Parent;
            return new ShapeParameter(parentShape, shapeParameter.masterElementId, shapeParameter.document);
        }
    }

    public class property : CustomFunctionBase
    {
        public property(FunctionArgs args, IContextManager context) :
            base(args, context, 4, new string[] { "ShapeParameter", "String", "String", "String" , "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string section = (string)this.parameters[1];
            string value = VisioDocument.getShapeProperty(shapeParameter.masterShape, shapeParameter.shape, section, (string)this.parameters[2], (string)this.parameters[3], new PropertyValue((string)this.parameters[4])).getStringValue();
            if (value == null) value = "";
            return value;
        }
    }


    public class shapedata : CustomFunctionBase
    {
        public shapedata(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "ShapeParameter", "String", "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }

            // This is a shortcut for property, with the section fixed to "Property" and the field
            // fixed to "Value". The caller supplies only the property name and the default.
            String section = "Property";
            String propertyName = (String)this.parameters[1];
            string valueFieldName = "Value";
            string value = VisioDocument.getShapeProperty(shapeParameter.masterShape, shapeParameter.shape, section, propertyName, valueFieldName, new PropertyValue((string)this.parameters[2])).getStringValue();
            if (value == null) value = "";
            return value;
        }
    }


    public class text : CustomFunctionBase
    {
        public text(FunctionArgs args, IContextManager context) :
            base(args, context, 1, new string[] { "ShapeParameter" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            // Only the first Text element is used. A shape without one gives empty text, not null.
            XElement textNode = shapeParameter.shape.Elements(VisioDocument.VISIO_NAMESPACE + "Text").FirstOrDefault();
            if (textNode == null)
            {
                return "";
            }

            // Nodes() gives direct children only, and OfType<XText> keeps text and CDATA nodes.
            // Text inside child elements of Text is therefore skipped.
            var textBlocks = textNode.Nodes().OfType<XText>();
            string shapeText = "";
            foreach (XText textBlock in textBlocks)
            {
                shapeText += textBlock.Value;
            }

            // Line breaks are removed and then only space characters are trimmed from both ends.
            // For example, "Hello\n world " becomes "Hello world".
            return shapeText.Replace("\n", "").Trim(' ');
        }
    }


    public class xpath : CustomFunctionBase
    {
        public xpath(FunctionArgs args, IContextManager context) :
            base(args, context, 2, new string[] { "ShapeParameter", "String" }) { }

        public override object evaluate()
        {
            ShapeParameter shapeParameter = (ShapeParameter)this.parameters[0];
            if (shapeParameter == null)
            {
                return null;
            }
            string xpath = (string)this.parameters[1];

            // The XPath is evaluated with the shape as the context node. A match is wrapped as a
            // new ShapeParameter, and no match gives null.
            var node = shapeParameter.shape.XPathSelectElement(xpath);
            if (node == null)
            {
                return null;
            }

            return new ShapeParameter(node, shapeParameter.masterElementId, shapeParameter.document);
        }
    }

}

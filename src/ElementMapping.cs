/*
 * Holds one mapping rule read from a configuration XML element. The constructor stores the rule's
 * expression strings: the match expression, the optional identifier and use-existing expressions,
 * and one expression per attribute child. Each getter evaluates its stored expression with the
 * expression engine from the context, using the caller's argument dictionary. It then checks the
 * result type and throws an exception that names the rule number or the expression.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    public class ElementMapping
    {
        private VisioImporterContextManager context;
        public string elementType;
        public RuleType type;
        private int ruleNumber;
        private string matchExpression = null;
        private string identifier = null;
        private string useExisting = null;
        public Dictionary<String, String> attributes = new Dictionary<String, String>();

        public ElementMapping(VisioImporterContextManager context, XElement ruleElement, int ruleNumber)
        {
            this.context = context;
            // elementtype and matchingshape are required. Reading .Value on a missing attribute
            // throws NullReferenceException while the rule is being built.
            this.elementType = ruleElement.Attribute("elementtype").Value;
            this.matchExpression = ruleElement.Attribute("matchingshape").Value;
            if (ruleElement.Attribute("identifier") != null)
                this.identifier = ruleElement.Attribute("identifier").Value;
            if (ruleElement.Attribute("useexisting") != null)
                this.useExisting = ruleElement.Attribute("useexisting").Value;

            string typeStr = "other";
            if (ruleElement.Attribute("type") != null)
                typeStr = ruleElement.Attribute("type").Value;

            // Matching ignores case, so "Connector" also works. Any text other than the four
            // listed leaves type at the enum's default value.
            switch (typeStr.ToLower())
            {
                case "diagram":
                    this.type = RuleType.Diagram;
                    break;
                case "connector":
                    this.type = RuleType.Connector;
                    break;
                case "role":
                    this.type = RuleType.Role;
                    break;
                case "other":
                    this.type = RuleType.Other;
                    break;
            }

            this.ruleNumber = ruleNumber;
            

            foreach (XElement node in ruleElement.Elements(VisioImporter.CONFIGURATION_XML_NAMESPACE + "attribute"))
            {
                string name = node.Attribute("name").Value;
                string value = node.Attribute("value").Value;
                // Names are lowercased before Add, so "Name" and "name" in one rule are duplicates
                // and throw ArgumentException.
                this.attributes.Add(name.ToLower(), value);
            }
            
        }

         public bool isMatch( Dictionary<String,Object> arguments)
        {            
            Object result = null;
            try
            {
                result = context.getExpressionEngine().evaluateExpressionAsObject(this.matchExpression, arguments);
            }
            catch( Exception ex)
            {
                // Engine errors are wrapped so the message names the failing rule, and the
                // original error is kept as the inner exception.
                throw new Exception("Error in evaluating matching expression of rule " + this.ruleNumber, ex);
            }
            // A null result also fails this check, so a match expression must always give a real
            // boolean.
            if (!(result is Boolean))
                throw new Exception("Matching rule was not evaluated as boolean. Rule number: " + this.ruleNumber +
                    ", Expression: " + this.matchExpression);
            return (Boolean)result;
        }

        public string getAttributeValue(String attributeName, Dictionary<String, Object> arguments)
        {
            if (attributeName == null) return "";

            // Lowercasing here matches the lowercased keys stored by the constructor, which makes
            // the lookup ignore case. An unknown attribute gives empty text, not an error.
            attributeName = attributeName.ToLower();
            if (!this.attributes.ContainsKey(attributeName)) return "";

            Object result = context.getExpressionEngine().evaluateExpressionAsObject(this.attributes[attributeName], arguments);
            if (result == null) return "";
            if (!(result is String))
                throw new Exception("Attribute value was not evaluated as string. Attribute: \"" + attributeName + "\", Rule number: " + this.ruleNumber + ", Expression: " + this.attributes[attributeName]);
            return (String)result;
        }

        public string getIdentifier(Dictionary<String, Object> arguments)
        {
            if (this.identifier == null)
                return null;

            Object result = context.getExpressionEngine().evaluateExpressionAsObject(this.identifier, arguments);
            // A null result fails this type check and throws. An empty string passes it but is
            // rejected on the next check.
            if (!(result is String))
                throw new Exception("Identifier was not evaluated as string. Expression: " + this.identifier);

            String identifier = (String)result;
            if (identifier == null || identifier == "")
                throw new Exception("Identifier was evaluated as empty string. Expression: " + this.identifier);

            return identifier;
        }

        public bool getUseExisting(Dictionary<String, Object> arguments)
        {
            // A rule without useexisting counts as false without evaluating anything.
            if (this.useExisting == null)
                return false;

            Object result = context.getExpressionEngine().evaluateExpressionAsObject(this.useExisting, arguments);
            if (!(result is bool))
                throw new Exception("Use existing was not evaluated as boolean. Expression: " + this.useExisting);

            return (bool)result;
        }
    }

}

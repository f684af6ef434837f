using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// VisioImport's model validation engine
    /// </summary>
    public class VisioImporter
    {
        public static XNamespace CONFIGURATION_XML_NAMESPACE = "http://schemas.example/EnterpriseArchitect/VisioImport";
        public List<ElementMapping> mappingRules;
        public VisioImporterContextManager context;
        private XDocument importConfiguration;
        private List<byte[]> visioFiles;
        public Dictionary<string, int> importedDiagrams = new Dictionary<string, int>();
        public Dictionary<string, int> importedElements = new Dictionary<string, int>();
        public int createdDiagramYCoordinate = 0;
        public double pixelsPerInch = 100;
        public String diagramElementType = null;
        // Xml validation errors
        private List<string> xmlValidationErrors = new List<string>();

        /// <summary>
        /// Constructor takes two parameters
        /// </summary>
        /// <param name="xmlConfiguration">XML configuration file as string. Imported from Visio diagram</param>
        /// <param name="visioFiles">Visio files as byte arrays</param>
        public VisioImporter(String xmlConfiguration, List<byte[]> visioFiles)
        {
            this.visioFiles = visioFiles;

            // Schema problems are collected by this handler instead of being thrown, so every
            // error can be reported together after loading.
            ValidationEventHandler validationErrorHandler = new ValidationEventHandler(ValidationEventHandler);

            XmlReader schemaReader = XmlReader.Create(new StringReader(Properties.Resources.VisioImportSchema));
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add(CONFIGURATION_XML_NAMESPACE.NamespaceName, schemaReader);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += validationErrorHandler;
            settings.CloseInput = true;
            // ProcessSchemaLocation and ProcessInlineSchema let the configuration bring in more
            // schemas beside the embedded one.
            settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema |
            XmlSchemaValidationFlags.ProcessSchemaLocation |
            XmlSchemaValidationFlags.ReportValidationWarnings |
            XmlSchemaValidationFlags.ProcessIdentityConstraints;

            XmlReader xmlReader = XmlReader.Create(new StringReader(xmlConfiguration));
            XmlReader validatingReader = XmlReader.Create(xmlReader, settings);

            // Validation happens while the document loads, so the error list is only complete
            // after Load returns. A document that is not well-formed XML still throws from here.
            this.importConfiguration = XDocument.Load(validatingReader);

            if (this.xmlValidationErrors.Count > 0)
            {
                // Every schema error and warning is listed, one per line with a leading "- ".
                throw new System.Exception("Errors validating configuration file:\r\n- " + string.Join("\r\n- ", this.xmlValidationErrors.ToArray()));
            }

            // set NCalc to not cache expressions for improved performance
            global::NCalc.Expression.CacheEnabled = false;

            // store application parameters
            Dictionary<string, string> applicationParameters = new Dictionary<string, string>();
            foreach (XAttribute attribute in this.importConfiguration.Root.Attributes())
            {
                // Each attribute on the root element becomes a setting named by its local name.
                // Any later key with the same name replaces it.
                applicationParameters.Add(attribute.Name.LocalName, attribute.Value);
            }
            // These two keys are set after the configuration has been read, so values from the
            // configuration cannot override them.
            applicationParameters["applicationversion"] = "1.3.1";
            applicationParameters["solutionspecificcustomfunctionsnamespace"] = "SELVANO.SELVANOSuite.VisioImporter";

            // initialize context manager
            this.context = new VisioImporterContextManager(applicationParameters);

            // initialise variables that are used multiple times.
            string pixelsPerInch = context.getOptionalApplicationSetting("pixelsperinch");
            // Parsed with the invariant culture, so "." is always the decimal separator. If the
            // setting is absent, 100 is kept.
            if (!String.IsNullOrEmpty(pixelsPerInch)) this.pixelsPerInch = Double.Parse(pixelsPerInch, System.Globalization.CultureInfo.InvariantCulture);
            this.diagramElementType = context.getMandatoryApplicationSetting("diagramelementtype");
        }

        /// <summary>
        /// Method processes a model based on its XML file and mapping rules defined in the configuration
        /// </summary>
        public void processImport()
        {
            context.getLogger().writeLog("Start import", LogLevel.Debug);

            // create a list of mappings from the configuration file
            mappingRules = new List<ElementMapping>();
            int ruleOrder = 1;
            try
            {
                foreach (XElement mappingElement in this.importConfiguration.Root.Elements(CONFIGURATION_XML_NAMESPACE + "mapping"))
                {
                    // The order value starts at 1 and follows the order of the mapping elements in
                    // the document.
                    mappingRules.Add(new ElementMapping(this.context, mappingElement, ruleOrder));
                    ruleOrder++;
                }
                this.context.getLogger().writeLog("Rules processed", LogLevel.Info);

                // open model returns a zero of model id could not be found from the client
                int modelId = this.context.getModellingClient().getModelIdByName(this.context.getMandatoryApplicationSetting("modelname"));

                // The model is opened before any document is read, and every file is imported into
                // this same model.
                this.context.getModellingClient().openModel(modelId);

                foreach (byte[] visioFile in visioFiles)
                {
                    context.getLogger().writeLog("Start processing Visio document", LogLevel.Debug);
                    // Files are processed one at a time, and each package is disposed before the
                    // next file is opened.
                    using (VisioDocument visioDocument = new VisioDocument(visioFile, this))
                    {
                        visioDocument.processDocument();
                    }
                    context.getLogger().writeLog("End processing Visio document", LogLevel.Debug);
                }

                // save model if requested. Model is not always required to be saved, because
                // user model is typically processed by multiple source files
                string closeClient = this.context.getMandatoryApplicationSetting("closeclient");
                // Only the values "true" or "1" cause a save; any other value leaves the model
                // unsaved.
                if (closeClient == "true" || closeClient == "1")
                {
                    this.context.getModellingClient().saveModel();
                    this.context.getLogger().writeLog("Model saved", LogLevel.Info);
                }

                context.getLogger().writeLog("End import", LogLevel.Debug);
            }
            catch (Exception exception)
            {
                String fullException = "";
                String fullStackTrace = "";

                // Log Exceptions and stacktrace
                while (exception != null)
                {
                    // Messages are prepended, so the innermost exception comes first. For example,
                    // page error → attribute error gives "Attribute...\r\nError occurred when
                    // processing page...".
                    fullException = exception.Message + "\r\n" + fullException;
                    fullStackTrace = "Stack trace:\r\n" + exception.StackTrace + "\r\n\r\n" + fullStackTrace;
                    exception = exception.InnerException;
                }

                context.getLogger().writeLog(fullException + "\r\n" + fullStackTrace, LogLevel.Error);
                // Only the messages are passed on in the new exception; the stack traces are
                // written to the log only.
                throw new System.Exception(fullException);
            }
            finally
            {
                // The context is disposed whether the import succeeds or fails, so a VisioImporter
                // can run processImport only once.
                this.context.Dispose();
            }
        }

        /// <summary>
        /// Function for appending XML validation errors to the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            this.xmlValidationErrors.Add(e.Severity + " " + e.Message);
        }

        /// <summary>
        /// Function for fetching an attribute value from a XML element if attribute exists.
        /// </summary>
        /// <param name="element">Element that may contains an attribute with a specified name</param>
        /// <param name="attribute">Name of the attribute</param>
        /// <returns></returns>
        private static string getXmlAttribute(XElement element, string attribute)
        {
            if (element.Attribute(attribute) == null) return "";
            else return element.Attribute(attribute).Value;
        }

    }

    /// <summary>
    /// Class for holding VisioImporter's context details. This context manager is
    /// written to VisioImporter, because VisioImporter does not extend any other
    /// context manager which VisioImporter's own context manager could extend.
    /// </summary>
    public class VisioImporterContextManager : ContextManager
    {

        /// <summary>
        /// Constructor function for VisioImporter's context manager
        /// </summary>
        /// <param name="applicationParameters"></param>
        public VisioImporterContextManager(Dictionary<string, string> applicationParameters) : base(applicationParameters)
        {
            // The configuration must contain "logfile" and "loglevel"; if either is missing, the
            // constructor throws KeyNotFoundException.
            logger = new FileLogger(applicationParameters["logfile"], applicationParameters["loglevel"]);
        }
    }
}

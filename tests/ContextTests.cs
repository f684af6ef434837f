/*
 * Tests the run context: the expression engine calling custom functions on one hand-built Visio
 * shape, argument errors raised by CustomFunctionBase, a missing mandatory setting, and which
 * entries FileLogger keeps at each level. Context() builds a VisioImporterContextManager whose
 * custom functions namespace is the importer's own namespace, so function names in expressions
 * resolve to the importer's function classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;
using Xunit;

namespace SELVANO.SELVANOSuite.VisioImporter.Tests
{
    public class ContextTests
    {
        /// <summary>
        /// The defaults are an empty logfile and level "error". The namespace setting must be
        /// present, because the ExpressionEngine constructor reads it as mandatory when
        /// getExpressionEngine first builds the engine.
        /// </summary>
        internal static VisioImporterContextManager Context(string logFile = "", string logLevel = "error")
        {
            return new VisioImporterContextManager(new Dictionary<string, string> {
                { "logfile", logFile }, { "loglevel", logLevel },
                { "solutionspecificcustomfunctionsnamespace", "SELVANO.SELVANOSuite.VisioImporter" } });
        }

        static readonly XNamespace V = VisioDocument.VISIO_NAMESPACE;

        /// <summary>
        /// The text has newlines and spaces around it while the expressions below expect 'Order
        /// goods', so text() is asserted to trim. Width carries the unit IN for the conversion
        /// check.
        /// </summary>
        static Dictionary<string, object> Shape()
        {
            XElement shape = new XElement(V + "Shape", new XAttribute("ID", "5"), new XAttribute("NameU", "Process"),
                new XElement(V + "Cell", new XAttribute("N", "Width"), new XAttribute("V", "2.5"), new XAttribute("U", "IN")),
                new XElement(V + "Section", new XAttribute("N", "Property"),
                    new XElement(V + "Row", new XAttribute("N", "Owner"), new XElement(V + "Cell", new XAttribute("N", "Value"), new XAttribute("V", "Ann")))),
                new XElement(V + "Text", "\n Order goods \n"));
            return new Dictionary<string, object> { { "shape", new ShapeParameter(shape, null, null) } };
        }

        [Fact]
        public void ExpressionCallsTheCustomFunctionsOnAShape()
        {
            ExpressionEngine engine = Context().getExpressionEngine();
            Assert.Equal(true, engine.evaluateExpressionAsObject(
                "attribute(shape, 'NameU') == 'Process' && text(shape) == 'Order goods' && shapedata(shape, 'Owner', '') == 'Ann'" +
                " && attribute(shape, 'Missing', 'none') == 'none' && property(shape, '', '', 'Width', '0') == '2.5'", Shape()));
            // 2.5 in × 2.54 cm per inch = 6.35, compared to six decimal places.
            Assert.Equal(6.35, (double)engine.evaluateExpressionAsObject("numericalproperty(shape, '', '', 'Width', 'cm', '0')", Shape()), 6);
            // An xpath to a missing node must give null, and text and mastershapeattribute must
            // pass that null on rather than fail; CustomFunctionBase lets null arguments past its
            // type check.
            Assert.Null(engine.evaluateExpressionAsObject("text(xpath(shape, 'Missing'))", Shape()));
            Assert.Null(engine.evaluateExpressionAsObject("mastershapeattribute(xpath(shape, 'Missing'), 'NameU')", Shape()));
            // No function class has this name, so ExpressionEngine leaves the call to NCalc, whose
            // error is expected to name the function.
            Exception unknown = Assert.ThrowsAny<Exception>(() => engine.evaluateExpressionAsObject("nosuchfunction(shape)", Shape()));
            Assert.Contains("nosuchfunction", unknown.Message);
        }

        /// <summary>
        /// These messages come from CustomFunctionBase. attribute requires 2 of its 3 types, giving
        /// "2 to 3"; text's required count equals its type count, so no range is shown; the literal
        /// 7 evaluates to an Int32, whose type name is not String.
        /// </summary>
        [Theory]
        [InlineData("attribute(shape)", "attribute takes 2 to 3 arguments, 1 given")]
        [InlineData("text(shape, 'x')", "text takes 1 arguments, 2 given")]
        [InlineData("attribute(shape, 7)", "attribute argument 2 must be String, not Int32")]
        public void WrongArgumentsAreErrorsNamingTheFunction(string expression, string message)
        {
            Exception error = Assert.ThrowsAny<Exception>(() => Context().getExpressionEngine().evaluateExpressionAsObject(expression, Shape()));
            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void MissingMandatorySettingIsAnErrorNamingIt()
        {
            VisioImporterContextManager context = Context();
            // modelname is not among the three settings Context() supplies.
            Assert.Null(context.getOptionalApplicationSetting("modelname"));
            Exception error = Assert.ThrowsAny<Exception>(() => context.getMandatoryApplicationSetting("modelname"));
            Assert.Contains("\"modelname\"", error.Message);
        }

        [Theory]
        [InlineData("verbose", "Verbose line|Information line|Warning line|Error line")]
        [InlineData("Information", "Information line|Warning line|Error line")]
        [InlineData("error", "Error line")]
        [InlineData("unknown", "Error line")]
        public void FileLoggerWritesTheEntriesOfItsLevel(string level, string expected)
        {
            string path = Path.GetTempFileName();
            // Each entry below is written at an alias level: DEBUG is Verbose, and Info and
            // WARNING are both Information. So the warning line appears at Information as well,
            // and an unrecognised level name keeps only errors.
            FileLogger logger = new FileLogger(path, level);
            logger.writeLog("Verbose line", LogLevel.DEBUG);
            logger.writeLog("Information line", LogLevel.Info);
            logger.writeLog("Warning line", LogLevel.WARNING);
            // errorWritten turns true only with the Error entry.
            Assert.False(logger.errorWritten);
            logger.writeLog("Error line", LogLevel.Error);
            Assert.True(logger.errorWritten);
            logger.Dispose();
            List<string> written = new List<string>();
            // Each line is split on tabs, and its third field is taken as the entry text.
            foreach (string line in File.ReadAllLines(path)) written.Add(line.Split('\t')[2]);
            File.Delete(path);
            Assert.Equal(expected, string.Join("|", written));
        }
    }
}

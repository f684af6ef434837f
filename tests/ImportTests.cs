/*
 * Runs whole imports from configuration text and .vsdx packages built by VisioFile, then checks
 * the saved model XML and the log file. Configuration() wraps mapping rules in a root element.
 * Directory() gives each test its own folder for the model and the log. Connector() writes a
 * connector shape together with the Connects that join its ends. Further tests check schema
 * validation of the configuration and the error raised by a matching expression that is not
 * boolean.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using static SELVANO.SELVANOSuite.VisioImporter.Tests.VisioFile;

namespace SELVANO.SELVANOSuite.VisioImporter.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// VisioFile's masters 1 to 4 are Task, Lane, Subprocess and Dynamic connector, and each
        /// rule matches one master by its NameU. Task sets useexisting, so a task name that appears
        /// on two pages is expected to yield a single element.
        /// </summary>
        const string RULES =
            "<mapping elementtype='Role' type='role' matchingshape=\"masterattribute(shape, 'NameU') == 'Lane'\"><attribute name='name' value='text(shape)'/></mapping>" +
            "<mapping elementtype='Process' type='diagram' matchingshape=\"masterattribute(shape, 'NameU') == 'Subprocess'\"><attribute name='name' value='text(shape)'/></mapping>" +
            "<mapping elementtype='Task' useexisting='true' matchingshape=\"masterattribute(shape, 'NameU') == 'Task'\">" +
            "<attribute name='name' value='text(shape)'/><attribute name='Owner' value=\"shapedata(shape, 'Owner', '')\"/></mapping>" +
            "<mapping elementtype='Flow' type='connector' matchingshape=\"masterattribute(shape, 'NameU') == 'Dynamic connector'\"><attribute name='name' value='text(shape)'/></mapping>";

        /// <summary>
        /// root is a format string whose {0} takes the directory, so the model is saved as
        /// directory + "model.xml". Passing "" leaves modelname out.
        /// </summary>
        static string Configuration(string directory, string rules, string root = "modelname='{0}model' ")
        {
            return "<configuration xmlns='" + VisioImporter.CONFIGURATION_XML_NAMESPACE.NamespaceName + "' " + string.Format(root, directory) +
                "diagramelementtype='Diagram' closeclient='true' logfile='" + directory + "import.log' loglevel='information' pixelsperinch='100.0'>" + rules + "</configuration>";
        }

        static string Directory()
        {
            // The trailing separator lets file names be appended with plain string concatenation.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            System.IO.Directory.CreateDirectory(directory);
            return directory;
        }

        static string Connector(int id, string from, string to)
        {
            // The string closes the page's Shapes and then appends Connects, so the connector must
            // be the last shape written. It begins at (2.5, 3) in and ends at (4, 2.5) in. Its
            // geometry goes 1.5 in right, then 0.5 in down, from the begin point. BeginX is glued
            // to sheet from and EndX to sheet to.
            return "<Shape ID='" + id + "' Master='4'>" + Cell("BeginX", 2.5) + Cell("BeginY", 3) + Cell("EndX", 4) + Cell("EndY", 2.5) +
                "<Section N='Geometry'><Row T='MoveTo'>" + Cell("X", 0) + Cell("Y", 0) + "</Row><Row T='LineTo'>" + Cell("X", 1.5) + Cell("Y", 0) +
                "</Row><Row T='LineTo'>" + Cell("X", 1.5) + Cell("Y", -0.5) + "</Row></Section></Shape>" +
                "</Shapes><Connects><Connect FromSheet='" + id + "' FromCell='BeginX' ToSheet='" + from + "' ToCell='PinX' ToPart='3'/>" +
                "<Connect FromSheet='" + id + "' FromCell='EndX' ToSheet='" + to + "' ToCell='PinX' ToPart='3'/></Connects>";
        }

        [Fact]
        public void ImportCreatesDiagramsElementsRolesAndConnectorsInTheSavedModel()
        {
            string directory = Directory();
            // Main holds two lanes, two tasks, a subprocess shape named Details and a connector
            // from shape 3 to shape 4. Details and Second are further pages.
            byte[] first = Create(
                "Main", "<Shapes>" + Shape(1, 2, "Warehouse", 1, 1) + Shape(2, 2, "Sales", 1, 5) +
                    Shape(3, 1, "Check order", 2, 3) +
                    Shape(4, 1, "Ship goods", 4, 2.25, "<Section N='Property'><Row N='Owner'>" + Cell("Value", "Ann") + "</Row></Section>") + Shape(5, 3, "Details", 6, 3) + Connector(6, "3", "4"),
                "Details", "<Shapes>" + Shape(1, 1, "Pack", 1, 1) + "</Shapes>");
            byte[] second = Create("Second", "<Shapes>" + Shape(1, 1, "Check order", 3, 3) + "</Shapes>");

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a decimal comma, so the asserted coordinates check that numbers are read
            // regardless of the thread culture. The finally block restores the culture for later
            // tests on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // A catch-all Note rule is appended after RULES, yet no Note element is expected
                // in the model.
                new VisioImporter(Configuration(directory, RULES + "<mapping elementtype='Note' matchingshape='true'/>"), new List<byte[]> { first, second }).processImport();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            List<XElement> elements = XDocument.Load(directory + "model.xml").Root.Elements("element").ToList();
            Func<string, IEnumerable<string>> names = type => elements.Where(e => (string)e.Attribute("type") == type).Select(e => (string)e.Attribute("name"));
            Func<string, XElement> named = name => elements.Single(e => (string)e.Attribute("name") == name);
            Assert.Equal(new[] { "Main", "Second" }, names("Diagram"));
            Assert.Equal(new[] { "Sales", "Warehouse" }, names("Role"));
            Assert.Equal(new[] { "Check order", "Ship goods", "Pack" }, names("Task"));
            Assert.Empty(names("Note"));

            XElement check = named("Check order");
            // At 100 pixels per inch, pin (2, 3) with the master's 1 × 0.5 in size and local pin
            // (0.5, 0.25) gives x = (2 − 0.5)·100 = 150, y = −(3 + 0.25)·100 = −325, width 100 and
            // height 50.
            Assert.Equal("InstanceGraphicalProperties=150,-325,100,50;ProcessLevel=1", (string)check.Attribute("parameters"));
            Assert.Equal("Ann", (string)named("Ship goods").Element("property"));
            // The Check order shape on page Second becomes an instance of the existing element.
            // Its ProcessLevel is the id of the Second diagram, and its pin x of 3 gives 250.
            Assert.Equal("InstanceGraphicalProperties=250,-325,100,50;ProcessLevel=" + (string)named("Second").Attribute("id"),
                (string)check.Element("instance").Attribute("parameters"));
            // Pack lies on page Details, and its ProcessLevel is the id of the element made from
            // the Details subprocess shape.
            Assert.Equal("ProcessLevel=" + (string)named("Details").Attribute("id"), ((string)named("Pack").Attribute("parameters")).Split(';')[1]);

            XElement flow = elements.Single(e => (string)e.Attribute("type") == "Flow");
            // x 250 and y −300 are the begin point (2.5, 3) scaled by 100. Width 150 and height 50
            // are the 1.5 in and 0.5 in between begin and end. From and To use instance 0, which
            // is the element itself.
            Assert.Equal("InstanceGraphicalProperties=250,-300,150,50;ProcessLevel=1;From=" + (string)check.Attribute("id") + ".0;To=" +
                (string)named("Ship goods").Attribute("id") + ".0;OptimizeRoute=False", (string)flow.Attribute("parameters"));
            // Points are x,y,diagram rows: the begin point (250, −300), the bend 1.5 in to the
            // right (400, −300), then 0.5 in down (400, −250).
            Assert.Equal("250,-300,1 400,-300,1 400,-250,1", (string)flow.Element("property"));

            string log = File.ReadAllText(directory + "import.log");
            Assert.Contains("\tModel saved", log);
            // With loglevel information, the per-shape entry is expected not to be written.
            Assert.DoesNotContain("Start processing shape", log);
        }

        [Fact]
        public void RoleOfAnElementWithAnIdAbove32767GetsAnInstanceAndItsProperties()
        {
            string directory = Directory();
            StringBuilder fill = new StringBuilder("<Shapes>");
            // Page Fill holds 32767 text-less Task shapes. Pages One and Two each hold a Sales
            // lane, and the role's useexisting turns the second lane into an instance.
            for (int id = 1; id <= 32767; id++) fill.Append(Shape(id, 1, "", 1, 1));
            string lane = "<Shapes>" + Shape(1, 2, "Sales", 1, 1) + "</Shapes>";
            new VisioImporter(Configuration(directory, "<mapping elementtype='Role' type='role' useexisting='true' matchingshape=\"masterattribute(shape, 'NameU') == 'Lane'\">" +
                "<attribute name='name' value='text(shape)'/><attribute name='Owner' value=\"'Ann'\"/></mapping><mapping elementtype='Note' matchingshape='true'/>"),
                new List<byte[]> { Create("Fill", fill + "</Shapes>", "One", lane, "Two", lane) }).processImport();

            XElement role = XDocument.Load(directory + "model.xml").Root.Elements("element").Single(e => (string)e.Attribute("type") == "Role");
            // The role is element 32770, and this is its first extra instance, which
            // createInstance numbers 1.
            Assert.Equal("32770.1", (string)role.Element("instance").Attribute("id"));
            // The Owner attribute from the rule is set as a property of the role's element.
            Assert.Equal("Ann", (string)role.Element("property"));
        }

        [Fact]
        public void ConfigurationBreakingTheSchemaIsRefusedListingTheErrors()
        {
            Exception error = Assert.ThrowsAny<Exception>(() => new VisioImporter(
                Configuration(Directory(), "<mapping elementtype='Task'/>", ""), new List<byte[]>()));
            Assert.StartsWith("Errors validating configuration file:", error.Message);
            Assert.Contains("'modelname'", error.Message);
            Assert.Contains("'matchingshape'", error.Message);
        }

        [Fact]
        public void MatchingExpressionThatIsNotBooleanIsAnErrorNamingTheRule()
        {
            string directory = Directory();
            // The rule that is not boolean comes before RULES, so it is rule number 1.
            VisioImporter importer = new VisioImporter(Configuration(directory, "<mapping elementtype='Task' matchingshape='text(shape)'/>" + RULES),
                new List<byte[]> { Create("Main", "<Shapes>" + Shape(1, 1, "Check order", 2, 3) + "</Shapes>") });
            Exception error = Assert.ThrowsAny<Exception>(() => importer.processImport());
            Assert.Contains("Matching rule was not evaluated as boolean. Rule number: 1", error.Message);
            Assert.Contains("Error occurred when processing page \"Main\"", error.Message);
            // The failure is also expected to be logged at Error level.
            Assert.True(((FileLogger)importer.context.getLogger()).errorWritten);
        }
    }
}

/*
 * Builds a .vsdx package in memory with System.IO.Packaging. The package root is related to a
 * document part, which is related to a masters part and a pages part. The masters part is related
 * to four master parts and the pages part to one part per page, each list naming its members by
 * relationship id. Shape() and Cell() produce the shape XML that tests place on pages and pass to
 * Create().
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;

namespace SELVANO.SELVANOSuite.VisioImporter.Tests
{
    /// <summary>
    /// Builds small .vsdx packages: a stencil of four masters (1 Task, 2 Lane, 3 Subprocess,
    /// 4 Dynamic connector) and the given pages.
    /// </summary>
    internal static class VisioFile
    {
        static readonly string V = VisioDocument.VISIO_NAMESPACE.NamespaceName;
        const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        /// <summary>
        /// A master's ID is its position + 1, and Shape() takes that ID as its master argument.
        /// </summary>
        static readonly string[] MASTERS = { "Task", "Lane", "Subprocess", "Dynamic connector" };

        internal static string Cell(string name, object value)
        {
            // The invariant culture keeps a decimal point in V whatever the thread culture, which
            // ImportTests changes.
            return "<Cell N='" + name + "' V='" + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + "'/>";
        }

        /// <summary>
        /// A shape of a master at a pin position; its size comes from the master (1 x 0.5 in).
        /// </summary>
        internal static string Shape(int id, int master, string text, double pinX, double pinY, string more = "")
        {
            // Only the pin is written; the size and the local pin come from the master.
            return "<Shape ID='" + id + "' Master='" + master + "'>" + Cell("PinX", pinX) + Cell("PinY", pinY) + more +
                "<Text>" + text + "</Text></Shape>";
        }

        /// <summary>
        /// Arguments alternate a page name and the inner XML of that page's PageContents.
        /// </summary>
        internal static byte[] Create(params string[] pagesByName)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Package package = Package.Open(stream, FileMode.Create))
                {
                    PackagePart document = Part(package, "/visio/document.xml", "<VisioDocument xmlns='" + V + "'/>");
                    package.CreateRelationship(document.Uri, TargetMode.Internal, VisioDocument.VISIO_DOCUMENT_NAMESPACE);

                    StringBuilder masters = new StringBuilder();
                    // The masters list is written after the loop, once every master has its entry.
                    PackagePart mastersPart = Part(package, "/visio/masters/masters.xml", null);
                    for (int i = 1; i <= MASTERS.Length; i++)
                    {
                        // Every master is 1 in wide and 0.5 in high, with its local pin at the
                        // centre, (0.5, 0.25).
                        PackagePart master = Part(package, "/visio/masters/master" + i + ".xml", "<MasterContents xmlns='" + V + "'><Shapes><Shape ID='5'>" +
                            Cell("Width", 1) + Cell("Height", 0.5) + Cell("LocPinX", 0.5) + Cell("LocPinY", 0.25) + "</Shape></Shapes></MasterContents>");
                        mastersPart.CreateRelationship(master.Uri, TargetMode.Internal, "http://schemas.microsoft.com/visio/2010/relationships/master", "m" + i);
                        // The Rel's r:id is the relationship id "m" + i created just above, which
                        // links the entry to its part.
                        masters.Append("<Master ID='" + i + "' NameU='" + MASTERS[i - 1] + "'><Rel r:id='m" + i + "'/></Master>");
                    }
                    Write(mastersPart, "<Masters xmlns='" + V + "' xmlns:r='" + R + "'>" + masters + "</Masters>");
                    document.CreateRelationship(mastersPart.Uri, TargetMode.Internal, VisioDocument.VISIO_MASTERS_NAMESPACE);

                    StringBuilder pages = new StringBuilder();
                    PackagePart pagesPart = Part(package, "/visio/pages/pages.xml", null);
                    // i steps by 2, so page IDs and part names run 0, 2, 4 and so on.
                    for (int i = 0; i < pagesByName.Length; i += 2)
                    {
                        PackagePart page = Part(package, "/visio/pages/page" + i + ".xml", "<PageContents xmlns='" + V + "'>" + pagesByName[i + 1] + "</PageContents>");
                        pagesPart.CreateRelationship(page.Uri, TargetMode.Internal, "http://schemas.microsoft.com/visio/2010/relationships/page", "p" + i);
                        pages.Append("<Page ID='" + i + "' Name='" + pagesByName[i] + "'><Rel r:id='p" + i + "'/></Page>");
                    }
                    Write(pagesPart, "<Pages xmlns='" + V + "' xmlns:r='" + R + "'>" + pages + "</Pages>");
                    document.CreateRelationship(pagesPart.Uri, TargetMode.Internal, VisioDocument.VISIO_PAGES_NAMESPACE);
                }
                // ToArray comes after the package's using block, because the package is written
                // out to the stream when it is closed.
                return stream.ToArray();
            }
        }

        static PackagePart Part(Package package, string uri, string xml)
        {
            PackagePart part = package.CreatePart(new Uri(uri, UriKind.Relative), "application/xml");
            // A null xml leaves the part empty, to be written later with Write.
            if (xml != null) Write(part, xml);
            return part;
        }

        static void Write(PackagePart part, string xml)
        {
            // FileMode.Create replaces any earlier content of the part.
            using (StreamWriter writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write)))
                writer.Write(xml);
        }
    }
}

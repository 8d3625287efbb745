/*
 * Round-trips a two-package list through XmlSerializer. It checks that Packages maps each
 * MsiPackage element, in document order, to a PackagesDetails with its four attributes, and that
 * serializing the result gives back the same XML.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace SetupPagesLib.Tests
{
    public class PackagesTests
    {
        const string PackageList =
            "<Packages>" +
            "<MsiPackage Id=\"Viewer\" SourcePath=\"packages\\viewer.msi\" InstallUIOptions=\"/qn\" Parameters=\"INSTALLDIR=[InstallDirectory]\" />" +
            "<MsiPackage Id=\"Tools\" SourcePath=\"packages\\tools.msi\" InstallUIOptions=\"/passive\" Parameters=\"\" />" +
            "</Packages>";

        [Fact]
        public void ReadsTheMsiPackagesAndWritesThemBack()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Packages));

            Packages packages = (Packages)serializer.Deserialize(new StringReader(PackageList));
            StringWriter written = new StringWriter();
            serializer.Serialize(written, packages);

            Assert.Equal(2, packages.MsiPackage.Count);
            PackagesDetails viewer = packages.MsiPackage[0];
            Assert.Equal(new[] { "Viewer", "packages\\viewer.msi", "/qn", "INSTALLDIR=[InstallDirectory]" },
                new[] { viewer.Id, viewer.SourcePath, viewer.InstallUIOptions, viewer.Parameters });
            Assert.Equal("Tools", packages.MsiPackage[1].Id);
            // XNode.DeepEquals compares names, attribute order and values. The namespace
            // declarations the serializer adds to the root are therefore removed first, and even
            // the empty Parameters attribute must come back in its place.
            Assert.True(XNode.DeepEquals(XElement.Parse(PackageList), RemoveNamespaceDeclarations(XElement.Parse(written.ToString()))));
        }

        /// <summary>
        /// XmlSerializer adds the xsi and xsd declarations to the root.
        /// </summary>
        static XElement RemoveNamespaceDeclarations(XElement element)
        {
            // Remove on the query detaches every matching attribute from the element, which is
            // changed in place and returned.
            element.Attributes().Where(attribute => attribute.IsNamespaceDeclaration).Remove();
            return element;
        }
    }
}

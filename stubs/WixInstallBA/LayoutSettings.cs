// Stand-in for WixInstallBA's layout settings: the pages, UI sequences, properties and features
// of the wizard, read from Layout.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace WixInstallBA
{
    [XmlRoot("Layout")]
    public class LayoutSettings
    {
        /// <summary>
        /// Assembly-qualified type names of the pages.
        /// </summary>
        [XmlArray("Pages"), XmlArrayItem("Page")]
        public List<string> Pages { get; set; }

        /// <summary>
        /// The page sequences, one for each action name (Install, Maintenance, Modify, ...).
        /// </summary>
        [XmlArray("UISequences"), XmlArrayItem("UISequence")]
        public List<UISequence> UISequences { get; set; }

        /// <summary>
        /// Sequences of companion products, put after the current page when one is configured.
        /// </summary>
        [XmlArray("SecondarySequences"), XmlArrayItem("SecondarySequence")]
        public List<UISequence> SecondarySequences { get; set; }

        [XmlArray("Properties"), XmlArrayItem("Property")]
        public List<Property> Properties { get; set; }

        [XmlArray("Features"), XmlArrayItem("Feature")]
        public List<LayoutFeature> Features { get; set; }

        /// <summary>
        /// Root grid name of the page that adds a package.
        /// </summary>
        [XmlAttribute]
        public string AddedPackagePage { get; set; }

        public static LayoutSettings Load(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return (LayoutSettings)new XmlSerializer(typeof(LayoutSettings)).Deserialize(stream);
            }
        }
    }

    public class UISequence
    {
        [XmlAttribute]
        public string Action { get; set; }

        /// <summary>
        /// Names of the pages' root grids, in order.
        /// </summary>
        [XmlElement("Page")]
        public List<string> Pages { get; set; }
    }

    public class Property
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Type { get; set; }
    }

    public class LayoutFeature
    {
        public LayoutFeature()
        {
            State = FeatureTreeNodeState.Checked;
            IsCompanionFeature = "no";
            IsCompanionProduct = "no";
            IsDataset = "no";
        }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public long Size { get; set; }

        [XmlAttribute]
        public long DownloadSize { get; set; }

        [XmlAttribute]
        public FeatureTreeNodeState State { get; set; }

        [XmlAttribute]
        public string IsCompanionFeature { get; set; }

        [XmlAttribute]
        public string IsCompanionProduct { get; set; }

        [XmlAttribute]
        public string IsDataset { get; set; }

        /// <summary>
        /// Action of the companion product's secondary sequence.
        /// </summary>
        [XmlAttribute]
        public string SecondarySequence { get; set; }

        [XmlAttribute]
        public string SourcePath { get; set; }

        [XmlAttribute]
        public string Parameters { get; set; }
    }

    public static class LayoutUtil
    {
        public static class StrValueInterpreter
        {
            /// <summary>
            /// "yes", "true" and "1", in any case, are true; anything else is false.
            /// </summary>
            public static bool YesNoToBool(string value)
            {
                return string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                    || value == "1";
            }
        }
    }
}

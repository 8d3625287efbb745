using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Packages
    {

        private List<PackagesDetails> packageField;

        [System.Xml.Serialization.XmlElementAttribute("MsiPackage")]
        public List<PackagesDetails> MsiPackage
        {
            get
            {
                return this.packageField;
            }
            set
            {
                this.packageField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class PackagesDetails
    {

        private string Name;

        private string sourceField;

        private string installUiOptionsField;

        private string param;

        [System.Xml.Serialization.XmlAttributeAttribute("Id")]
        public string Id
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SourcePath")]
        public string SourcePath
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("InstallUIOptions")]
        public string InstallUIOptions
        {
            get
            {
                return this.installUiOptionsField;
            }
            set
            {
                this.installUiOptionsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Parameters")]
        public string Parameters
        {
            get
            {
                return this.param;
            }
            set
            {
                this.param = value;
            }
        }
    }

}

namespace Zendedex.ConnectionManager.SecretServer.Models.SoapService
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:thesecretserver.com")]
    public class GetSymmetricKeyResult
    {

        private byte[] keyField;

        private byte[] ivField;

        private byte[] sessionKeyField;

        private byte[] sessionIVField;

        private string[] errorsField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] Key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] IV
        {
            get
            {
                return this.ivField;
            }
            set
            {
                this.ivField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] SessionKey
        {
            get
            {
                return this.sessionKeyField;
            }
            set
            {
                this.sessionKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] SessionIV
        {
            get
            {
                return this.sessionIVField;
            }
            set
            {
                this.sessionIVField = value;
            }
        }

        public string[] errors
        {
            get
            {
                return this.errorsField;
            }
            set
            {
                this.errorsField = value;
            }
        }
    }

}

namespace Zendedex.ConnectionManager.SecretServer.Models.SoapService
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:thesecretserver.com")]
    public class SessionStatusResultV2
    {

        private bool isBeingViewedField;

        private bool isTerminateField;

        private bool isWarningField;

        private string errorMessageField;

        public bool IsBeingViewed
        {
            get
            {
                return this.isBeingViewedField;
            }
            set
            {
                this.isBeingViewedField = value;
            }
        }

        public bool IsTerminate
        {
            get
            {
                return this.isTerminateField;
            }
            set
            {
                this.isTerminateField = value;
            }
        }

        public bool IsWarning
        {
            get
            {
                return this.isWarningField;
            }
            set
            {
                this.isWarningField = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessageField;
            }
            set
            {
                this.errorMessageField = value;
            }
        }
    }

}

#pragma warning disable 1591

namespace Galranex.MailServer.DMARC {
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Xml;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackPolicy_published {
        
        private string domainField;
        
        /// <summary>
        /// adkim, aspf, p and sp are plain strings rather than the AlignmentMode or Policy enums.
        /// Any text is therefore accepted when reading and is written back unchanged.
        /// </summary>
        private string adkimField;
        
        private string aspfField;
        
        private string pField;
        
        private string spField;
        
        /// <summary>
        /// A byte, so deserialization accepts only 0 to 255, and a value such as 300 or -1 in the
        /// XML makes it fail. If the element is absent, the value stays 0.
        /// </summary>
        private byte pctField;
        
        /// <remarks/>
        public string domain {
            get {
                return this.domainField;
            }
            set {
                this.domainField = value;
            }
        }
        
        /// <remarks/>
        public string adkim {
            get {
                return this.adkimField;
            }
            set {
                this.adkimField = value;
            }
        }
        
        /// <remarks/>
        public string aspf {
            get {
                return this.aspfField;
            }
            set {
                this.aspfField = value;
            }
        }
        
        /// <remarks/>
        public string p {
            get {
                return this.pField;
            }
            set {
                this.pField = value;
            }
        }
        
        /// <remarks/>
        public string sp {
            get {
                return this.spField;
            }
            set {
                this.spField = value;
            }
        }
        
        /// <remarks/>
        public byte pct {
            get {
                return this.pctField;
            }
            set {
                this.pctField = value;
            }
        }
    }
}
#pragma warning restore 1591

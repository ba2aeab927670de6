/*
 * Holds report-level values that XmlSerializer maps to XML: four strings and a nested date-range
 * object. Each is read and written as a child element named after its property, in declaration
 * order. None of the values is checked or normalized here.
 */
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
    public partial class feedbackReport_metadata {
        
        private string org_nameField;
        
        private string emailField;
        
        /// <summary>
        /// Stays null when its element is absent, and XmlSerializer then leaves it out when
        /// writing, as it does for any null property here.
        /// </summary>
        private string extra_contact_infoField;
        
        private string report_idField;
        
        /// <summary>
        /// Holds only a reference to the date-range object, which stays null until it is assigned
        /// or read from XML. Callers must check for null before reaching into it.
        /// </summary>
        private feedbackReport_metadataDate_range date_rangeField;
        
        /// <remarks/>
        public string org_name {
            get {
                return this.org_nameField;
            }
            set {
                this.org_nameField = value;
            }
        }
        
        /// <remarks/>
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string extra_contact_info {
            get {
                return this.extra_contact_infoField;
            }
            set {
                this.extra_contact_infoField = value;
            }
        }
        
        /// <remarks/>
        public string report_id {
            get {
                return this.report_idField;
            }
            set {
                this.report_idField = value;
            }
        }
        
        /// <remarks/>
        public feedbackReport_metadataDate_range date_range {
            get {
                return this.date_rangeField;
            }
            set {
                this.date_rangeField = value;
            }
        }
    }
}
#pragma warning restore 1591

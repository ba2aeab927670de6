/*
 * Defines nested XML-serializable classes that together form one feedback record. A record holds a
 * row, identifiers and authentication results. The row holds a source address, a count and
 * evaluated results, and the DKIM class holds domain, result and selector. XmlSerializer walks
 * this tree property by property and names each child element after its property.
 * DMARCFeedbackRecords builds these objects and compares them field by field, so it needs every
 * nested object to be present.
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
    public partial class feedbackRecord {
        
        /// <summary>
        /// Starts null. XmlSerializer writes no element for a null reference, so a record with no
        /// row is written without one.
        /// </summary>
        private feedbackRecordRow rowField;
        
        private feedbackRecordIdentifiers identifiersField;
        
        private feedbackRecordAuth_results auth_resultsField;
        
        /// <remarks/>
        public feedbackRecordRow row {
            get {
                return this.rowField;
            }
            set {
                this.rowField = value;
            }
        }
        
        /// <remarks/>
        public feedbackRecordIdentifiers identifiers {
            get {
                return this.identifiersField;
            }
            set {
                this.identifiersField = value;
            }
        }
        
        /// <remarks/>
        public feedbackRecordAuth_results auth_results {
            get {
                return this.auth_resultsField;
            }
            set {
                this.auth_resultsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackRecordRow {
        
        /// <summary>
        /// Kept as a string and compared ordinally by DMARCFeedbackRecords, so two textual forms of
        /// one address count as different sources.
        /// </summary>
        private string source_ipField;
        
        /// <summary>
        /// An int, so it is always written, and it reads back as 0 when the element is missing.
        /// DMARCFeedbackRecords sets it to 1 on creation and adds one for each merged duplicate.
        /// </summary>
        private int countField;
        
        private feedbackRecordRowPolicy_evaluated policy_evaluatedField;
        
        /// <remarks/>
        public string source_ip {
            get {
                return this.source_ipField;
            }
            set {
                this.source_ipField = value;
            }
        }
        
        /// <remarks/>
        public int count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        /// <remarks/>
        public feedbackRecordRowPolicy_evaluated policy_evaluated {
            get {
                return this.policy_evaluatedField;
            }
            set {
                this.policy_evaluatedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackRecordRowPolicy_evaluated {
        
        /// <summary>
        /// The three strings are free text with no checking. DMARCFeedbackRecords compares dkim and
        /// spf here, together with the matching auth_results values, when it tests two records for
        /// equality.
        /// </summary>
        private string dispositionField;
        
        private string dkimField;
        
        private string spfField;
        
        /// <remarks/>
        public string disposition {
            get {
                return this.dispositionField;
            }
            set {
                this.dispositionField = value;
            }
        }
        
        /// <remarks/>
        public string dkim {
            get {
                return this.dkimField;
            }
            set {
                this.dkimField = value;
            }
        }
        
        /// <remarks/>
        public string spf {
            get {
                return this.spfField;
            }
            set {
                this.spfField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackRecordAuth_resultsDkim {
        
        /// <summary>
        /// domain, result and selector all take part in the equality test of DMARCFeedbackRecords.
        /// Two records that differ only in selector, such as "s1" and "s2", therefore stay separate
        /// entries with their own counts.
        /// </summary>
        private string domainField;
        
        private string resultField;
        
        private string selectorField;
        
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
        public string result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        public string selector {
            get {
                return this.selectorField;
            }
            set {
                this.selectorField = value;
            }
        }
    }
}
#pragma warning restore 1591

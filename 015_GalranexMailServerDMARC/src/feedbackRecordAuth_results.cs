#pragma warning disable 1591

namespace Galranex.MailServer.DMARC {
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackRecordIdentifiers {
        
        /// <remarks/>
        public string header_from { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackRecordAuth_results {
        
        /// <remarks/>
        public feedbackRecordAuth_resultsDkim dkim { get; set; }
        
        /// <remarks/>
        public feedbackRecordAuth_resultsSpf spf { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackRecordAuth_resultsSpf {
        
        /// <remarks/>
        public string domain { get; set; }
        
        /// <remarks/>
        public string result { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class feedbackReport_metadataDate_range {
        
        /// <remarks/>
        public int begin { get; set; }
        
        /// <remarks/>
        public int end { get; set; }
    }
}
#pragma warning restore 1591

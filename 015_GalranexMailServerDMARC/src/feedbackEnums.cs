namespace Galranex.MailServer.DMARC {
    /// <remarks/>
    public enum AlignmentMode
    {
        /// <remarks/>
        relaxed,
        /// <remarks/>
        strict,
    }

    /// <remarks/>
    public enum Policy
    {
        /// <remarks/>
        none,
        /// <remarks/>
        quarantine,
        /// <remarks/>
        reject,
    }
}

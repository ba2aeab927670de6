/*
 * Collects feedback records so that each distinct mix of source address, evaluated results,
 * header-from value and DKIM/SPF details appears only once, and the row count tallies how many
 * times that mix was added. The string overload of Add builds a record through
 * CreateFeedbackRecord. It then passes the record to the record overload of Add, which finds a
 * match with IndexOf and either appends the record or increments the count of the existing entry.
 * The private Equals decides field by field what counts as the same, and IndexOf and Add both rely
 * on it.
 */
using System;
using System.Collections.Generic;

namespace Galranex.MailServer.DMARC
{
    public class DMARCFeedbackRecords : List<feedbackRecord>
    {
        /// <summary>
        /// Uses string ==, so matching is ordinal and case-sensitive. row.count is left out, so two
        /// records that differ only in count still match. Every nested object must be non-null, or
        /// this throws NullReferenceException.
        /// </summary>
        private bool Equals(feedbackRecord fr1, feedbackRecord fr2)
        {
            return fr1.row.source_ip == fr2.row.source_ip
                && fr1.row.policy_evaluated.disposition == fr2.row.policy_evaluated.disposition
                && fr1.row.policy_evaluated.dkim == fr2.row.policy_evaluated.dkim
                && fr1.row.policy_evaluated.spf == fr2.row.policy_evaluated.spf
                && fr1.identifiers.header_from == fr2.identifiers.header_from
                && fr1.auth_results.dkim.domain == fr2.auth_results.dkim.domain
                && fr1.auth_results.dkim.result == fr2.auth_results.dkim.result
                && fr1.auth_results.dkim.selector == fr2.auth_results.dkim.selector
                && fr1.auth_results.spf.domain == fr2.auth_results.spf.domain
                && fr1.auth_results.spf.result == fr2.auth_results.spf.result;
        }

        private feedbackRecord CreateFeedbackRecord(String sourceIp, String disp, String dkimResult, String spfResult, String headerFrom, String srcDomain, String dkimSelector)
        {
            // The one srcDomain fills both the DKIM and SPF domains. dkimResult and spfResult each
            // fill both the evaluated value and the matching auth result, so those pairs always
            // agree for records built here. count starts at 1.
            feedbackRecord fr = new feedbackRecord
            {
                row = new feedbackRecordRow
                {
                    source_ip = sourceIp,
                    count = 1,
                    policy_evaluated = new feedbackRecordRowPolicy_evaluated
                    {
                        disposition = disp,
                        dkim = dkimResult,
                        spf = spfResult
                    }
                },
                identifiers = new feedbackRecordIdentifiers
                {
                    header_from = headerFrom
                },
                auth_results = new feedbackRecordAuth_results
                {
                    dkim = new feedbackRecordAuth_resultsDkim
                    {
                        domain = srcDomain,
                        result = dkimResult,
                        selector = dkimSelector
                    },
                    spf = new feedbackRecordAuth_resultsSpf
                    {
                        domain = srcDomain,
                        result = spfResult
                    }
                }
            };

            return fr;
        }

        /// <summary>
        /// Scans the list in order and compares fields instead of using List's default equality. It
        /// returns the first match or -1, and Add relies on that -1.
        /// </summary>
        new public int IndexOf(feedbackRecord fr)
        {
            for (int i = 0; i < this.Count; i++)
            {
                var item = this[i];
                
                if (Equals(item, fr))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Hides List.Add with new, so merging happens only when the call goes through this type. A
        /// call through a List&lt;feedbackRecord&gt; or IList reference appends without merging.
        /// </summary>
        new public void Add(feedbackRecord fr)
        {
            int index = IndexOf(fr);
            
            if (index == -1)
            {
                base.Add(fr);
            }
            else
            {
                // Only the stored record changes, and always by exactly one: adding a matching
                // record whose count is 5 to an entry at 2 gives 3.
                this[index].row.count++;
            }
        }
        
        public void Add(String sourceIp, String disp, String dkimResult, String spfResult, String headerFrom, String srcDomain, String dkimSelector)
        {
            feedbackRecord fr = CreateFeedbackRecord(sourceIp, disp, dkimResult, spfResult, headerFrom, srcDomain, dkimSelector);
            Add(fr);
        }
    }
}

/*
 * Fetches a domain's TXT records through a named DNS server or the remote resolver service,
 * turning every failure into a null result with an error message and a permanent-error flag. An
 * empty server name means service only; a named server is tried first, with the service as
 * fallback for failures not reported as nonexistent.
 */
namespace Galranex.Internet
{
    using System;
    using System.Collections.Generic;

    public class TXTResolver
    {
        /// <summary>
        /// Builds a client from the named endpoint configuration and wraps each returned string as
        /// a record, passing -1 as the second value.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<TXTRecord>> GetTXTRecordsFromServiceAsync(string domainName)
        {
            List<TXTRecord> txtList = new List<TXTRecord>();
            Galranex.ResolverService.ResolverServiceSoapClient client = new Galranex.ResolverService.ResolverServiceSoapClient(Galranex.ResolverService.ResolverServiceSoapClient.EndpointConfiguration.ResolverServiceSoap);
            Galranex.ResolverService.GetTXTRecordsResponse response = await client.GetTXTRecordsAsync(domainName);
            Galranex.ResolverService.ArrayOfString result = response.Body.GetTXTRecordsResult;
            foreach (string txtRecord in result)
            {
                txtList.Add(new TXTRecord(txtRecord, -1));
            }
            return txtList;
        }

        private static List<TXTRecord> GetTXTRecordsFromDns(string domainName, string dnsServer, int timeOut)
        {
            Resolver resolver = new Resolver(dnsServer);
            List<TXTRecord> list = resolver.TXTResolveSmart(domainName, timeOut);
            return list;
        }

        /// <summary>
        /// Returns null on failure with errorStr set; permError marks nonexistence messages, a
        /// missing lookup route and unexpected errors.
        /// </summary>
        public static List<TXTRecord> GetTXTRecords(string dnsServer, string domainName, bool useMXService, int timeOut, ref bool permError, ref string errorStr)
        {
            // Reset first so a success leaves both outputs clear.
            permError = false;
            errorStr = "";
            try
            {
                if (dnsServer == "")
                {
                    if (useMXService)
                    {
                        try
                        {
                            // .Result blocks this synchronous method until the service replies.
                            return GetTXTRecordsFromServiceAsync(domainName).Result;
                        }
                        catch (Exception ex)
                        {
                            // A message containing "does not exist" is permanent; other service
                            // failures return null with permError false.
                            if (ex.Message.ToLower().Contains("does not exist"))
                            {
                                errorStr = ex.Message;
                                permError = true;
                                return null;
                            }
                            else
                            {
                                errorStr = ex.Message;
                                return null;
                            }
                        }
                    }
                    else
                    {
                        // Neither route is available, so this is permanent.
                        errorStr = "DNS server is not specified, and DNS service usage is disabled. Cannot proceed.";
                        permError = true;
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        return GetTXTRecordsFromDns(domainName, dnsServer, timeOut);
                    }
                    catch (Exception ex)
                    {
                        // A nonexistence message is permanent and skips the service fallback.
                        if (ex.Message.ToLower().Contains("does not exist"))
                        {
                            errorStr = ex.Message;
                            permError = true;
                            return null;
                        }
                        else
                        {
                            // Other DNS failures retry through the service when allowed; if that
                            // also fails, only the service message is reported.
                            if (useMXService)
                            {
                                try
                                {
                                    return GetTXTRecordsFromServiceAsync(domainName).Result;
                                }
                                catch (Exception ex2)
                                {
                                    errorStr = ex2.Message;
                                    return null;
                                }
                            }
                            else
                            {
                                errorStr = ex.Message;
                                return null;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Anything escaping the inner handlers counts as permanent.
                permError = true;
                errorStr = ex.Message;
                return null;
            }

        }
    }
}

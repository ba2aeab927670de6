/*
 * Serializable holder for a single domain name.
 */
using System;

namespace Galranex.MailServer.Data
{
  [Serializable]
  public class SmtpDomain
  {
    public string DomainName { get; set; }
  }
}

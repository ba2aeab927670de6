using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galranex.Internet
{
    /// <summary>
    /// The parameters of a MIME header field (name=value pairs), names compared without case.
    /// </summary>
    [Serializable]
    public class MimeHeaderParams : Dictionary<string, string>
    {
        public MimeHeaderParams() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected MimeHeaderParams(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

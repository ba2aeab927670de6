/*
 * Message types and a WCF client for a SOAP service with two operations, Resolve and
 * GetTXTRecords, each taking a domain name and answering with a list of strings. Each request
 * object wraps a Body holding domainName, and each response Body holds an ArrayOfString result.
 * The client implements the Task-based contract methods by running a synchronous channel call on a
 * thread-pool task, and that channel is built from the same endpoint the base class loaded from
 * configuration. GetTXTRecordsAsync(string) is the only convenience overload shown that builds the
 * request from a plain domain name.
 */
namespace Galranex.ResolverService
{
    using System;

    // The WCF client for the ResolverServiceSoap contract, as svcutil generates it. The endpoint (address and
    // binding) comes from the program's config file: system.serviceModel/client/endpoint name="ResolverServiceSoap".

    [System.Runtime.Serialization.CollectionDataContractAttribute(Name = "ArrayOfString", Namespace = "http://galranex.com/", ItemName = "string")]
    public class ArrayOfString : System.Collections.Generic.List<string>
    {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ResolveRequest
    {
        /// <summary>
        /// With IsWrapped = false no extra wrapper is added, so this member's element, named after
        /// the operation, is the SOAP body element itself.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "Resolve", Namespace = "http://galranex.com/", Order = 0)]
        public Galranex.ResolverService.ResolveRequestBody Body;

        public ResolveRequest()
        {
        }

        public ResolveRequest(Galranex.ResolverService.ResolveRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://galranex.com/")]
    public partial class ResolveRequestBody
    {
        /// <summary>
        /// EmitDefaultValue = false leaves a null domainName out of the XML instead of sending an
        /// empty or nil element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string domainName;

        public ResolveRequestBody()
        {
        }

        public ResolveRequestBody(string domainName)
        {
            this.domainName = domainName;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ResolveResponse
    {
        /// <summary>
        /// Names the response body element; the result list sits inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ResolveResponse", Namespace = "http://galranex.com/", Order = 0)]
        public Galranex.ResolverService.ResolveResponseBody Body;

        public ResolveResponse()
        {
        }

        public ResolveResponse(Galranex.ResolverService.ResolveResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://galranex.com/")]
    public partial class ResolveResponseBody
    {
        /// <summary>
        /// Null when the reply carries no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public Galranex.ResolverService.ArrayOfString ResolveResult;

        public ResolveResponseBody()
        {
        }

        public ResolveResponseBody(Galranex.ResolverService.ArrayOfString ResolveResult)
        {
            this.ResolveResult = ResolveResult;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetTXTRecordsRequest
    {
        /// <summary>
        /// Same message shape as ResolveRequest, with the body element named after this operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetTXTRecords", Namespace = "http://galranex.com/", Order = 0)]
        public Galranex.ResolverService.GetTXTRecordsRequestBody Body;

        public GetTXTRecordsRequest()
        {
        }

        public GetTXTRecordsRequest(Galranex.ResolverService.GetTXTRecordsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://galranex.com/")]
    public partial class GetTXTRecordsRequestBody
    {
        /// <summary>
        /// Null is omitted from the XML, as in ResolveRequestBody.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string domainName;

        public GetTXTRecordsRequestBody()
        {
        }

        public GetTXTRecordsRequestBody(string domainName)
        {
            this.domainName = domainName;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetTXTRecordsResponse
    {
        /// <summary>
        /// Names the response body element of GetTXTRecords.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetTXTRecordsResponse", Namespace = "http://galranex.com/", Order = 0)]
        public Galranex.ResolverService.GetTXTRecordsResponseBody Body;

        public GetTXTRecordsResponse()
        {
        }

        public GetTXTRecordsResponse(Galranex.ResolverService.GetTXTRecordsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://galranex.com/")]
    public partial class GetTXTRecordsResponseBody
    {
        /// <summary>
        /// Null when the reply carries no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public Galranex.ResolverService.ArrayOfString GetTXTRecordsResult;

        public GetTXTRecordsResponseBody()
        {
        }

        public GetTXTRecordsResponseBody(Galranex.ResolverService.ArrayOfString GetTXTRecordsResult)
        {
            this.GetTXTRecordsResult = GetTXTRecordsResult;
        }
    }

    // Mono's WCF does not read the message-contract replies of Task-based operations, so the client makes its calls
    // through this synchronous form of the same contract (same actions, messages and endpoint).
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://galranex.com/", ConfigurationName = "Galranex.ResolverService.ResolverServiceSoap")]
    internal interface ResolverServiceSoapSync
    {
        /// <summary>
        /// ReplyAction "*" accepts the reply whatever action it is marked with.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://galranex.com/Resolve", ReplyAction = "*")]
        Galranex.ResolverService.ResolveResponse Resolve(Galranex.ResolverService.ResolveRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://galranex.com/GetTXTRecords", ReplyAction = "*")]
        Galranex.ResolverService.GetTXTRecordsResponse GetTXTRecords(Galranex.ResolverService.GetTXTRecordsRequest request);
    }

    public partial class ResolverServiceSoapClient : System.ServiceModel.ClientBase<Galranex.ResolverService.ResolverServiceSoap>, Galranex.ResolverService.ResolverServiceSoap
    {
        /// <summary>
        /// Its single member's name is the configuration name handed to the base constructor.
        /// </summary>
        public enum EndpointConfiguration
        {
            ResolverServiceSoap,
        }

        /// <summary>
        /// Created on first use by SyncChannel and then reused for every call of this client.
        /// </summary>
        private ResolverServiceSoapSync syncChannel;

        /// <summary>
        /// The enum value becomes the endpoint name, "ResolverServiceSoap", looked up in the config
        /// file.
        /// </summary>
        public ResolverServiceSoapClient(EndpointConfiguration endpointConfiguration) :
                base(endpointConfiguration.ToString())
        {
        }

        private ResolverServiceSoapSync SyncChannel
        {
            get
            {
                if (syncChannel == null)
                    syncChannel = new System.ServiceModel.ChannelFactory<ResolverServiceSoapSync>(Endpoint.Binding, Endpoint.Address).CreateChannel();
                return syncChannel;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galranex.ResolverService.ResolveResponse> Galranex.ResolverService.ResolverServiceSoap.ResolveAsync(Galranex.ResolverService.ResolveRequest request)
        {
            // The blocking call occupies a pool thread; a SOAP fault or timeout surfaces when the
            // task is awaited.
            return System.Threading.Tasks.Task.Run(() => SyncChannel.Resolve(request));
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galranex.ResolverService.GetTXTRecordsResponse> Galranex.ResolverService.ResolverServiceSoap.GetTXTRecordsAsync(Galranex.ResolverService.GetTXTRecordsRequest request)
        {
            // Runs like ResolveAsync, on a pool thread over the same cached channel.
            return System.Threading.Tasks.Task.Run(() => SyncChannel.GetTXTRecords(request));
        }

        /// <summary>
        /// Builds the request from a bare domain name and goes through the explicit implementation,
        /// which is reachable only through the interface cast.
        /// </summary>
        public System.Threading.Tasks.Task<Galranex.ResolverService.GetTXTRecordsResponse> GetTXTRecordsAsync(string domainName)
        {
            Galranex.ResolverService.GetTXTRecordsRequest inValue = new Galranex.ResolverService.GetTXTRecordsRequest();
            inValue.Body = new Galranex.ResolverService.GetTXTRecordsRequestBody();
            inValue.Body.domainName = domainName;
            return ((Galranex.ResolverService.ResolverServiceSoap)(this)).GetTXTRecordsAsync(inValue);
        }
    }
}

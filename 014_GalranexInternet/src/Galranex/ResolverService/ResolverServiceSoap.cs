namespace Galranex.ResolverService
{
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://galranex.com/", ConfigurationName = "Galranex.ResolverService.ResolverServiceSoap")]
    public interface ResolverServiceSoap
    {

        [System.ServiceModel.OperationContractAttribute(Action = "http://galranex.com/Resolve", ReplyAction = "*")]
        System.Threading.Tasks.Task<Galranex.ResolverService.ResolveResponse> ResolveAsync(Galranex.ResolverService.ResolveRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://galranex.com/GetTXTRecords", ReplyAction = "*")]
        System.Threading.Tasks.Task<Galranex.ResolverService.GetTXTRecordsResponse> GetTXTRecordsAsync(Galranex.ResolverService.GetTXTRecordsRequest request);
    }
}

// Client of the maker's validation web service (Validation.asmx) for MailServerUI, as wsdl.exe / "Add Web Reference" generates it.
// Its default address is the setting MailServerUi_com_galranex_www_Validation.
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace MailServerUi.com.galranex.www
{
    [System.Diagnostics.DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ValidationSoap", Namespace = "http://www.galranex.com/")]
    public partial class Validation : SoapHttpClientProtocol
    {
        public Validation()
        {
            this.Url = global::MailServerUi.Properties.Settings.Default.MailServerUi_com_galranex_www_Validation;
        }

        [SoapDocumentMethod("http://www.galranex.com/SubmitTrialWithVersion", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SubmitTrialWithVersion(int pgmId, string machineModifier, string version)
        {
            object[] results = this.Invoke("SubmitTrialWithVersion", new object[] { pgmId, machineModifier, version });
            return ((string)(results[0]));
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [DesignerCategory("code")]
    public partial class RegisterWithVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal RegisterWithVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
}

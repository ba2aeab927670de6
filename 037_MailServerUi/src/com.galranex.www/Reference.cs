// Client of the maker's validation web service (Validation.asmx) for MailServerUI, as wsdl.exe / "Add Web Reference" generates it.
// Its default address is the setting MailServerUi_com_galranex_www_Validation.
using System.ComponentModel;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace MailServerUi.com.galranex.www
{
    [System.Diagnostics.DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ValidationSoap", Namespace = "http://www.galranex.com/")]
    public partial class Validation : SoapHttpClientProtocol
    {
        /// <summary>
        /// Created on the first RegisterWithVersionAsync call and then reused, so every
        /// asynchronous call completes through the same OnRegisterWithVersionOperationCompleted
        /// callback.
        /// </summary>
        private SendOrPostCallback RegisterWithVersionOperationCompleted;

        public Validation()
        {
            // Each new instance starts at the configured address; callers can change Url
            // afterwards, before any call, to reach another endpoint.
            this.Url = global::MailServerUi.Properties.Settings.Default.MailServerUi_com_galranex_www_Validation;
        }

        [SoapDocumentMethod("http://www.galranex.com/SubmitTrialWithVersion", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SubmitTrialWithVersion(int pgmId, string machineModifier, string version)
        {
            // Invoke blocks until the SOAP reply arrives and returns the response values in order,
            // with element 0 holding the method's return. The cast yields null when that element
            // is null and throws when it is not a string; a SOAP fault surfaces as a
            // SoapException.
            object[] results = this.Invoke("SubmitTrialWithVersion", new object[] { pgmId, machineModifier, version });
            return ((string)(results[0]));
        }

        public event RegisterWithVersionCompletedEventHandler RegisterWithVersionCompleted;

        [SoapDocumentMethod("http://www.galranex.com/RegisterWithVersion", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RegisterWithVersion(int pgmId, string license, string accountEmail, string version)
        {
            // Same blocking pattern as SubmitTrialWithVersion; only this operation has an
            // asynchronous form here.
            object[] results = this.Invoke("RegisterWithVersion", new object[] { pgmId, license, accountEmail, version });
            return ((string)(results[0]));
        }

        public void RegisterWithVersionAsync(int pgmId, string license, string accountEmail, string version)
        {
            if ((this.RegisterWithVersionOperationCompleted == null))
                this.RegisterWithVersionOperationCompleted = new SendOrPostCallback(this.OnRegisterWithVersionOperationCompleted);
            // Returns at once with a null userState, so every completion carries the same
            // UserState; the result comes back through the callback created above.
            this.InvokeAsync("RegisterWithVersion", new object[] { pgmId, license, accountEmail, version }, this.RegisterWithVersionOperationCompleted, null);
        }

        private void OnRegisterWithVersionOperationCompleted(object arg)
        {
            // With no subscriber the outcome is dropped, error included, so callers must attach to
            // RegisterWithVersionCompleted before calling RegisterWithVersionAsync.
            if ((this.RegisterWithVersionCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.RegisterWithVersionCompleted(this, new RegisterWithVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    public delegate void RegisterWithVersionCompletedEventHandler(object sender, RegisterWithVersionCompletedEventArgs e);

    [System.Diagnostics.DebuggerStepThrough()]
    [DesignerCategory("code")]
    public partial class RegisterWithVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal RegisterWithVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// RaiseExceptionIfNecessary throws a TargetInvocationException wrapping Error when the
        /// call failed and an InvalidOperationException when it was cancelled, so check Error and
        /// Cancelled before reading Result.
        /// </summary>
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
}

// Client of the maker's validation web service (Validation.asmx), as wsdl.exe / "Add Web Reference" generates it.
// Its address is the setting Galranex_Service_Mail_com_galranex_www_Validation of Galranex.Service.Mail.exe.config.
using System;
using System.ComponentModel;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Galranex.Service.Mail.com.galranex.www
{
    [System.Diagnostics.DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ValidationSoap", Namespace = "http://www.galranex.com/")]
    public partial class Validation : SoapHttpClientProtocol
    {
        /// <summary>
        /// Completion callbacks, one per web method; each is created on the first asynchronous call
        /// of its method and reused for later calls.
        /// </summary>
        private SendOrPostCallback RegisterStartupWithDbEngineOperationCompleted;
        private SendOrPostCallback RegisterStopWithDbEngineOperationCompleted;
        private SendOrPostCallback SubmitInstallOperationCompleted;
        private SendOrPostCallback SubmitUninstallOperationCompleted;

        /// <summary>
        /// The endpoint comes from the settings, so editing the config file, or setting Url after
        /// construction, points the client at another server.
        /// </summary>
        public Validation()
        {
            this.Url = global::Galranex.Service.Mail.Properties.Settings.Default.Galranex_Service_Mail_com_galranex_www_Validation;
        }

        /// <summary>
        /// Raised when the matching ...Async call finishes; with no handler attached, its result
        /// and any error are discarded.
        /// </summary>
        public event RegisterStartupWithDbEngineCompletedEventHandler RegisterStartupWithDbEngineCompleted;
        public event RegisterStopWithDbEngineCompletedEventHandler RegisterStopWithDbEngineCompleted;
        public event SubmitInstallCompletedEventHandler SubmitInstallCompleted;
        public event SubmitUninstallCompletedEventHandler SubmitUninstallCompleted;

        /// <summary>
        /// Document/literal wrapped SOAP call; the SOAP action and the request and response
        /// namespaces must match those the service declares.
        /// </summary>
        [SoapDocumentMethod("http://www.galranex.com/RegisterStartupWithDbEngine", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RegisterStartupWithDbEngine(int pgmId, string license, string version, bool isLicensed, DateTime expires, string dbEngine)
        {
            // Invoke pairs the array with this method's parameters by position, so their order
            // must follow the signature; it blocks until the response arrives and throws on a SOAP
            // fault.
            object[] results = this.Invoke("RegisterStartupWithDbEngine", new object[] { pgmId, license, version, isLicensed, expires, dbEngine });
            // For this method the result array holds only the return value, at index 0.
            return ((string)(results[0]));
        }

        /// <summary>
        /// This overload passes null as the user state, so its completion carries no UserState to
        /// tell it apart from other pending calls.
        /// </summary>
        public void RegisterStartupWithDbEngineAsync(int pgmId, string license, string version, bool isLicensed, DateTime expires, string dbEngine)
        {
            this.RegisterStartupWithDbEngineAsync(pgmId, license, version, isLicensed, expires, dbEngine, null);
        }

        public void RegisterStartupWithDbEngineAsync(int pgmId, string license, string version, bool isLicensed, DateTime expires, string dbEngine, object userState)
        {
            // The delegate is built only when first needed, so methods that are never called
            // asynchronously never create one.
            if ((this.RegisterStartupWithDbEngineOperationCompleted == null))
                this.RegisterStartupWithDbEngineOperationCompleted = new SendOrPostCallback(this.OnRegisterStartupWithDbEngineOperationCompleted);
            // InvokeAsync returns at once; the callback runs when the response or error arrives,
            // posted to the synchronization context that was current at this call, if there is
            // one.
            this.InvokeAsync("RegisterStartupWithDbEngine", new object[] { pgmId, license, version, isLicensed, expires, dbEngine }, this.RegisterStartupWithDbEngineOperationCompleted, userState);
        }

        /// <summary>
        /// Turns the protocol's generic completion data into the typed event args; the error,
        /// cancellation flag and user state pass through unchanged.
        /// </summary>
        private void OnRegisterStartupWithDbEngineOperationCompleted(object arg)
        {
            if ((this.RegisterStartupWithDbEngineCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // InvokeAsync hands this callback an InvokeCompletedEventArgs, which the cast
                // relies on.
                this.RegisterStartupWithDbEngineCompleted(this, new RegisterStartupWithDbEngineCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethod("http://www.galranex.com/RegisterStopWithDbEngine", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RegisterStopWithDbEngine(int pgmId, string license, string version, bool isLicensed, DateTime expires, string dbEngine)
        {
            // Same calling pattern and parameters as RegisterStartupWithDbEngine; only the SOAP
            // method name differs.
            object[] results = this.Invoke("RegisterStopWithDbEngine", new object[] { pgmId, license, version, isLicensed, expires, dbEngine });
            return ((string)(results[0]));
        }

        /// <summary>
        /// Unlike RegisterStartupWithDbEngineAsync, this method has no overload without userState.
        /// </summary>
        public void RegisterStopWithDbEngineAsync(int pgmId, string license, string version, bool isLicensed, DateTime expires, string dbEngine, object userState)
        {
            if ((this.RegisterStopWithDbEngineOperationCompleted == null))
                this.RegisterStopWithDbEngineOperationCompleted = new SendOrPostCallback(this.OnRegisterStopWithDbEngineOperationCompleted);
            this.InvokeAsync("RegisterStopWithDbEngine", new object[] { pgmId, license, version, isLicensed, expires, dbEngine }, this.RegisterStopWithDbEngineOperationCompleted, userState);
        }

        private void OnRegisterStopWithDbEngineOperationCompleted(object arg)
        {
            if ((this.RegisterStopWithDbEngineCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // Results reaches the args unread; the string is taken out only when a handler
                // reads Result.
                this.RegisterStopWithDbEngineCompleted(this, new RegisterStopWithDbEngineCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethod("http://www.galranex.com/SubmitInstall", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SubmitInstall(int pgmId, string license, string version)
        {
            // Three-argument call; results[0] holds the string the service returns.
            object[] results = this.Invoke("SubmitInstall", new object[] { pgmId, license, version });
            return ((string)(results[0]));
        }

        /// <summary>
        /// userState comes back in the completion args and is the value CancelAsync uses to pick
        /// which call to cancel.
        /// </summary>
        public void SubmitInstallAsync(int pgmId, string license, string version, object userState)
        {
            if ((this.SubmitInstallOperationCompleted == null))
                this.SubmitInstallOperationCompleted = new SendOrPostCallback(this.OnSubmitInstallOperationCompleted);
            // Shares the callback field checked above, so repeated calls reuse one delegate.
            this.InvokeAsync("SubmitInstall", new object[] { pgmId, license, version }, this.SubmitInstallOperationCompleted, userState);
        }

        private void OnSubmitInstallOperationCompleted(object arg)
        {
            if ((this.SubmitInstallCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // The handler runs on the posted context, not on the thread that started the call.
                this.SubmitInstallCompleted(this, new SubmitInstallCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethod("http://www.galranex.com/SubmitUninstall", RequestNamespace = "http://www.galranex.com/", ResponseNamespace = "http://www.galranex.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SubmitUninstall(int pgmId, string license, string version)
        {
            // Mirrors SubmitInstall, with SubmitUninstall as the SOAP method name.
            object[] results = this.Invoke("SubmitUninstall", new object[] { pgmId, license, version });
            return ((string)(results[0]));
        }

        public void SubmitUninstallAsync(int pgmId, string license, string version, object userState)
        {
            if ((this.SubmitUninstallOperationCompleted == null))
                this.SubmitUninstallOperationCompleted = new SendOrPostCallback(this.OnSubmitUninstallOperationCompleted);
            // Like the other asynchronous methods, it returns before the server answers; results
            // arrive only through SubmitUninstallCompleted.
            this.InvokeAsync("SubmitUninstall", new object[] { pgmId, license, version }, this.SubmitUninstallOperationCompleted, userState);
        }

        private void OnSubmitUninstallOperationCompleted(object arg)
        {
            if ((this.SubmitUninstallCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // The user state given to SubmitUninstallAsync comes back here unchanged.
                this.SubmitUninstallCompleted(this, new SubmitUninstallCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Hides the base method but only forwards to it; the pending call started with this
        /// userState then completes with Cancelled set.
        /// </summary>
        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }
    }

    /// <summary>
    /// Handler signatures for the four completion events; each receives the client as sender.
    /// </summary>
    public delegate void RegisterStartupWithDbEngineCompletedEventHandler(object sender, RegisterStartupWithDbEngineCompletedEventArgs e);
    public delegate void RegisterStopWithDbEngineCompletedEventHandler(object sender, RegisterStopWithDbEngineCompletedEventArgs e);
    public delegate void SubmitInstallCompletedEventHandler(object sender, SubmitInstallCompletedEventArgs e);
    public delegate void SubmitUninstallCompletedEventHandler(object sender, SubmitUninstallCompletedEventArgs e);

    [DesignerCategory("code")]
    public partial class RegisterStartupWithDbEngineCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Result array from the protocol; index 0 holds the service's return value.
        /// </summary>
        private object[] results;
        internal RegisterStartupWithDbEngineCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// RaiseExceptionIfNecessary throws when the call failed or was cancelled, so check Error
        /// and Cancelled before reading Result.
        /// </summary>
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [DesignerCategory("code")]
    public partial class RegisterStopWithDbEngineCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        internal RegisterStopWithDbEngineCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same guard as RegisterStartupWithDbEngineCompletedEventArgs.Result.
        /// </summary>
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [DesignerCategory("code")]
    public partial class SubmitInstallCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        internal SubmitInstallCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Throws for a failed or cancelled SubmitInstall call instead of returning a string.
        /// </summary>
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [DesignerCategory("code")]
    public partial class SubmitUninstallCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        internal SubmitUninstallCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Throws for a failed or cancelled SubmitUninstall call instead of returning a string.
        /// </summary>
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
}

namespace ERespondentN.ServiceRcLogger {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ClientException", Namespace="VELSALIX")]
    public partial class ClientException : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Type { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StackTrace { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Source { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientVersion { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Date { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceLoggerClient : System.ServiceModel.ClientBase<ERespondentN.ServiceRcLogger.IServiceLogger>, ERespondentN.ServiceRcLogger.IServiceLogger {
        
        public ServiceLoggerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(ERespondentN.ServiceRC.ServiceReceiveClient.GetBindingForEndpoint(endpointConfigurationName), remoteAddress) {
        }
        
        public void TrackException(ERespondentN.ServiceRcLogger.ClientException ex) {
            base.Channel.TrackException(ex);
        }
    }
}

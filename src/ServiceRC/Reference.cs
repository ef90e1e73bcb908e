namespace ERespondentN.ServiceRC {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Message", Namespace="VELSALIX")]
    public partial class Message : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IdReport { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IdVersion { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Year { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Quarter { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Phase { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IndexForm { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Version Version { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string XmlData { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Ticket", Namespace="VELSALIX")]
    public partial class Ticket : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IdReport { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IdVersion { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ReceiveDate { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IndexForm { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Year { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Quarter { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Phase { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool FinalResultAsBoolean { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Detalization { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceReceiveClient : System.ServiceModel.ClientBase<ERespondentN.ServiceRC.IServiceReceive>, ERespondentN.ServiceRC.IServiceReceive {
        
        /// <summary>
        /// WCF on .NET reads no endpoints from the config file, so the endpoint name picks its
        /// binding here.
        /// </summary>
        public ServiceReceiveClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(GetBindingForEndpoint(endpointConfigurationName), remoteAddress) {
        }
        
        public ERespondentN.ServiceRC.Ticket Send(ERespondentN.ServiceRC.Message message) {
            return base.Channel.Send(message);
        }
        
        public int CheckConnection(string message) {
            return base.Channel.CheckConnection(message);
        }
        
        internal static System.ServiceModel.Channels.Binding GetBindingForEndpoint(string endpointConfigurationName) {
            if ((endpointConfigurationName == "wsBind_IServiceReceive") || (endpointConfigurationName == "wsBind_IServiceLogger")) {
                System.ServiceModel.WSHttpBinding result = new System.ServiceModel.WSHttpBinding(System.ServiceModel.SecurityMode.None);
                result.MaxReceivedMessageSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
    }
}

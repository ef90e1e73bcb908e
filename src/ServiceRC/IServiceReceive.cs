namespace ERespondentN.ServiceRC {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="VELSALIX", ConfigurationName="ServiceRC.IServiceReceive")]
    public interface IServiceReceive {
        
        [System.ServiceModel.OperationContractAttribute(Action="VELSALIX/IServiceReceive/Send", ReplyAction="VELSALIX/IServiceReceive/SendResponse")]
        ERespondentN.ServiceRC.Ticket Send(ERespondentN.ServiceRC.Message message);
        
        [System.ServiceModel.OperationContractAttribute(Action="VELSALIX/IServiceReceive/CheckConnection", ReplyAction="VELSALIX/IServiceReceive/CheckConnectionResponse")]
        int CheckConnection(string message);
    }
}

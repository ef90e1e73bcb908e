namespace ERespondentN.ServiceRcLogger {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="VELSALIX", ConfigurationName="ServiceRcLogger.IServiceLogger")]
    public interface IServiceLogger {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="VELSALIX/IServiceLogger/TrackException")]
        void TrackException(ERespondentN.ServiceRcLogger.ClientException ex);
    }
}

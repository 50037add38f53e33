namespace blobMgrService.blobMgrService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost/", ConfigurationName="blobMgrService.BLOBManagerServiceSoap")]
    public interface BLOBManagerServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/HelloWorld", ReplyAction="*")]
        global::blobMgrService.blobMgrService.HelloWorldResponse HelloWorld(global::blobMgrService.blobMgrService.HelloWorldRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/saveBLOB", ReplyAction="*")]
        global::blobMgrService.blobMgrService.saveBLOBResponse saveBLOB(global::blobMgrService.blobMgrService.saveBLOBRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/getBLOBLen", ReplyAction="*")]
        global::blobMgrService.blobMgrService.getBLOBLenResponse getBLOBLen(global::blobMgrService.blobMgrService.getBLOBLenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/getBLOB", ReplyAction="*")]
        global::blobMgrService.blobMgrService.getBLOBResponse getBLOB(global::blobMgrService.blobMgrService.getBLOBRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/getBLOBData", ReplyAction="*")]
        global::blobMgrService.blobMgrService.getBLOBDataResponse getBLOBData(global::blobMgrService.blobMgrService.getBLOBDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/delete", ReplyAction="*")]
        global::blobMgrService.blobMgrService.deleteResponse delete(global::blobMgrService.blobMgrService.deleteRequest request);
    }
}

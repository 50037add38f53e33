namespace blobMgrService.blobMgrService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost/", ConfigurationName="blobMgrService.BLOBManagerServiceSoap")]
    public interface BLOBManagerServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/HelloWorld", ReplyAction="*")]
        blobMgrService.blobMgrService.HelloWorldResponse HelloWorld(blobMgrService.blobMgrService.HelloWorldRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/saveBLOB", ReplyAction="*")]
        blobMgrService.blobMgrService.saveBLOBResponse saveBLOB(blobMgrService.blobMgrService.saveBLOBRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/getBLOBLen", ReplyAction="*")]
        blobMgrService.blobMgrService.getBLOBLenResponse getBLOBLen(blobMgrService.blobMgrService.getBLOBLenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/getBLOB", ReplyAction="*")]
        blobMgrService.blobMgrService.getBLOBResponse getBLOB(blobMgrService.blobMgrService.getBLOBRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/getBLOBData", ReplyAction="*")]
        blobMgrService.blobMgrService.getBLOBDataResponse getBLOBData(blobMgrService.blobMgrService.getBLOBDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/delete", ReplyAction="*")]
        blobMgrService.blobMgrService.deleteResponse delete(blobMgrService.blobMgrService.deleteRequest request);
    }
}

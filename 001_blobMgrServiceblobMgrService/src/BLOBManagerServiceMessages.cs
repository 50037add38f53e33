// Message contracts of BLOBManagerServiceSoap, in the form a service reference generates for the
// ASMX service blobMgrService.asmx: each body element is the operation (or <op>Response) in http://localhost/.
namespace blobMgrService.blobMgrService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class HelloWorldRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="HelloWorld", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.HelloWorldRequestBody Body;
        
        public HelloWorldRequest() {
        }
        
        public HelloWorldRequest(global::blobMgrService.blobMgrService.HelloWorldRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class HelloWorldRequestBody {
        
        public HelloWorldRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class HelloWorldResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="HelloWorldResponse", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.HelloWorldResponseBody Body;
        
        public HelloWorldResponse() {
        }
        
        public HelloWorldResponse(global::blobMgrService.blobMgrService.HelloWorldResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class HelloWorldResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string HelloWorldResult;
        
        public HelloWorldResponseBody() {
        }
        
        public HelloWorldResponseBody(string HelloWorldResult) {
            this.HelloWorldResult = HelloWorldResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class saveBLOBRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="saveBLOB", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.saveBLOBRequestBody Body;
        
        public saveBLOBRequest() {
        }
        
        public saveBLOBRequest(global::blobMgrService.blobMgrService.saveBLOBRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class saveBLOBRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string appID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string idBLOB;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public byte[] data;
        
        public saveBLOBRequestBody() {
        }
        
        public saveBLOBRequestBody(string appID, string idBLOB, byte[] data) {
            this.appID = appID;
            this.idBLOB = idBLOB;
            this.data = data;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class saveBLOBResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="saveBLOBResponse", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.saveBLOBResponseBody Body;
        
        public saveBLOBResponse() {
        }
        
        public saveBLOBResponse(global::blobMgrService.blobMgrService.saveBLOBResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class saveBLOBResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool saveBLOBResult;
        
        public saveBLOBResponseBody() {
        }
        
        public saveBLOBResponseBody(bool saveBLOBResult) {
            this.saveBLOBResult = saveBLOBResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getBLOBLenRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getBLOBLen", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.getBLOBLenRequestBody Body;
        
        public getBLOBLenRequest() {
        }
        
        public getBLOBLenRequest(global::blobMgrService.blobMgrService.getBLOBLenRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class getBLOBLenRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string appID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string idBLOB;
        
        public getBLOBLenRequestBody() {
        }
        
        public getBLOBLenRequestBody(string appID, string idBLOB) {
            this.appID = appID;
            this.idBLOB = idBLOB;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getBLOBLenResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getBLOBLenResponse", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.getBLOBLenResponseBody Body;
        
        public getBLOBLenResponse() {
        }
        
        public getBLOBLenResponse(global::blobMgrService.blobMgrService.getBLOBLenResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class getBLOBLenResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public long getBLOBLenResult;
        
        public getBLOBLenResponseBody() {
        }
        
        public getBLOBLenResponseBody(long getBLOBLenResult) {
            this.getBLOBLenResult = getBLOBLenResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getBLOBRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getBLOB", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.getBLOBRequestBody Body;
        
        public getBLOBRequest() {
        }
        
        public getBLOBRequest(global::blobMgrService.blobMgrService.getBLOBRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class getBLOBRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string appID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string idBLOB;
        
        public getBLOBRequestBody() {
        }
        
        public getBLOBRequestBody(string appID, string idBLOB) {
            this.appID = appID;
            this.idBLOB = idBLOB;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getBLOBResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getBLOBResponse", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.getBLOBResponseBody Body;
        
        public getBLOBResponse() {
        }
        
        public getBLOBResponse(global::blobMgrService.blobMgrService.getBLOBResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class getBLOBResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] getBLOBResult;
        
        public getBLOBResponseBody() {
        }
        
        public getBLOBResponseBody(byte[] getBLOBResult) {
            this.getBLOBResult = getBLOBResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getBLOBDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getBLOBData", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.getBLOBDataRequestBody Body;
        
        public getBLOBDataRequest() {
        }
        
        public getBLOBDataRequest(global::blobMgrService.blobMgrService.getBLOBDataRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class getBLOBDataRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string appID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string idBLOB;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public long offset;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int count;
        
        public getBLOBDataRequestBody() {
        }
        
        public getBLOBDataRequestBody(string appID, string idBLOB, long offset, int count) {
            this.appID = appID;
            this.idBLOB = idBLOB;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getBLOBDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getBLOBDataResponse", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.getBLOBDataResponseBody Body;
        
        public getBLOBDataResponse() {
        }
        
        public getBLOBDataResponse(global::blobMgrService.blobMgrService.getBLOBDataResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class getBLOBDataResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] getBLOBDataResult;
        
        public getBLOBDataResponseBody() {
        }
        
        public getBLOBDataResponseBody(byte[] getBLOBDataResult) {
            this.getBLOBDataResult = getBLOBDataResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class deleteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="delete", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.deleteRequestBody Body;
        
        public deleteRequest() {
        }
        
        public deleteRequest(global::blobMgrService.blobMgrService.deleteRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class deleteRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string appID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string idBLOB;
        
        public deleteRequestBody() {
        }
        
        public deleteRequestBody(string appID, string idBLOB) {
            this.appID = appID;
            this.idBLOB = idBLOB;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class deleteResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="deleteResponse", Namespace="http://localhost/", Order=0)]
        public global::blobMgrService.blobMgrService.deleteResponseBody Body;
        
        public deleteResponse() {
        }
        
        public deleteResponse(global::blobMgrService.blobMgrService.deleteResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/")]
    public partial class deleteResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool deleteResult;
        
        public deleteResponseBody() {
        }
        
        public deleteResponseBody(bool deleteResult) {
            this.deleteResult = deleteResult;
        }
    }
}

// Stand-in for the BLOB manager SOAP service (the outside ASMX server blobMgrService.asmx that
// 001's BLOBManagerServiceSoap calls). Keeps each BLOB as the file <root>/<appID>/<idBLOB>.bblob.
using System;
using System.IO;
using System.ServiceModel;
using blobMgrService.blobMgrService;

namespace BLOBManagerServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BLOBManagerService : BLOBManagerServiceSoap
    {
        readonly string root;

        public BLOBManagerService(string aRoot)
        {
            root = aRoot;
        }

        string blobFile(string aAppID, string aIdBLOB)
        {
            return Path.Combine(Path.Combine(root, aAppID), aIdBLOB + ".bblob");
        }

        public HelloWorldResponse HelloWorld(HelloWorldRequest request)
        {
            return new HelloWorldResponse(new HelloWorldResponseBody("Hello World"));
        }

        public saveBLOBResponse saveBLOB(saveBLOBRequest request)
        {
            var b = request.Body;
            string file = blobFile(b.appID, b.idBLOB);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, b.data ?? new byte[0]);
            return new saveBLOBResponse(new saveBLOBResponseBody(true));
        }

        public getBLOBLenResponse getBLOBLen(getBLOBLenRequest request)
        {
            var f = new FileInfo(blobFile(request.Body.appID, request.Body.idBLOB));
            return new getBLOBLenResponse(new getBLOBLenResponseBody(f.Exists ? f.Length : -1));
        }

        public getBLOBResponse getBLOB(getBLOBRequest request)
        {
            string file = blobFile(request.Body.appID, request.Body.idBLOB);
            return new getBLOBResponse(new getBLOBResponseBody(File.Exists(file) ? File.ReadAllBytes(file) : null));
        }

        public getBLOBDataResponse getBLOBData(getBLOBDataRequest request)
        {
            var b = request.Body;
            string file = blobFile(b.appID, b.idBLOB);
            if (!File.Exists(file))
                return new getBLOBDataResponse(new getBLOBDataResponseBody(null));
            using (var fs = File.OpenRead(file))
            {
                long offset = Math.Min(Math.Max(b.offset, 0), fs.Length);
                var chunk = new byte[Math.Max(0, Math.Min(b.count, fs.Length - offset))];
                fs.Position = offset;
                int read = 0;
                while (read < chunk.Length)
                    read += fs.Read(chunk, read, chunk.Length - read);
                return new getBLOBDataResponse(new getBLOBDataResponseBody(chunk));
            }
        }

        public deleteResponse delete(deleteRequest request)
        {
            string file = blobFile(request.Body.appID, request.Body.idBLOB);
            bool exists = File.Exists(file);
            if (exists) File.Delete(file);
            return new deleteResponse(new deleteResponseBody(exists));
        }
    }
}

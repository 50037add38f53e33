using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using blobMgrService.blobMgrService;
using Xunit;

namespace BlobMgrService.Tests
{
    // Starts the stand-in BLOB server on a free loopback port with a temp root, and a WCF client on it.
    public class BlobServerFixture : IDisposable
    {
        /// <summary>
        /// Deleted with its contents in Dispose.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "blobmgr_" + Guid.NewGuid().ToString("N"));
        public readonly ServiceHost Host;
        public readonly ChannelFactory<BLOBManagerServiceSoap> Factory;
        public readonly BLOBManagerServiceSoap Client;

        public BlobServerFixture()
        {
            // Port 0 gives a free loopback port. The listener is stopped so the server can bind
            // it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Host = BLOBManagerServer.Program.Start(Root, port);
            // The BasicHttpBinding default limits for message size and array length are far below
            // the 300 KiB BLOB, so both are raised to 64 MiB.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 64 * 1024 * 1024 };
            binding.ReaderQuotas.MaxArrayLength = 64 * 1024 * 1024;
            Factory = new ChannelFactory<BLOBManagerServiceSoap>(binding,
                new EndpointAddress("http://127.0.0.1:" + port + "/blobMgrService.asmx"));
            Client = Factory.CreateChannel();
        }

        public void Dispose()
        {
            // Abort closes the channel without waiting on or throwing for an open or faulted
            // channel.
            Factory.Abort();
            Host.Close();
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// One server is shared by both tests, which use different BLOB names.
    /// </summary>
    public class BlobMgrServiceTests : IClassFixture<BlobServerFixture>
    {
        readonly BlobServerFixture fx;
        public BlobMgrServiceTests(BlobServerFixture aFx) { fx = aFx; }

        [Fact]
        public void B1_StoreMeasureReadChunkAndDeleteBLOB()
        {
            var c = fx.Client;
            Assert.Equal("Hello World", c.HelloWorld(new HelloWorldRequest(new HelloWorldRequestBody())).Body.HelloWorldResult);

            var data = new byte[300 * 1024];
            new Random(12).NextBytes(data);
            Assert.True(c.saveBLOB(new saveBLOBRequest(new saveBLOBRequestBody("MyApp_TEST", "doc1", data))).Body.saveBLOBResult);
            Assert.True(File.Exists(Path.Combine(fx.Root, "MyApp_TEST", "doc1.bblob")));

            Assert.Equal(data.Length, c.getBLOBLen(new getBLOBLenRequest(new getBLOBLenRequestBody("MyApp_TEST", "doc1"))).Body.getBLOBLenResult);
            Assert.Equal(data, c.getBLOB(new getBLOBRequest(new getBLOBRequestBody("MyApp_TEST", "doc1"))).Body.getBLOBResult);
            // 4096 bytes from offset 100000 lie inside the 307200-byte BLOB.
            byte[] chunk = c.getBLOBData(new getBLOBDataRequest(new getBLOBDataRequestBody("MyApp_TEST", "doc1", 100000, 4096))).Body.getBLOBDataResult;
            Assert.Equal(data.Skip(100000).Take(4096).ToArray(), chunk);

            Assert.True(c.delete(new deleteRequest(new deleteRequestBody("MyApp_TEST", "doc1"))).Body.deleteResult);
            // A deleted BLOB reports length -1, the same as one never stored.
            Assert.Equal(-1, c.getBLOBLen(new getBLOBLenRequest(new getBLOBLenRequestBody("MyApp_TEST", "doc1"))).Body.getBLOBLenResult);
        }

        [Fact]
        public void B1_MissingBLOBHasNoLengthNoDataAndIsNotDeleted()
        {
            var c = fx.Client;
            Assert.Equal(-1, c.getBLOBLen(new getBLOBLenRequest(new getBLOBLenRequestBody("MyApp_TEST", "nothere"))).Body.getBLOBLenResult);
            Assert.Null(c.getBLOB(new getBLOBRequest(new getBLOBRequestBody("MyApp_TEST", "nothere"))).Body.getBLOBResult);
            Assert.False(c.delete(new deleteRequest(new deleteRequestBody("MyApp_TEST", "nothere"))).Body.deleteResult);
        }
    }
}

// Stand-in for the host of the BLOB manager SOAP service (IIS serving blobMgrService.asmx):
// serves BLOBManagerService with WCF over BasicHttpBinding on http://127.0.0.1:<port>/blobMgrService.asmx.
// Usage: BLOBManagerServer <rootFolder> <port>   (runs until Enter; with no input, until killed)
using System;
using System.ServiceModel;
using blobMgrService.blobMgrService;

namespace BLOBManagerServer
{
    public static class Program
    {
        // Big enough for BLOBs of some MB in one message (the defaults stop at 64 KB / 16 KB arrays).
        public static BasicHttpBinding CreateBinding()
        {
            var binding = new BasicHttpBinding();
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;   // listen on the address given, not all
            binding.MaxReceivedMessageSize = 64 * 1024 * 1024;
            binding.ReaderQuotas.MaxArrayLength = 64 * 1024 * 1024;
            return binding;
        }

        public static ServiceHost Start(string aRoot, int aPort)
        {
            var host = new ServiceHost(new BLOBManagerService(aRoot));
            host.AddServiceEndpoint(typeof(BLOBManagerServiceSoap), CreateBinding(),
                new Uri("http://127.0.0.1:" + aPort + "/blobMgrService.asmx"));
            host.Open();
            return host;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: BLOBManagerServer <rootFolder> <port>");
                return 1;
            }
            ServiceHost host = Start(args[0], int.Parse(args[1]));
            Console.WriteLine("BLOB server on http://127.0.0.1:" + args[1] + "/blobMgrService.asmx, root " + args[0]);
            if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            host.Close();
            return 0;
        }
    }
}

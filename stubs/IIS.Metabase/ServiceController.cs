// Stand-in for System.ServiceProcess.ServiceController as 008_NETIISTool uses it on IIS 5 (the W3SVC service):
// only the members IISManager calls. The service's state is the <Service Name Status> element of the IIS
// stand-in's metabase file (Metabase.cs); Stop, Start and Continue change it there.
using System;
using System.DirectoryServices;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        readonly string name;
        ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            this.name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                    Refresh();
                return status.Value;
            }
        }

        public void Refresh()
        {
            status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)Service(Metabase.Load()).Attribute("Status"));
        }

        XElement Service(XDocument aDoc)
        {
            XElement lService = aDoc.Root.Elements("Service").FirstOrDefault(s =>
                string.Equals((string)s.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            if (lService == null)
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            return lService;
        }

        // Moves the service from one of aFrom to aTo, or throws as the service control manager refuses it.
        void Change(string aVerb, ServiceControllerStatus aTo, params ServiceControllerStatus[] aFrom)
        {
            XDocument lDoc = Metabase.Load();
            XElement lService = Service(lDoc);
            ServiceControllerStatus lNow = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)lService.Attribute("Status"));
            if (!aFrom.Contains(lNow))
                throw new InvalidOperationException("Cannot " + aVerb + " " + name + " service on computer '.'.");
            lService.SetAttributeValue("Status", aTo.ToString());
            Metabase.Save(lDoc);
        }

        public void Stop()
        {
            Change("stop", ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
        }

        public void Start()
        {
            Change("start", ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
        }

        public void Continue()
        {
            Change("resume", ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            for (Refresh(); Status != desiredStatus; Refresh())
                Thread.Sleep(250);
        }

        public void Close()
        {
            status = null;
        }
    }
}

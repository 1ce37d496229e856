/*
 * Installer that the installation tools find through RunInstaller. It registers the service under
 * the LocalSystem account, with the same name EPOSWindowsService sets; the two names must stay
 * equal.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DORRERIO.ServiceModel
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            // run as local system account
            process.Account = ServiceAccount.LocalSystem;

            service = new ServiceInstaller();
            service.ServiceName = "EDPOSSVR";
            service.DisplayName = "DORRERIO EFTPOS Service";
            service.Description = "An adapter for EFTPOS communication.";

            //must be the last thing to do
            Installers.Add(process);
            Installers.Add(service);
        }
    }
}

/*
 * Entry point that hands a single AgentMaintService to ServiceBase.Run, which blocks while the
 * service control manager drives it.
 */
using System.ServiceProcess;

namespace dradaria.agent.UpdateClient
{
    static class AgentMaintLauncher
    {
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new AgentMaintService()};
            ServiceBase.Run(ServicesToRun);
        }
    }
}

/*
 * Windows service that takes its name from the shared constants and runs an UpdateController for
 * its lifetime. OnStart creates and starts a new controller. OnStop stops it only if OnStart has
 * already created one, so a stop that arrives before any start does nothing.
 */
using System.ComponentModel;
using System.ServiceProcess;

using log4net;

namespace dradaria.agent.UpdateClient
{
    class AgentMaintService : ServiceBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AgentMaintService));

        private IContainer components;
        /// <summary>
        /// Stays null until OnStart runs, which is why OnStop checks it before calling stop.
        /// </summary>
        private UpdateController controller = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = dradaria.agent.common.Constants.AGENT_MAINTENANCE_SERVICENAME;
        }

        public AgentMaintService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            controller = new UpdateController();
            controller.start();
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("***** Successfully started Agent Maintenance Service ****");
            }
        }

        protected override void OnStop()
        {
            if (controller != null)
            {
                controller.stop();
            }
        }
    
    }
}

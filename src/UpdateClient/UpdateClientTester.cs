/*
 * Console harness that runs an UpdateController outside the service host. It starts the
 * controller, checks a flag every ten seconds, and stops the controller after Ctrl-C sets that
 * flag.
 */
using System;
using System.Threading;

using dradaria.agent.UpdateClient;

namespace dradaria.agent.UpdateClient
{
    public class UpdateClientTester
    {
        private static void Main()
        {
            // Start update controller
            UpdateController c = new UpdateController();
            bool stopAgentMaintFlag = false;

            // Attach Ctr-C event handler
            Console.CancelKeyPress += new ConsoleCancelEventHandler(delegate(object sender, ConsoleCancelEventArgs e)
            {
                Console.WriteLine(" Ctr-C signal received. Stop agent maint and exit.");
                // Cancelling the event keeps the process alive, so the loop below can still call
                // stop before exiting.
                e.Cancel = true;
                if (!stopAgentMaintFlag)
                {
                    stopAgentMaintFlag = true;
                }
            });

            c.start();

            Console.WriteLine(" Controller started. *************");

            // Start an infinite loop until stop flag is set
            while (!stopAgentMaintFlag)
            {
                // The stop can follow Ctrl-C by up to ten seconds.
                Thread.Sleep(10000);
            }

            c.stop();
        }
    }
}

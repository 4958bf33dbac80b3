/*
 * Shared service names; AgentMaintService uses AGENT_MAINTENANCE_SERVICENAME as its ServiceName.
 * Because they are static readonly rather than const, callers read them at run time instead of
 * having the values copied in.
 */
namespace dradaria.agent.common
{
    /// <summary>
    /// Use it to define shared constants
    /// </summary>
    public static class Constants
    {
        public static readonly string AGENT_SERVICENAME = "Windows Agent Service";
        public static readonly string WSP_SERVICENAME = "Windows Software Probe Service";
        public static readonly string AGENT_MAINTENANCE_SERVICENAME = "Windows Agent Maintenance Service";
        public static readonly string WSP_MAINTENANCE_SERVICENAME = "Windows Software Probe Maintenance Service";
    }
}

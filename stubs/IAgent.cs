// Stand-in for the Torritix TechHub agent framework's IAgent, which the agent hands to each plug-in it loads.
namespace Torritix.Client.Framework.Interfaces;

/// <summary> The agent that loads a plug-in. </summary>
public interface IAgent;

/// <summary> Stand-in agent that an example host or a test hands to a plug-in. </summary>
public sealed class StandInAgent : IAgent;

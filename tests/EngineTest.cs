using UnityStandIn;

// Each test starts from a reset engine (the engine stand-in is static state), its log kept quiet.
public abstract class EngineTest
{
    protected EngineTest()
    {
        EngineHost.Reset();
        EngineHost.EchoLogs = false;
    }
}

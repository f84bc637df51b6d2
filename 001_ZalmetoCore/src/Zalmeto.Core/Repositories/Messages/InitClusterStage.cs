namespace Zalmeto.Core.Repositories.Messages
{
    public enum InitClusterStage
    {
        Scan,
        Analyze,
        Finish
    }
}

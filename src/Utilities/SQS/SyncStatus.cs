namespace Utilities.SQS
{
    public enum SyncStatus
    {
        READY,
        ERROR,
        COMPLETED
    }
}

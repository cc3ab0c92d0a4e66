/*
 * Whether a sync sends every entity or only those changed since LastSync.
 */
namespace Utilities.SQS.Requests
{
    public enum SyncMode
    {
        FULL,
        INCREMENTAL
    }
}

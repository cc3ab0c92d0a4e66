/*
 * Declares a single operation that takes a SyncRequest and returns an int.
 */
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public interface DAOStreaming
    {
        int StreamToProgression(SyncRequest syncRequest);
    }
}

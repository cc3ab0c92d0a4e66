/*
 * Reads territory records through the Acomba SDK for client data. It either streams every record
 * to a response queue in batches or fetches one record by CP number. A single SDK Territory object
 * is reused as the read position: FirstKey and NextKey load each record into it before it is
 * converted. GetUnique reads TeUnique from a fetched SDK object for the base class.
 */
using AcombaService.SDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
  public class TerritoryDAO : BaseDAO, DAOStreaming
  {
    private static readonly ILog LOG = LogManager.GetLogger(typeof(TerritoryDAO));
    /// <summary>
    /// Built by Instance on first access and reused afterward. The private constructor keeps other
    /// code from creating more.
    /// </summary>
    private static TerritoryDAO instance = null;

    private TerritoryDAO()
    {
    }

    public static TerritoryDAO Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new TerritoryDAO();
        }

        return instance;
      }
    }

    public int StreamToProgression(SyncRequest syncRequest)
    {
      AcoSDK.Territory territory = new AcoSDK.Territory();
      int count = 0;
      int returnCode = territory.FirstKey(1, true);
      List<object> territories = new List<object>();
      while (returnCode == AcombaStatus.SUCCESS)
      {
        count++;
        // CreateFromAcomba reads the record that FirstKey or NextKey last loaded into territory,
        // so this call must stay before NextKey.
        territories.Add(AcombaService.Model.Clients.Territory.CreateFromAcomba(territory));
        if (territories.Count == BATCH_SIZE)
        {
          SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, territories);
          territories.Clear();
        }
        returnCode = territory.NextKey(1, true);
      }
      if (territories.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, territories);
      return count;
    }

    public override object GetAcombaEntityByCp(int cp)
    {
      if (cp == 0) return null;
      AcoSDK.Territory territory = new AcoSDK.Territory();
      int returnCode = territory.GetCard(cp);
      if (returnCode == AcombaStatus.SUCCESS)
      {
        return territory;
      }
      else if (returnCode == AcombaStatus.NOT_FOUND)
      {
        // A missing record is logged as a warning and reported as null, while other failures
        // throw.
        LOG.Warn(string.Format("Territory with CP : {0} not found", cp));
        return null;
      }
      else throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(returnCode));
    }

    protected override int GetUnique(object acombaEntity)
    {
      // The cast throws InvalidCastException if the object is not an SDK Territory, for example a
      // model Territory.
      return ((AcoSDK.Territory)acombaEntity).TeUnique;
    }
  }
}

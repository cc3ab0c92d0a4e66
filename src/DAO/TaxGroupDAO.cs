/*
 * Reads tax group records through the Acomba SDK, either streaming them all to a response queue or
 * loading one by its CP number. StreamToProgression moves a single SDK object from the first key
 * onward, turns each loaded record into a model object, and sends them BATCH_SIZE at a time, then
 * sends any remainder. GetAcombaEntityByCp returns the loaded SDK object itself, and GetUnique
 * reads its TGUnique value.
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
  public class TaxGroupDAO : BaseDAO, DAOStreaming
  {
    private static readonly ILog LOG = LogManager.GetLogger(typeof(TaxGroupDAO));
    private static TaxGroupDAO instance = null;

    private TaxGroupDAO()
    {
    }

    public static TaxGroupDAO Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new TaxGroupDAO();
        }

        return instance;
      }
    }

    public int StreamToProgression(SyncRequest syncRequest)
    {
      AcoSDK.TaxGroup taxGroup = new AcoSDK.TaxGroup();
      int count = 0;
      int returnCode = taxGroup.FirstKey(1, true);
      List<object> tGroups = new List<object>();
      while (returnCode == AcombaStatus.SUCCESS)
      {
        count++;
        tGroups.Add(AcombaService.Model.Taxes.TaxGroup.CreateFromAcomba(taxGroup));
        // With BATCH_SIZE 5 and 7 records, one send of 5 happens here, a send of 2 happens after
        // the loop, and 7 is returned.
        if (tGroups.Count == BATCH_SIZE)
        {
          SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, tGroups);
          tGroups.Clear();
        }
        returnCode = taxGroup.NextKey(1, true);
      }
      if (tGroups.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, tGroups);
      return count;
    }

    public override object GetAcombaEntityByCp(int cp)
    {
      // A CP of 0 returns null without calling the SDK.
      if (cp == 0) return null;
      AcoSDK.TaxGroup taxGroup = new AcoSDK.TaxGroup();
      int returnCode = taxGroup.GetCard(cp);
      if (returnCode == AcombaStatus.SUCCESS)
      {
        return taxGroup;
      }
      else if (returnCode == AcombaStatus.NOT_FOUND)
      {
        LOG.Warn(string.Format("TaxGroup with CP : {0} not found", cp));
        return null;
      }
      else throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(returnCode));
    }

    protected override int GetUnique(object acombaEntity)
    {
      return ((AcoSDK.TaxGroup)acombaEntity).TGUnique;
    }
  }
}

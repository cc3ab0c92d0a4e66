/*
 * Reads tax exception records through the Acomba SDK and delivers them in one of two ways: as a
 * full stream to a queue, or one at a time to a caller. StreamToProgression walks every record in
 * key order with a single SDK object, converts each one to the model type, and sends them in
 * batches to the request's response queue. GetAcombaEntityByCp loads one record by its CP number.
 * GetUnique reads the unique key the base class works with.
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
  public class TaxExceptionDAO : BaseDAO, DAOStreaming
  {
    private static readonly ILog LOG = LogManager.GetLogger(typeof(TaxExceptionDAO));

    private static TaxExceptionDAO instance = null;

    private TaxExceptionDAO()
    {
    }

    public static TaxExceptionDAO Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new TaxExceptionDAO();
        }

        return instance;
      }
    }

    public int StreamToProgression(SyncRequest syncRequest)
    {
      AcoSDK.TaxException taxException = new AcoSDK.TaxException();
      int count = 0;
      // The same SDK object acts as the cursor. FirstKey and NextKey load the current record into
      // it, so the record must be converted before the next call overwrites it.
      int returnCode = taxException.FirstKey(1, true);
      List<object> taxExceptions = new List<object>();
      // Any code other than SUCCESS ends the walk, not just the end of the data, and the count so
      // far is returned.
      while (returnCode == AcombaStatus.SUCCESS)
      {
        count++;
        taxExceptions.Add(AcombaService.Model.Taxes.TaxException.CreateFromAcomba(taxException));
        // A full batch goes out right away and the list is reused. With BATCH_SIZE 10 and 25
        // records, the sends carry 10, 10, then 5.
        if (taxExceptions.Count == BATCH_SIZE)
        {
          SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, taxExceptions);
          taxExceptions.Clear();
        }
        returnCode = taxException.NextKey(1, true);
      }
      // Sends the partial last batch. With no records, nothing is sent and 0 is returned.
      if (taxExceptions.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, taxExceptions);
      return count;
    }

    public override object GetAcombaEntityByCp(int cp)
    {
      if (cp == 0) return null;
      AcoSDK.TaxException taxException = new AcoSDK.TaxException();
      int returnCode = taxException.GetCard(cp);
      if (returnCode == AcombaStatus.SUCCESS)
      {
        return taxException;
      }
      else if (returnCode == AcombaStatus.NOT_FOUND)
      {
        LOG.Warn(string.Format("TaxException with CP : {0} not found", cp));
        return null;
      }
      else throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(returnCode));
    }

    protected override int GetUnique(object acombaEntity)
    {
      return ((AcoSDK.TaxException)acombaEntity).TeUnique;
    }
  }
}

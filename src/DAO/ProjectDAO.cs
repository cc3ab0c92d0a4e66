/*
 * Reads project records from the Acomba SDK, by card position or all in key order.
 * StreamToProgression keeps every project in FULL mode, or only those modified since the last
 * sync. It converts them to Project models and sends them to the response queue in batches. The
 * shared instance also gives BaseDAO its lookup and unique-id hooks.
 */
using AcoSDK;
using AcombaService.Model.Clients;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public class ProjectDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProjectDAO));

        /// <summary>
        /// Holds the one shared instance, created lazily by Instance.
        /// </summary>
        private static ProjectDAO instance = null;

        private ProjectDAO() { }
        
        public static ProjectDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProjectDAO();
                }
                return instance;
            }
        }

        public int StreamToProgression(SyncRequest syncRequest)
        {
            AcoSDK.Project acoProject = new AcoSDK.Project();
            int totalSend = 0;
            // Walks projects along key 1 from the first record, reusing one SDK object. Any
            // non-SUCCESS status ends the walk.
            int status = acoProject.FirstKey(1, true);
            List<object> projects = new List<object>();
            while (status == SDK.AcombaStatus.SUCCESS)
            {
                // Outside FULL mode, a project is sent only if PrTimeModified is on or after
                // LastSync. Skipped projects do not count toward totalSend.
                if (syncRequest.Mode == SyncMode.FULL || acoProject.PrTimeModified >= syncRequest.LastSync)
                {
                    totalSend ++;
                    projects.Add(Model.Clients.Project.CreateFromAcomba(acoProject));

                    // Flushes a full batch and clears the list. For example, with a batch size of
                    // 50, 120 matching projects go out as 50, 50 and a final 20.
                    if (projects.Count == BATCH_SIZE)
                    {
                        SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, projects);
                        projects.Clear();
                    }
                }
                status = acoProject.NextKey(1, true);
            }
            // Sends the remaining projects. With no matches, nothing is sent and 0 is returned.
            if (projects.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, projects);
            return totalSend;
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 returns null. Otherwise SUCCESS returns the project, NOT_FOUND
            // warns and returns null, and other statuses throw.
            if (cp == 0) return null;
            AcoSDK.Project acoProject = new AcoSDK.Project();

            int status = acoProject.GetCard(cp);
            if (status == SDK.AcombaStatus.SUCCESS)
            {
                return acoProject;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Project with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        protected override int GetUnique(object acombaEntity)
        {
            // The cast throws if the entity is not an AcoSDK.Project.
            return ((AcoSDK.Project)acombaEntity).PrUnique;
        }
    }
}

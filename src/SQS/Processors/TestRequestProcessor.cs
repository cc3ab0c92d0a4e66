/*
 * Tests the service configuration through the SDK wrapper and answers on the request's response
 * queue with either a success response or an error response carrying the job status id.
 */
using System;
using AcombaService.Exceptions;
using AcombaService.SDK;
using Utilities;
using Utilities.Responses;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class TestRequestProcessor : SQSProcessor
    {
        public TestRequestProcessor(Service service) : base(service) { }

        public override void Execute(string body)
        {
            var request = JSonConverter.ConvertJSonToObject<TestRequest>(body);
            // The language is set before the test so that a translated error message below uses
            // it.
            I18n.Lang = request.Lang;
            try
            {
                SDKWrapper.Instance.TestConfig(service.Config);
                SQSSender.Instance.SendResponse(request.ResponseQueueUrl, new SuccessResponse(), request.JobStatusId);
            }
            catch(Exception e)
            {
                BaseResponse response = new BaseResponse(e);
                // A config exception replaces the exception text with the translated message for
                // its key and reports its own class name; any other exception keeps whatever the
                // BaseResponse constructor set.
                if(e is AcombaConfigException configException)
                {
                    response.Exception = I18n.Get(configException.MessageKey);
                    response.ExceptionClassName = e.GetType().Name;
                }
                SQSSender.Instance.SendResponse(request.ResponseQueueUrl, response, request.JobStatusId);
            }
        }
    }
}

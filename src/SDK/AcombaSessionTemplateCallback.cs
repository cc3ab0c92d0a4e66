/*
 * Declares a single callback that receives a string-keyed dictionary and returns an object.
 */
using System.Collections.Generic;
using AcoSDK;
using AcombaService.SDK;

namespace AcombaService.SDK
{
    public interface AcombaSessionTemplateCallback
    {
        object DoInAcomba(Dictionary<string, object> data);
    }
}

/*
 * Turns a JSON reply string into a getDomainResult, using one shared serializer instance kept for
 * every call.
 */
using System.Web.Script.Serialization;

namespace ProjectManager.Json
{
    static class jsondecode
    {
        static JavaScriptSerializer JSS = new JavaScriptSerializer();
        static public getDomainResult decodeGetDomainResult(string pJsonData)
        {
            return JSS.Deserialize<getDomainResult>(pJsonData);
        }
    }
}

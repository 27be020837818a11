/*
 * Holds one server reply decoded from JSON by jsondecode.decodeGetDomainResult.
 */
namespace ProjectManager.Json
{
    public struct getDomainResult
    {
        public bool success;
        public string traceNo;
        public int statusCode;
        public string result;
    }
}

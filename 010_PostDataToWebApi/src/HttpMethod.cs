/*
 * HTTP verbs for the command, each with a Description equal to its own name.
 */
using System.ComponentModel;

namespace PostDataToWebApi
{
    public enum HttpMethod
    {
        [Description("GET")]
        GET,
        [Description("POST")]
        POST,
        [Description("PUT")] 
        PUT,
        [Description("DELETE")] 
        DELETE
    }
}

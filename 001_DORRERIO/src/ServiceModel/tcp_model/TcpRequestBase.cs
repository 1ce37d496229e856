/*
 * Gives every request ToJSON, which serializes the runtime object with Newtonsoft and omits null
 * properties.
 */
using Newtonsoft.Json;

namespace DORRERIO.ServiceModel.tcp_model
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public abstract class TcpRequestBase
    {
        string msgType { get; set; }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Holds only the rc code returned by a ping, with no validation attributes.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    public class TcpPingResponse
    {
        public string rc { get; set; }
    }
}

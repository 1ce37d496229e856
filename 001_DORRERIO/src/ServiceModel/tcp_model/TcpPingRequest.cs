namespace DORRERIO.ServiceModel.tcp_model
{
    // Represents as a TCP Ping Request SDK Message
    public class TcpPingRequest : TcpRequestBase
    {
        public string msgType { get; set; }
        public string eid { get; set; }

        public TcpPingRequest(string _eid)
        {
            // The same shape is used for login and maintenance; only msgType tells them apart.
            this.msgType = "PingRequest";
            this.eid = _eid;
        }
    }
}

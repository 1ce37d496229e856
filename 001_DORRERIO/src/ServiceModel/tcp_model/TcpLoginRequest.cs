/*
 * Builds a LoginRequest carrying the eid; a null eid is left out of the JSON by the base class
 * settings.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    public class TcpLoginRequest : TcpRequestBase
    {
        public string msgType { get; set; }
        public string eid { get; set; }

        public TcpLoginRequest(string _eid)
        {
            this.msgType = "LoginRequest";
            this.eid = _eid;
        }
    }
}

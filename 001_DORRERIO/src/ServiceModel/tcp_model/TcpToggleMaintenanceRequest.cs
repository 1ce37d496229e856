/*
 * Builds the ToggleMaintenance request for the terminal identified by eid; ToJSON yields msgType
 * and eid, leaving eid out when null.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    class TcpToggleMaintenanceRequest : TcpRequestBase
    {
        public string msgType { get; set; }
        public string eid { get; set; }

        public TcpToggleMaintenanceRequest(string _eid)
        {
            this.msgType = "ToggleMaintenance";
            this.eid = _eid;
        }
    }
}

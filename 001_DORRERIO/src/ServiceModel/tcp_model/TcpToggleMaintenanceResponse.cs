/*
 * Holds the rc returned after toggling maintenance, without validation attributes.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    class TcpToggleMaintenanceResponse
    {
        public string rc { get; set; }
    }
}

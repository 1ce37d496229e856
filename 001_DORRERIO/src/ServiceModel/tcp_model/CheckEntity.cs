/*
 * Defines TCP setting keys and an unattended request carrying eid.
 */
namespace DORRERIO.ServiceModel.tcp_model {

    public enum TcpVariableEnum
    {
        TcpPort = 0,
        TcpMessageTimeout = 1
    }

    public interface TcpRequestUnattended
    {
        string eid { get; set; }
    }
}

/*
 * Empty internal class with no fields or behaviour.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    class TcpConnectionConfig
    {
    }
}

/*
 * Builds the BatchClose request, turning the boolean into 'T' or 'F' for lpr before ToJSON
 * serializes it.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    class TcpBatchCloseRequest : TcpRequestBase
    {
        public string msgType { get; set; }
        public char lpr { get; set; }

        public TcpBatchCloseRequest(bool _lpr)
        {
            this.lpr = _lpr ? 'T' : 'F';
            this.msgType = "BatchClose";
        }
    }
}

/*
 * Builds the CurrentBatchTotals request, encoding the lpr flag as 'T' for true or 'F' for false
 * before serialization.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    class TcpCurrentBatchTotalsRequest : TcpRequestBase
    {
        public string msgType { get; set; }
        public char lpr { get; set; }

        public TcpCurrentBatchTotalsRequest(bool _lpr)
        {
            this.lpr = _lpr ? 'T' : 'F';
            this.msgType = "CurrentBatchTotals";
        }
    }
}

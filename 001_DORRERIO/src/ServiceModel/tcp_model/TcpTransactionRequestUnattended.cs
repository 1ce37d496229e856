/*
 * Adds the eid to the transaction request for unattended use; every other field and the two-digit
 * formatting come from the base constructor, which runs before eid is set.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    // Represents as a TCP Transaction Request SDK Message
    public class TcpTransactionRequestUnattended : TcpTransactionRequest, TcpRequestUnattended
    {
        public string eid { get; set; }

        public TcpTransactionRequestUnattended(string _ecrRefNo, string _receipt, char _txnType, long _amount, long _tipAmount, int _installments, int _postdating, int _instPart, string _cashier, string _authId, char _lpr, string _eid)
        : base(_ecrRefNo, _receipt, _txnType, _amount, _tipAmount, _installments, _postdating, _instPart, _cashier, _authId, _lpr)
        {
            this.eid = _eid;
        }
    }
}

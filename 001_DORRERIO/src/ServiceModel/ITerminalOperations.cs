/*
 * Declares the WCF service contract a terminal exposes: initialization returning static data, a
 * communication test, a transaction, a batch totals query and a batch close. The ServiceKnownType
 * attributes let the serializer accept Request, TransactionInfo and BatchTotalsInfo as concrete
 * types inside those messages.
 */
namespace DORRERIO.ServiceModel
{
    [System.ServiceModel.ServiceContract(Namespace = "http://DORRERIO.ServiceModel.Terminals")]
    public interface ITerminalOperations
    {
        [System.ServiceModel.OperationContract]
        PosStaticData Initialize();

        [System.ServiceModel.OperationContract]
        bool TestCommunication();

        [System.ServiceModel.OperationContract]
        [System.ServiceModel.ServiceKnownType(typeof(Request))]
        TransactionData DoTransaction(Request request);

        [System.ServiceModel.OperationContract]
        [System.ServiceModel.ServiceKnownType(typeof(BatchTotalsInfo))]
        BatchTotalsData AskBatchTotals();

        [System.ServiceModel.OperationContract]
        [System.ServiceModel.ServiceKnownType(typeof(TransactionInfo))]
        [System.ServiceModel.ServiceKnownType(typeof(BatchTotalsInfo))]
        BatchCloseData DoBatchClose();
    }
}

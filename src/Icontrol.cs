/*
 * WCF contract of the engine: start an approval for a proposer and approver, record a decision by
 * guid, and list each user's forms as a DataSet.
 */
using System.Data;
using System.ServiceModel;

namespace WorkflowConsoleApplication2
{
    //引擎对外的 WCF 服务契约
    [ServiceContract]
    public interface Icontrol
    {
        [OperationContract]
        void begingWF(string proposer, string approver, string content);

        [OperationContract]
        void Approve(string guid, string result);

        [OperationContract]
        DataSet GetApproverTask(string username);

        [OperationContract]
        DataSet GetProposerTask(string username);
    }
}

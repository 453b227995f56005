/*
 * The host raises ApproveEvent into a waiting workflow, and the workflow calls Notify to pass a
 * dataform back to the host.
 */
using System;
using System.Workflow.Activities;

namespace WorkflowConsoleApplication2
{
    //工作流与宿主之间的数据交换接口
    [ExternalDataExchange]
    public interface IExternalEvent
    {
        event EventHandler<NextStepEventArgs> ApproveEvent;

        void Notify(dataform df);
    }
}

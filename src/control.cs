/*
 * Forwards WCF calls into the workflow engine. The ServiceBehavior makes the one object handed to
 * the ServiceHost serve every request. begingWF starts a new Workflow1 instance with a prepared
 * dataform, while the other methods pass straight through to the shared exchangeEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using System.Workflow.Activities;
using System.Workflow.Runtime;

namespace WorkflowConsoleApplication2
{
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)]
    class control : Icontrol
    {
        WorkflowRuntime workflowRuntime;
        exchangeEvent service;
        public control(WorkflowRuntime workflowRuntime, exchangeEvent service)
        {
            this.workflowRuntime = workflowRuntime;
            this.service = service;
        }

        //开启工作流
        public void begingWF(string proposer,string approver,string content)
        {
            //传入参数
            Dictionary <string,Object> wfParams = new Dictionary<string,object>();
            dataform df = new dataform();
            df.approver = approver;
            df.content = content;
            df.proposer = proposer;
            df.result = "";
            // The key must match the name of Workflow1's DF property, which the runtime sets from
            // this entry.
            wfParams.Add("DF", df);
            WorkflowInstance instance = workflowRuntime.CreateWorkflow(typeof(WorkflowConsoleApplication2.Workflow1), wfParams);
            // guid and state are left unset here; the workflow's first step fills them before the
            // row is inserted.
            instance.Start();
        }


        //用户选择决议接口
        public void Approve(string guid, string result)
        {
            // guid must be the string form of a running instance id, as returned in the task rows.
            service.Approve(guid, result);
        }

        public System.Data.DataSet GetApproverTask(string username)
        {
            return service.GetApproverTask(username);
        }

        public System.Data.DataSet GetProposerTask(string username)
        {
            return service.GetProposerTask(username);
        }
    }

   

}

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
        exchangeEvent obj;
        public control(WorkflowRuntime r, exchangeEvent o)
        {
            workflowRuntime = r;
            obj = o;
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
            wfParams.Add("DF", df);
            WorkflowInstance instance = workflowRuntime.CreateWorkflow(typeof(WorkflowConsoleApplication2.Workflow1), wfParams);
            instance.Start();
        }


        //用户选择决议接口
        public void Approve(string guid, string result)
        {
            obj.Approve(guid, result);
        }

        public System.Data.DataSet GetApproverTask(string username)
        {
            return obj.GetApproverTask(username);
        }

        public System.Data.DataSet GetProposerTask(string username)
        {
            return obj.GetProposerTask(username);
        }
    }

   

}

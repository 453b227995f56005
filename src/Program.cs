/*
 * Runs an approval workflow engine and publishes it over HTTP. Main builds one in-memory DataSet1,
 * registers an ExternalDataExchangeService with the workflow runtime, and adds one exchangeEvent
 * to that service. It then wraps the runtime and that same exchangeEvent in a control object,
 * which a WCF ServiceHost exposes through the Icontrol contract. Workflow instances write task
 * rows through exchangeEvent.Notify, and remote callers read those rows or send decisions back
 * through control. Every read or write of the shared data set is serialized by locking on it.
 */
using System;
using System.Data;

using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;

namespace WorkflowConsoleApplication2
{
    class Program
    {
        static void Main(string[] args)
        {
            //准备数据
            DataSet1 infoDS = new DataSet1();
            //创建工作流运行时
            WorkflowRuntime workflowRuntime = new WorkflowRuntime();
            //创建工作流外部数据交换服务
            System.Workflow.Activities.ExternalDataExchangeService dataExchangeService = new System.Workflow.Activities.ExternalDataExchangeService();
            //注册外部数据交换服务
            workflowRuntime.AddService(dataExchangeService);
            // One instance serves two roles: workflows call Notify and listen for ApproveEvent
            // through the exchange service, and control uses it directly for queries and
            // approvals.
            exchangeEvent service = new exchangeEvent(infoDS);
            dataExchangeService.AddService(service);
            control c = new control(workflowRuntime, service);

            //设置宿主地址
            string address = "http://localhost:567/jaltavia/";

            //创建宿主Host对象           
            System.ServiceModel.ServiceHost host = new System.ServiceModel.ServiceHost(c, new Uri(address));
            //终结点的名字
            string endpointName = "galraroTest";
            //通过http协议调用，若用tcp则选用NetTcpBinding
            host.AddServiceEndpoint(typeof(Icontrol), new System.ServiceModel.BasicHttpBinding(), endpointName);
            // Opening the host starts listening for requests; until then no workflow can be
            // started remotely.
            host.Open();//打开通道
            Console.WriteLine("引擎已启动");
            // Blocks Main so the process, the host and the runtime stay alive until console input
            // arrives.
            Console.Read();
        }
    }

    class exchangeEvent : IExternalEvent
    {
        /// <summary>
        /// Holds the shared task table and also serves as the lock object for every query and
        /// update below.
        /// </summary>
        private  DataSet1 ds;
        public exchangeEvent(DataSet1 ds)
        {
            this.ds = ds;
        }
        public event EventHandler<NextStepEventArgs> ApproveEvent;

        //外部事件定义
        public void Approve(string gid, string userResult)
        {
            // Throws FormatException if gid is not a GUID string; the value is expected to be a
            // row's guid, which Workflow1 sets to its instance id.
            Guid instanceId = new Guid(gid);

            NextStepEventArgs e = new NextStepEventArgs(instanceId);
            e.result = userResult;
            // The instance id inside the args routes the event to that workflow instance, where it
            // is bound to Workflow1.E.
            ApproveEvent(null, e);
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside the quoted RowFilter literal, e.g.
        /// O'Neil becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the tasks still waiting on this approver, i.e. rows with state 1.
        /// </summary>
        public DataSet GetApproverTask(string username)
        {
            lock (ds)
            {
                DataView view = new DataView(ds.infoTab);
                view.RowFilter = string.Format("[approver]='{0}' and [state] = 1", EscapeFilterValue(username));
          
                // ToTable copies the filtered rows into a new table, so the caller gets a snapshot
                // detached from ds.
                DataSet tempDs = new DataSet();
                tempDs.Tables.Add(view.ToTable());
                return tempDs;
            }
        }

        /// <summary>
        /// Returns every row this user proposed, whatever its state.
        /// </summary>
        public DataSet GetProposerTask(string username)
        {
            lock (ds)
            {
                DataView view = new DataView(ds.infoTab);
                view.RowFilter = string.Format("[proposer]='{0}'", EscapeFilterValue(username));
         
                DataSet tempDs = new DataSet();
                tempDs.Tables.Add(view.ToTable());
                return tempDs;
            }
        }

        /// <summary>
        /// Inserts a row on state 1, sets state and result on the row with the matching guid on
        /// state 2, sets only state on state 3, and ignores any other state.
        /// </summary>
        public void Notify(dataform df)
        {
            lock (ds)
            {
                DataView view = new DataView(ds.infoTab);
                // Built before the switch, but only cases 2 and 3 read it, and they use its first
                // match.
                view.RowFilter = string.Format("[guid]='{0}'", df.guid);
                switch (df.state)
                {
                    case 1:
                        DataSet1.infoTabRow row = ds.infoTab.NewinfoTabRow();
                        row.guid = df.guid;
                        row.approver = df.approver;
                        row.content = df.content;
                        row.proposer = df.proposer;
                        row.result = df.result;
                        row.state = df.state;
                        ds.infoTab.Rows.Add(row);
                        break;
                    case 2:
                        ((DataSet1.infoTabRow)view[0].Row).state = df.state;
                        ((DataSet1.infoTabRow)view[0].Row).result = df.result;
                        break;
                    case 3:
                        ((DataSet1.infoTabRow)view[0].Row).state = df.state;
                        break;
                    default: break;
                }
          
            }
        }
    }

}

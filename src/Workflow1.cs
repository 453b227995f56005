/*
 * Defines the approval workflow and the data it carries. An instance first calls Notify with DF
 * marked state 1 and stamped with its own instance id. A listen activity then takes whichever
 * branch fires first: after a five-minute delay, Notify records state 2 with a fixed timeout
 * result; when ApproveEvent arrives, its args are bound to E and Notify records state 2 with
 * E.result. Finally Notify records state 3. Each MethodInvoking handler changes the shared DF
 * object just before its Notify call, so the row updates depend on this order.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;


namespace WorkflowConsoleApplication2
{
    /// <summary>
    /// Marked serializable because external data exchange event args are serialized when delivered
    /// to a workflow instance.
    /// </summary>
    [Serializable]
    public class NextStepEventArgs : ExternalDataEventArgs
    {
        public string content;
        public string result;
        public NextStepEventArgs(Guid instanceId) : base(instanceId) { }
    }

    /// <summary>
    /// Passed to Notify; state is 1 for a new task, 2 once decided or timed out, and 3 when the
    /// workflow ends.
    /// </summary>
    [Serializable]
    public class dataform {
        public string content;
        public string proposer;
        public string approver;
        public string result;
        public int state;
        public string guid;
    }
    


    public sealed class Workflow1 : SequentialWorkflowActivity
    {
        private CallExternalMethodActivity callExternalMethodActivity4;
        private CallExternalMethodActivity callExternalMethodActivity3;
        private CallExternalMethodActivity callExternalMethodActivity2;
        private CallExternalMethodActivity callExternalMethodActivity1;
        private DelayActivity delayActivity1;
        private EventDrivenActivity eventDrivenActivity2;
        private EventDrivenActivity eventDrivenActivity1;
        private HandleExternalEventActivity handleExternalEventActivity1;
        private ListenActivity listenActivity1;

        public static DependencyProperty EProperty = DependencyProperty.Register("E", typeof(NextStepEventArgs), typeof(Workflow1));
        /// <summary>
        /// DF is filled from the "DF" entry of the parameters passed to CreateWorkflow.
        /// </summary>
        public static DependencyProperty DFProperty = DependencyProperty.Register("DF", typeof(dataform), typeof(Workflow1));

        public Workflow1()
        {
            InitializeComponent();
        }

        [Category("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public NextStepEventArgs E
        {
            get { return (NextStepEventArgs)this.GetValue(EProperty); }
            set { this.SetValue(EProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Parameters")]
        public dataform DF
        {
            get { return (dataform)this.GetValue(DFProperty); }
            set { this.SetValue(DFProperty, value); }
        }
       
        private void callExternalMethodActivity1_MethodInvoking(object sender, EventArgs e)
        {
            // This string is what ends up in the row's guid column and what Approve later parses
            // back into an instance id.
            DF.guid = this.WorkflowInstanceId.ToString();
            DF.state = 1;
        }

        private void callExternalMethodActivity2_MethodInvoking(object sender, EventArgs e)
        {
            DF.state = 2;
            // Runs only when the five-minute delay wins the listen.
            DF.result = "超时否决";
        }

        private void callExternalMethodActivity3_MethodInvoking(object sender, EventArgs e)
        {
            DF.state = 2;
            // E is set by handleExternalEventActivity1's parameter binding before this branch's
            // Notify runs.
            DF.result = E.result;
        }

        private void callExternalMethodActivity4_MethodInvoking(object sender, EventArgs e)
        {
            DF.state = 3;
            // State 3 leaves result as set by whichever branch ran.
            Console.WriteLine("ok");
        }

        private void handleExternalEventActivity1_Invoked(object sender, ExternalDataEventArgs e)
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            ActivityBind activitybind1 = new ActivityBind();
            WorkflowParameterBinding workflowparameterbinding1 = new WorkflowParameterBinding();
            ActivityBind activitybind2 = new ActivityBind();
            WorkflowParameterBinding workflowparameterbinding2 = new WorkflowParameterBinding();
            ActivityBind activitybind3 = new ActivityBind();
            WorkflowParameterBinding workflowparameterbinding3 = new WorkflowParameterBinding();
            ActivityBind activitybind4 = new ActivityBind();
            WorkflowParameterBinding workflowparameterbinding4 = new WorkflowParameterBinding();
            ActivityBind activitybind5 = new ActivityBind();
            WorkflowParameterBinding workflowparameterbinding5 = new WorkflowParameterBinding();
            this.callExternalMethodActivity3 = new CallExternalMethodActivity();
            this.handleExternalEventActivity1 = new HandleExternalEventActivity();
            this.callExternalMethodActivity2 = new CallExternalMethodActivity();
            this.delayActivity1 = new DelayActivity();
            this.eventDrivenActivity2 = new EventDrivenActivity();
            this.eventDrivenActivity1 = new EventDrivenActivity();
            this.callExternalMethodActivity4 = new CallExternalMethodActivity();
            this.listenActivity1 = new ListenActivity();
            this.callExternalMethodActivity1 = new CallExternalMethodActivity();
            // 
            // callExternalMethodActivity3
            // 
            this.callExternalMethodActivity3.InterfaceType = typeof(IExternalEvent);
            this.callExternalMethodActivity3.MethodName = "Notify";
            this.callExternalMethodActivity3.Name = "callExternalMethodActivity3";
            activitybind1.Name = "Workflow1";
            activitybind1.Path = "DF";
            workflowparameterbinding1.ParameterName = "df";
            workflowparameterbinding1.SetBinding(WorkflowParameterBinding.ValueProperty, activitybind1);
            this.callExternalMethodActivity3.ParameterBindings.Add(workflowparameterbinding1);
            this.callExternalMethodActivity3.MethodInvoking += new EventHandler(this.callExternalMethodActivity3_MethodInvoking);
            // 
            // handleExternalEventActivity1
            // 
            this.handleExternalEventActivity1.EventName = "ApproveEvent";
            this.handleExternalEventActivity1.InterfaceType = typeof(IExternalEvent);
            this.handleExternalEventActivity1.Name = "handleExternalEventActivity1";
            activitybind2.Name = "Workflow1";
            activitybind2.Path = "E";
            workflowparameterbinding2.ParameterName = "e";
            workflowparameterbinding2.SetBinding(WorkflowParameterBinding.ValueProperty, activitybind2);
            this.handleExternalEventActivity1.ParameterBindings.Add(workflowparameterbinding2);
            this.handleExternalEventActivity1.Invoked += new EventHandler<ExternalDataEventArgs>(this.handleExternalEventActivity1_Invoked);
            // 
            // callExternalMethodActivity2
            // 
            this.callExternalMethodActivity2.InterfaceType = typeof(IExternalEvent);
            this.callExternalMethodActivity2.MethodName = "Notify";
            this.callExternalMethodActivity2.Name = "callExternalMethodActivity2";
            activitybind3.Name = "Workflow1";
            activitybind3.Path = "DF";
            workflowparameterbinding3.ParameterName = "df";
            workflowparameterbinding3.SetBinding(WorkflowParameterBinding.ValueProperty, activitybind3);
            this.callExternalMethodActivity2.ParameterBindings.Add(workflowparameterbinding3);
            this.callExternalMethodActivity2.MethodInvoking += new EventHandler(this.callExternalMethodActivity2_MethodInvoking);
            // 
            // delayActivity1
            // 
            this.delayActivity1.Name = "delayActivity1";
            this.delayActivity1.TimeoutDuration = TimeSpan.Parse("00:05:00");
            // 
            // eventDrivenActivity2
            // 
            this.eventDrivenActivity2.Activities.Add(this.handleExternalEventActivity1);
            this.eventDrivenActivity2.Activities.Add(this.callExternalMethodActivity3);
            this.eventDrivenActivity2.Name = "eventDrivenActivity2";
            // 
            // eventDrivenActivity1
            // 
            this.eventDrivenActivity1.Activities.Add(this.delayActivity1);
            this.eventDrivenActivity1.Activities.Add(this.callExternalMethodActivity2);
            this.eventDrivenActivity1.Name = "eventDrivenActivity1";
            // 
            // callExternalMethodActivity4
            // 
            this.callExternalMethodActivity4.InterfaceType = typeof(IExternalEvent);
            this.callExternalMethodActivity4.MethodName = "Notify";
            this.callExternalMethodActivity4.Name = "callExternalMethodActivity4";
            activitybind4.Name = "Workflow1";
            activitybind4.Path = "DF";
            workflowparameterbinding4.ParameterName = "df";
            workflowparameterbinding4.SetBinding(WorkflowParameterBinding.ValueProperty, activitybind4);
            this.callExternalMethodActivity4.ParameterBindings.Add(workflowparameterbinding4);
            this.callExternalMethodActivity4.MethodInvoking += new EventHandler(this.callExternalMethodActivity4_MethodInvoking);
            // 
            // listenActivity1
            // 
            this.listenActivity1.Activities.Add(this.eventDrivenActivity1);
            this.listenActivity1.Activities.Add(this.eventDrivenActivity2);
            this.listenActivity1.Name = "listenActivity1";
            // 
            // callExternalMethodActivity1
            // 
            this.callExternalMethodActivity1.InterfaceType = typeof(IExternalEvent);
            this.callExternalMethodActivity1.MethodName = "Notify";
            this.callExternalMethodActivity1.Name = "callExternalMethodActivity1";
            activitybind5.Name = "Workflow1";
            activitybind5.Path = "DF";
            workflowparameterbinding5.ParameterName = "df";
            workflowparameterbinding5.SetBinding(WorkflowParameterBinding.ValueProperty, activitybind5);
            this.callExternalMethodActivity1.ParameterBindings.Add(workflowparameterbinding5);
            this.callExternalMethodActivity1.MethodInvoking += new EventHandler(this.callExternalMethodActivity1_MethodInvoking);
            // 
            // Workflow1
            // 
            this.Activities.Add(this.callExternalMethodActivity1);
            this.Activities.Add(this.listenActivity1);
            this.Activities.Add(this.callExternalMethodActivity4);
            this.Name = "Workflow1";
            this.CanModifyActivities = false;
        }
    }
}

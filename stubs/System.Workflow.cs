// 替身: Windows Workflow Foundation 3 的最小可运行替代品 (Mono 的 System.Workflow.* 只是空壳)。
// 只含 src/ 调用到的类型与成员，按调用方推出的行为真实地运行 Workflow1。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Workflow.Activities;

namespace System.Workflow.ComponentModel.Compiler { }
namespace System.Workflow.ComponentModel.Serialization { }
namespace System.Workflow.ComponentModel.Design { }
namespace System.Workflow.Activities.Rules { }
namespace System.Workflow.Runtime.Hosting { }

namespace System.Workflow.ComponentModel
{
    public sealed class DependencyProperty
    {
        public string Name { get; private set; }

        /// <summary>
        /// This stub keeps only the name and ignores propertyType and ownerType, whereas WF records
        /// both with the registered property.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty { Name = name };
        }
    }

    public class Activity
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public string Name { get; set; }

        //只有根活动持有实例号
        public Guid WorkflowInstanceId { get; internal set; }

        public object GetValue(DependencyProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : null;
        }

        public void SetValue(DependencyProperty property, object value)
        {
            values[property] = value;
        }

        internal virtual Task Execute(System.Workflow.Runtime.WorkflowInstance instance)
        {
            return Task.FromResult(0);
        }

        internal Activity Find(string name)
        {
            CompositeActivity composite = this as CompositeActivity;
            return Name == name ? this : composite == null ? null
                : composite.Activities.Select(a => a.Find(name)).FirstOrDefault(a => a != null);
        }
    }

    //顺序执行子活动
    public class CompositeActivity : Activity
    {
        public List<Activity> Activities { get; } = new List<Activity>();

        public bool CanModifyActivities { get; set; }

        internal override async Task Execute(System.Workflow.Runtime.WorkflowInstance instance)
        {
            foreach (Activity activity in Activities)
            {
                await activity.Execute(instance);
            }
        }
    }

    //读写名为 Name 的活动的属性 Path
    public sealed class ActivityBind
    {
        public string Name { get; set; }
        public string Path { get; set; }

        internal object GetValue(Activity root)
        {
            Activity target = root.Find(Name);
            return target.GetType().GetProperty(Path).GetValue(target);
        }

        internal void SetValue(Activity root, object value)
        {
            Activity target = root.Find(Name);
            target.GetType().GetProperty(Path).SetValue(target, value);
        }
    }

    public sealed class WorkflowParameterBinding
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));

        internal ActivityBind Bind;

        public string ParameterName { get; set; }

        /// <summary>
        /// This stub ignores the property argument and keeps one bind per binding object, unlike
        /// WF, where SetBinding binds the dependency property it is given.
        /// </summary>
        public void SetBinding(DependencyProperty property, ActivityBind bind)
        {
            Bind = bind;
        }
    }
}

namespace System.Workflow.Runtime
{
    using System.Threading;
    using System.Workflow.ComponentModel;

    public class WorkflowRuntime
    {
        internal readonly List<object> Services = new List<object>();
        private readonly Dictionary<Guid, WorkflowInstance> instances = new Dictionary<Guid, WorkflowInstance>();

        public void AddService(object service)
        {
            ExternalDataExchangeService exchange = service as ExternalDataExchangeService;
            if (exchange != null)
            {
                exchange.Runtime = this;
            }
            Services.Add(service);
        }

        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            Activity root = (Activity)Activator.CreateInstance(workflowType);
            root.WorkflowInstanceId = Guid.NewGuid();
            foreach (KeyValuePair<string, object> arg in namedArgumentValues)
            {
                workflowType.GetProperty(arg.Key).SetValue(root, arg.Value);
            }
            WorkflowInstance instance = new WorkflowInstance(this, root);
            lock (instances)
            {
                instances.Add(root.WorkflowInstanceId, instance);
            }
            return instance;
        }

        internal WorkflowInstance GetInstance(Guid id)
        {
            WorkflowInstance instance;
            lock (instances)
            {
                return instances.TryGetValue(id, out instance) ? instance : null;
            }
        }

        internal void Remove(Guid id)
        {
            lock (instances)
            {
                instances.Remove(id);
            }
        }
    }

    public sealed class WorkflowInstance
    {
        internal readonly WorkflowRuntime Runtime;
        internal readonly Activity Root;
        //正在等待的事件: 键为事件或延时
        private readonly Dictionary<object, TaskCompletionSource<object[]>> waits = new Dictionary<object, TaskCompletionSource<object[]>>();
        private bool busy = true;

        internal WorkflowInstance(WorkflowRuntime runtime, Activity root)
        {
            Runtime = runtime;
            Root = root;
        }

        //在线程池上运行，立即返回
        public void Start()
        {
            Task.Run(async () =>
            {
                try
                {
                    // An exception from the workflow is only printed here before the instance is
                    // dropped, whereas WF terminates the instance and raises the runtime's
                    // WorkflowTerminated event.
                    await Root.Execute(this);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                Runtime.Remove(Root.WorkflowInstanceId);
                Idle();
            });
        }

        internal Task<object[]> Subscribe(object key)
        {
            TaskCompletionSource<object[]> wait = new TaskCompletionSource<object[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (this)
            {
                waits[key] = wait;
            }
            return wait.Task;
        }

        internal void Idle()
        {
            lock (this)
            {
                busy = false;
                Monitor.PulseAll(this);
            }
        }

        //实例忙时等到它空闲再投递；它不在等此键则返回 false
        internal bool Deliver(object key, object[] args)
        {
            TaskCompletionSource<object[]> wait;
            lock (this)
            {
                while (busy)
                {
                    Monitor.Wait(this);
                }
                if (!waits.TryGetValue(key, out wait))
                {
                    return false;
                }
                waits.Clear();
                busy = true;
            }
            wait.SetResult(args);
            return true;
        }
    }
}

namespace System.Workflow.Activities
{
    using System.Workflow.ComponentModel;
    using System.Workflow.Runtime;

    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId)
        {
            InstanceId = instanceId;
        }

        public Guid InstanceId { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }

    public class ExternalDataExchangeService
    {
        internal WorkflowRuntime Runtime;
        internal readonly List<object> Services = new List<object>();

        //订阅服务的外部数据交换接口上的事件
        public void AddService(object service)
        {
            Services.Add(service);
            foreach (Type contract in service.GetType().GetInterfaces().Where(i => i.IsDefined(typeof(ExternalDataExchangeAttribute), false)))
            {
                foreach (EventInfo e in contract.GetEvents())
                {
                    Sink sink = new Sink { Owner = this, Key = Tuple.Create(contract, e.Name) };
                    e.AddEventHandler(service, Delegate.CreateDelegate(e.EventHandlerType, sink, typeof(Sink).GetMethod("Raise")));
                }
            }
        }

        private sealed class Sink
        {
            internal ExternalDataExchangeService Owner;
            internal object Key;

            //投递给参数所指的实例
            public void Raise(object sender, ExternalDataEventArgs e)
            {
                WorkflowInstance instance = Owner.Runtime.GetInstance(e.InstanceId);
                if (instance == null || !instance.Deliver(Key, new object[] { sender, e }))
                {
                    // For an instance that is unknown or not waiting for this event, this stub
                    // throws InvalidOperationException, where WF throws
                    // EventDeliveryFailedException.
                    throw new InvalidOperationException("工作流实例 " + e.InstanceId + " 不在等待事件 " + Key);
                }
            }
        }
    }

    public class SequentialWorkflowActivity : CompositeActivity
    {
    }

    public class EventDrivenActivity : CompositeActivity
    {
    }

    //等待各分支的第一个活动，只执行先触发的分支
    public class ListenActivity : CompositeActivity
    {
        internal override async Task Execute(WorkflowInstance instance)
        {
            List<Task<object[]>> waits = Activities.Select(b => ((WaitActivity)((CompositeActivity)b).Activities[0]).Wait(instance)).ToList();
            instance.Idle();
            // Branches that lose are never cancelled here, and Deliver clears every wait so their
            // tasks never complete, unlike WF, which cancels the other branches of a
            // ListenActivity.
            Task<object[]> fired = await Task.WhenAny(waits);
            List<Activity> branch = ((CompositeActivity)Activities[waits.IndexOf(fired)]).Activities;
            ((WaitActivity)branch[0]).Received(instance, fired.Result);
            foreach (Activity activity in branch.Skip(1))
            {
                await activity.Execute(instance);
            }
        }
    }

    public abstract class WaitActivity : Activity
    {
        internal abstract Task<object[]> Wait(WorkflowInstance instance);

        internal virtual void Received(WorkflowInstance instance, object[] args)
        {
        }

        internal override async Task Execute(WorkflowInstance instance)
        {
            Task<object[]> wait = Wait(instance);
            instance.Idle();
            Received(instance, await wait);
        }
    }

    public class DelayActivity : WaitActivity
    {
        public TimeSpan TimeoutDuration { get; set; }

        internal override Task<object[]> Wait(WorkflowInstance instance)
        {
            object key = new object();
            Task<object[]> wait = instance.Subscribe(key);
            Task.Delay(TimeoutDuration).ContinueWith(t => instance.Deliver(key, null));
            return wait;
        }
    }

    public class HandleExternalEventActivity : WaitActivity
    {
        public Type InterfaceType { get; set; }
        public string EventName { get; set; }

        public List<WorkflowParameterBinding> ParameterBindings { get; } = new List<WorkflowParameterBinding>();

        public event EventHandler<ExternalDataEventArgs> Invoked;

        internal override Task<object[]> Wait(WorkflowInstance instance)
        {
            return instance.Subscribe(Tuple.Create(InterfaceType, EventName));
        }

        //事件参数按名写入同名绑定
        internal override void Received(WorkflowInstance instance, object[] args)
        {
            ParameterInfo[] parameters = InterfaceType.GetEvent(EventName).EventHandlerType.GetMethod("Invoke").GetParameters();
            foreach (WorkflowParameterBinding binding in ParameterBindings)
            {
                binding.Bind.SetValue(instance.Root, args[Array.FindIndex(parameters, p => p.Name == binding.ParameterName)]);
            }
            if (Invoked != null)
            {
                Invoked(this, (ExternalDataEventArgs)args[1]);
            }
        }
    }

    //调用为 InterfaceType 注册的服务的 MethodName
    public class CallExternalMethodActivity : Activity
    {
        public Type InterfaceType { get; set; }
        public string MethodName { get; set; }

        public List<WorkflowParameterBinding> ParameterBindings { get; } = new List<WorkflowParameterBinding>();

        public event EventHandler MethodInvoking;

        internal override Task Execute(WorkflowInstance instance)
        {
            if (MethodInvoking != null)
            {
                MethodInvoking(this, EventArgs.Empty);
            }
            MethodInfo method = InterfaceType.GetMethod(MethodName);
            object[] args = method.GetParameters().Select(p => ParameterBindings.First(b => b.ParameterName == p.Name).Bind.GetValue(instance.Root)).ToArray();
            // This stub discards the method's return value, whereas WF can bind it through a
            // "(ReturnValue)" parameter binding.
            object service = instance.Runtime.Services.OfType<ExternalDataExchangeService>().SelectMany(s => s.Services).First(InterfaceType.IsInstanceOfType);
            method.Invoke(service, args);
            return Task.FromResult(0);
        }
    }
}

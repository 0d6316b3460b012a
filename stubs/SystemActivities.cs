// Stand-in for the Windows Workflow Foundation 4 runtime (System.Activities), which is not served for
// net10.0. It holds only the members that the plug-in, the example and the tests call: activities
// whose metadata is cached and validated before a run, and a scheduler that runs what each activity
// schedules after its Execute returns. The WPF designer base is a plain class here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace System.Activities
{
    public abstract class Activity
    {
        /// <summary>
        /// Set by the runtime before the activity's metadata is cached; null for the root.
        /// </summary>
        internal Activity Parent { get; set; }

        internal NativeActivityMetadata Metadata { get; set; }

        internal virtual void OnCacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.Reflect();
        }

        internal virtual void EnsureResult()
        {
        }

        internal abstract void OnExecute(NativeActivityContext context);

        internal virtual void OnCancel(NativeActivityContext context)
        {
            context.CancelChildren();
        }

        internal virtual void OnAbort(NativeActivityAbortContext context)
        {
        }
    }

    public abstract class Activity<TResult> : Activity
    {
        public OutArgument<TResult> Result { get; set; }

        internal override void EnsureResult()
        {
            if (Result == null)
            {
                Result = new OutArgument<TResult>();
            }
            Result.IsBound = true;
        }
    }

    public abstract class NativeActivity<TResult> : Activity<TResult>
    {
        protected virtual bool CanInduceIdle
        {
            get { return false; }
        }

        protected virtual void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.Reflect();
        }

        protected abstract void Execute(NativeActivityContext context);

        protected virtual void Cancel(NativeActivityContext context)
        {
            context.CancelChildren();
        }

        protected virtual void Abort(NativeActivityAbortContext context)
        {
        }

        internal override void OnCacheMetadata(NativeActivityMetadata metadata)
        {
            CacheMetadata(metadata);
        }

        internal override void OnExecute(NativeActivityContext context)
        {
            Execute(context);
        }

        internal override void OnCancel(NativeActivityContext context)
        {
            Cancel(context);
        }

        internal override void OnAbort(NativeActivityAbortContext context)
        {
            Abort(context);
        }
    }

    public sealed class NativeActivityMetadata
    {
        private readonly Activity activity;

        internal NativeActivityMetadata(Activity activity)
        {
            this.activity = activity;
        }

        internal List<Activity> Children { get; private set; } = new List<Activity>();

        internal List<Variable> Variables { get; private set; } = new List<Variable>();

        internal List<Variable> ImplementationVariables { get; } = new List<Variable>();

        internal List<string> Errors { get; } = new List<string>();

        public void SetChildrenCollection(Collection<Activity> children)
        {
            Children = new List<Activity>(children);
        }

        public void SetVariablesCollection(Collection<Variable> variables)
        {
            Variables = new List<Variable>(variables);
        }

        public void AddImplementationVariable(Variable variable)
        {
            ImplementationVariables.Add(variable);
        }

        /// <summary>
        /// Declares the argument. The activity's argument property can be used only when Bind ties it to
        /// the declared argument.
        /// </summary>
        public void AddArgument(RuntimeArgument argument)
        {
        }

        public void Bind(Argument binding, RuntimeArgument argument)
        {
            if (binding != null)
            {
                binding.IsBound = true;
            }
        }

        public void AddValidationError(string message)
        {
            Errors.Add(message);
        }

        /// <summary>
        /// What the base CacheMetadata does: public Activity and Collection&lt;Activity&gt; properties are
        /// the children, Collection&lt;Variable&gt; properties the variables, and argument properties are bound.
        /// </summary>
        internal void Reflect()
        {
            List<Activity> children = new List<Activity>();
            List<Variable> variables = new List<Variable>();
            foreach (PropertyInfo property in activity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = property.GetValue(activity);
                if (value is Activity child)
                {
                    children.Add(child);
                }
                else if (value is IEnumerable<Activity> childList)
                {
                    children.AddRange(childList);
                }
                else if (value is IEnumerable<Variable> variableList)
                {
                    variables.AddRange(variableList);
                }
                else if (typeof(Argument).IsAssignableFrom(property.PropertyType))
                {
                    BindProperty(property);
                }
            }
            Children = children;
            Variables = variables;
        }

        private void BindProperty(PropertyInfo property)
        {
            if (property.GetValue(activity) == null)
            {
                property.SetValue(activity, Activator.CreateInstance(property.PropertyType));
            }
            Bind((Argument)property.GetValue(activity), null);
        }
    }

    public enum ArgumentDirection
    {
        In,
        Out
    }

    public sealed class RuntimeArgument
    {
        /// <summary>
        /// The name, type and direction are dropped in this stub, so no binding is checked against
        /// them, unlike WF4, where the declared argument is what the binding must match.
        /// </summary>
        public RuntimeArgument(string name, Type argumentType, ArgumentDirection direction)
        {
        }
    }

    public abstract class Argument
    {
        /// <summary>
        /// Whether the argument is bound to an argument that its activity declares; only then can it be used.
        /// </summary>
        internal bool IsBound { get; set; }

        internal void ThrowIfNotBound(Type type)
        {
            if (!IsBound)
            {
                throw new InvalidOperationException("The argument of type '" + type + "' cannot be used: its activity does not bind it to a declared argument.");
            }
        }
    }

    public sealed class InArgument<T> : Argument
    {
        private readonly Func<ActivityContext, T> expression;

        public InArgument()
            : this(context => default(T))
        {
        }

        public InArgument(T value)
            : this(context => value)
        {
        }

        public InArgument(Variable<T> variable)
            : this(variable.Get)
        {
        }

        public InArgument(Func<ActivityContext, T> expression)
        {
            this.expression = expression;
        }

        public T Get(ActivityContext context)
        {
            ThrowIfNotBound(typeof(T));
            return expression(context);
        }
    }

    public sealed class OutArgument<T> : Argument
    {
        /// <summary>
        /// The variable the argument is bound to; an unbound argument keeps its value in one of its own.
        /// </summary>
        private readonly Variable<T> location;

        public OutArgument()
            : this(new Variable<T>())
        {
        }

        public OutArgument(Variable<T> variable)
        {
            location = variable;
        }

        public T Get(ActivityContext context)
        {
            ThrowIfNotBound(typeof(T));
            return location.Get(context);
        }

        public void Set(ActivityContext context, T value)
        {
            ThrowIfNotBound(typeof(T));
            location.Set(context, value);
        }
    }

    public abstract class Variable
    {
        internal abstract object DefaultValue { get; }
    }

    /// <summary>
    /// A variable's value lives in the run, not in the variable.
    /// </summary>
    public sealed class Variable<T> : Variable
    {
        public T Default { get; set; }

        internal override object DefaultValue
        {
            get { return Default; }
        }

        public T Get(ActivityContext context)
        {
            object value;
            return context.Executor.Values.TryGetValue(this, out value) ? (T)value : Default;
        }

        public void Set(ActivityContext context, T value)
        {
            context.Executor.Values[this] = value;
        }
    }

    public delegate void CompletionCallback(NativeActivityContext context, ActivityInstance completedInstance);

    public sealed class ActivityInstance
    {
        internal ActivityInstance(Activity activity, ActivityInstance parent, CompletionCallback onCompleted)
        {
            Activity = activity;
            Parent = parent;
            OnCompleted = onCompleted;
        }

        internal Activity Activity { get; private set; }

        internal ActivityInstance Parent { get; private set; }

        internal CompletionCallback OnCompleted { get; private set; }

        internal Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// How many of the activities that this one scheduled have not completed yet.
        /// </summary>
        internal int Pending { get; set; }

        internal bool IsCancellationRequested { get; set; }
    }

    public class ActivityContext
    {
        internal ActivityContext(Executor executor, ActivityInstance instance)
        {
            Executor = executor;
            Instance = instance;
        }

        internal Executor Executor { get; private set; }

        internal ActivityInstance Instance { get; private set; }
    }

    public sealed class NativeActivityContext : ActivityContext
    {
        internal NativeActivityContext(Executor executor, ActivityInstance instance)
            : base(executor, instance)
        {
        }

        public ExecutionProperties Properties
        {
            get { return new ExecutionProperties(Instance); }
        }

        public bool IsCancellationRequested
        {
            get { return Instance.IsCancellationRequested; }
        }

        /// <summary>
        /// The child runs after the current Execute returns; onCompleted then runs in this context.
        /// </summary>
        public ActivityInstance ScheduleActivity(Activity activity, CompletionCallback onCompleted)
        {
            return Executor.Schedule(activity, Instance, onCompleted);
        }

        public void CancelChildren()
        {
            Executor.CancelChildren(Instance);
        }
    }

    /// <summary>
    /// A property is seen by the activity that adds it and by all activities below it.
    /// </summary>
    public sealed class ExecutionProperties
    {
        private readonly ActivityInstance owner;

        internal ExecutionProperties(ActivityInstance owner)
        {
            this.owner = owner;
        }

        public void Add(string name, object property)
        {
            owner.Properties.Add(name, property);
        }

        public object Find(string name)
        {
            for (ActivityInstance instance = owner; instance != null; instance = instance.Parent)
            {
                object property;
                if (instance.Properties.TryGetValue(name, out property))
                {
                    return property;
                }
            }
            return null;
        }
    }

    public sealed class NativeActivityAbortContext
    {
        internal NativeActivityAbortContext(Exception reason)
        {
            Reason = reason;
        }

        public Exception Reason { get; private set; }
    }

    public class InvalidWorkflowException : Exception
    {
        public InvalidWorkflowException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Runs the activities of one workflow, one after another, and holds the values of the run.
    /// </summary>
    internal sealed class Executor
    {
        private readonly Queue<ActivityInstance> scheduled = new Queue<ActivityInstance>();
        private readonly List<ActivityInstance> running = new List<ActivityInstance>();

        /// <summary>
        /// Values are keyed by the Variable object for the whole run, so all instances that use one
        /// variable share a single slot, unlike WF4, which gives each activity instance its own
        /// environment of locations.
        /// </summary>
        internal Dictionary<object, object> Values { get; } = new Dictionary<object, object>();

        internal ActivityInstance Schedule(Activity activity, ActivityInstance parent, CompletionCallback onCompleted)
        {
            ActivityInstance instance = new ActivityInstance(activity, parent, onCompleted);
            if (parent != null)
            {
                parent.Pending++;
            }
            running.Add(instance);
            // The queue starts scheduled activities in the order they were scheduled, unlike the
            // WF4 scheduler, which runs the work item scheduled last first.
            scheduled.Enqueue(instance);
            return instance;
        }

        internal void Run()
        {
            try
            {
                while (scheduled.Count > 0)
                {
                    ActivityInstance instance = scheduled.Dequeue();
                    if (!instance.IsCancellationRequested)
                    {
                        foreach (Variable variable in instance.Activity.Metadata.Variables.Concat(instance.Activity.Metadata.ImplementationVariables))
                        {
                            Values[variable] = variable.DefaultValue;
                        }
                        instance.Activity.OnExecute(new NativeActivityContext(this, instance));
                    }
                    Complete(instance);
                }
            }
            catch (Exception exception)
            {
                NativeActivityAbortContext abort = new NativeActivityAbortContext(exception);
                for (int i = running.Count - 1; i >= 0; i--)
                {
                    running[i].Activity.OnAbort(abort);
                }
                throw;
            }
        }

        /// <summary>
        /// An activity completes once all that it scheduled has completed; its parent's callback
        /// then runs, and the parent may complete in turn.
        /// </summary>
        private void Complete(ActivityInstance instance)
        {
            if (instance.Pending > 0)
            {
                return;
            }
            running.Remove(instance);
            ActivityInstance parent = instance.Parent;
            if (parent != null)
            {
                parent.Pending--;
                if (instance.OnCompleted != null)
                {
                    instance.OnCompleted(new NativeActivityContext(this, parent), instance);
                }
                Complete(parent);
            }
        }

        internal void CancelChildren(ActivityInstance parent)
        {
            foreach (ActivityInstance child in running.Where(i => i.Parent == parent && !i.IsCancellationRequested).ToList())
            {
                child.IsCancellationRequested = true;
                child.Activity.OnCancel(new NativeActivityContext(this, child));
            }
        }
    }

    public static class WorkflowInvoker
    {
        /// <summary>
        /// Validates the whole tree, then runs it and returns the root's Result.
        /// </summary>
        public static TResult Invoke<TResult>(Activity<TResult> workflow)
        {
            List<string> errors = new List<string>();
            Prepare(workflow, null, errors);
            if (errors.Count > 0)
            {
                throw new InvalidWorkflowException("The following errors were encountered while processing the workflow tree:"
                    + string.Concat(errors.Select(error => Environment.NewLine + error)));
            }

            Executor executor = new Executor();
            ActivityInstance root = executor.Schedule(workflow, null, null);
            executor.Run();
            return workflow.Result.Get(new ActivityContext(executor, root));
        }

        private static void Prepare(Activity activity, Activity parent, List<string> errors)
        {
            activity.Parent = parent;
            if (activity.Metadata == null)
            {
                activity.Metadata = new NativeActivityMetadata(activity);
                activity.OnCacheMetadata(activity.Metadata);
                activity.EnsureResult();
            }
            errors.AddRange(activity.Metadata.Errors.Select(error => "'" + activity.GetType().Name + "': " + error));
            foreach (Activity child in activity.Metadata.Children)
            {
                Prepare(child, activity, errors);
            }
        }
    }
}

namespace System.Activities.Statements
{
    /// <summary>
    /// Writes its Text as a line to Console.Out.
    /// </summary>
    public sealed class WriteLine : Activity
    {
        public InArgument<string> Text { get; set; }

        internal override void OnExecute(NativeActivityContext context)
        {
            // Always writes to Console.Out; this stub has no TextWriter argument, which in WF4
            // sends the line to another writer.
            Console.Out.WriteLine(Text.Get(context));
        }
    }
}

namespace System.Activities.Presentation
{
    /// <summary>
    /// The WPF designer base. WPF does not run here, so this is a plain class.
    /// </summary>
    public class ActivityDesigner
    {
    }
}

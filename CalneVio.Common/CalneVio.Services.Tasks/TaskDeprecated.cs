using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace CalneVio.Services.Tasks
{
    /// <summary>
    /// A named list of operations run in order on a thread of its own or of the pool; a failing operation
    /// is logged and ends the task; the completion actions run at the end either way.
    /// </summary>
    public class TaskDeprecated
    {
        private readonly List<Operation> _operations = new List<Operation>();
        private readonly List<Action> _whenComplete = new List<Action>();
        private readonly ILog _log;

        public TaskDeprecated(string name)
            : this(name, LogManager.GetLogger(typeof(TaskDeprecated)))
        {
        }

        public TaskDeprecated(string name, ILog log)
        {
            Name = name;
            _log = log;
        }

        public string Name { get; private set; }

        public void AddOperation(Operation operation)
        {
            _operations.Add(operation);
        }

        public void AddOperation(Action action)
        {
            _operations.Add(new Operation(action));
        }

        public void WhenComplete(Action action)
        {
            _whenComplete.Add(action);
        }

        public void RunOnNewThread(ThreadPriority priority)
        {
            new Thread(Run) { Name = Name, IsBackground = true, Priority = priority }.Start();
        }

        public void RunOnThreadPool()
        {
            ThreadPool.QueueUserWorkItem(state => Run());
        }

        public void Run()
        {
            try
            {
                foreach (Operation operation in _operations)
                {
                    operation.Execute();
                }
            }
            catch (Exception e)
            {
                _log.Error("Task '" + Name + "' failed", e);
            }
            finally
            {
                foreach (Action action in _whenComplete)
                {
                    action();
                }
            }
        }
    }
}

/*
 * Wraps an action so that a task can hold it as a step and run it later through Execute.
 */
using System;

namespace CalneVio.Services.Tasks
{
    /// <summary>A step of a task.</summary>
    public class Operation
    {
        private readonly Action _action;

        public Operation(Action action)
        {
            _action = action;
        }

        public void Execute()
        {
            _action();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Discord.Runtime
{
    /// <summary>
    /// Work run on a pool thread.
    /// </summary>
    public delegate void TaskFunction();

    /// <summary>
    /// Called on the main thread once a task has run; error is what the work threw, or null.
    /// </summary>
    public delegate void TaskComplete(Task task, Exception error);

    /// <summary>
    /// A handle to one queued piece of work.
    /// </summary>
    public class Task
    {
        public readonly TaskFunction Work;
        public readonly TaskComplete Complete;
        public readonly object State;
        public Exception Error;

        public Task(TaskFunction work, TaskComplete complete, object state)
        {
            Work = work;
            Complete = complete;
            State = state;
        }
    }

    /// <summary>
    /// Runs work on a pool thread, one task at a time: a task added while the previous one is
    /// still running is skipped, so a task queued every frame never builds a backlog. Each frame's
    /// Update waits for the running task before anything else of that frame touches what it works
    /// on; completions are delivered on the main thread, in Update or DeliverComplete.
    /// </summary>
    public class ThreadPoolComponent : GameComponent
    {
        readonly object _sync = new object();
        readonly Queue<Task> _finished = new Queue<Task>();
        Task _running;

        public ThreadPoolComponent(Game game)
            : base(game)
        {
        }

        public Task AddTask(TaskFunction work, TaskComplete complete, object state)
        {
            var task = new Task(work, complete, state);
            lock (_sync)
            {
                if (_running != null)
                    return null;
                _running = task;
            }
            ThreadPool.QueueUserWorkItem(Run, task);
            return task;
        }

        void Run(object state)
        {
            var task = (Task)state;
            try
            {
                task.Work();
            }
            catch (Exception e)
            {
                task.Error = e;
            }
            lock (_sync)
            {
                _running = null;
                _finished.Enqueue(task);
                Monitor.PulseAll(_sync);
            }
        }

        public override void Update(GameTime gameTime)
        {
            DeliverComplete();
        }

        /// <summary>
        /// Waits for the running task to finish, then delivers every completion.
        /// </summary>
        public void DeliverComplete()
        {
            lock (_sync)
            {
                while (_running != null)
                    Monitor.Wait(_sync);
            }
            Deliver();
        }

        /// <summary>
        /// Hands each finished task to its callback; an error with no callback to take it is
        /// thrown here, on the main thread.
        /// </summary>
        void Deliver()
        {
            while (true)
            {
                Task task;
                lock (_sync)
                {
                    if (_finished.Count == 0)
                        return;
                    task = _finished.Dequeue();
                }
                if (task.Complete != null)
                    task.Complete(task, task.Error);
                else if (task.Error != null)
                    throw new InvalidOperationException("A pool task failed.", task.Error);
            }
        }
    }
}

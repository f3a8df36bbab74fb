// Stand-in for the SolmeTix framework: the one UI thread, which runs what is posted to it in order.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SolmeTix
{
    public static class UIThread
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static int _pendingWork;

        static UIThread()
        {
            new Thread(Run) { IsBackground = true, Name = "UI" }.Start();
        }

        public static void Post(Action action)
        {
            BeginWork();
            Queue.Add(action);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; its exception is thrown here.
        /// </summary>
        public static void Invoke(Action action)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        /// <summary>
        /// Waits until nothing is queued here or on the thread pool and no task continuation is
        /// pending.
        /// </summary>
        public static void WaitIdle()
        {
            do
            {
                while (IsBusy)
                    Thread.Sleep(5);
                // A pool thread that has just taken a task may not have chained its continuations yet.
                Thread.Sleep(20);
            }
            while (IsBusy);
        }

        private static bool IsBusy => Volatile.Read(ref _pendingWork) > 0 || ThreadPool.PendingWorkItemCount > 0;

        internal static void BeginWork() => Interlocked.Increment(ref _pendingWork);

        internal static void EndWork() => Interlocked.Decrement(ref _pendingWork);

        private static void Run()
        {
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Log.Message(ex.ToString()); }
                finally { EndWork(); }
            }
        }
    }

    public static class Log
    {
        public static void Message(string message) => Console.Error.WriteLine(message);
    }

    public static class Service<T>
    {
        private static T _instance;

        public static void Register(T instance) => _instance = instance;

        public static T GetInstance() => _instance;
    }
}

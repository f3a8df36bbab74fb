// Stand-in for the SolmeTix framework's system extensions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeTix.SystemExtensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Moves the item to index zero; an item not in the collection is left out.
        /// </summary>
        public static void MoveToStart<T>(this ObservableCollection<T> collection, T item)
        {
            var index = collection.IndexOf(item);
            if (index > 0)
                collection.Move(index, 0);
        }
    }

    public static class CancellationExtensions
    {
        /// <summary>
        /// Cancels the source, if there is one, and returns a new one in its place.
        /// </summary>
        public static CancellationTokenSource Recreate(this CancellationTokenSource source)
        {
            source?.Cancel();
            return new CancellationTokenSource();
        }
    }

    /// <summary>
    /// Chained continuations: each runs after the one before it and hands on the task's outcome.
    /// A cancelled task runs neither the fault nor the completed ones.
    /// </summary>
    public static class TaskExtensions
    {
        public static Task<T> OnFault<T>(this Task<T> task, Action<Exception> action) => task.Then(false, t => { if (t.IsFaulted) action(t.Exception.InnerException); });

        public static Task<T> OnFaultOnUI<T>(this Task<T> task, Action<Exception> action) => task.Then(true, t => { if (t.IsFaulted) action(t.Exception.InnerException); });

        public static Task<T> OnCompleted<T>(this Task<T> task, Action<T> action) => task.Then(false, t => { if (t.IsCompletedSuccessfully) action(t.Result); });

        public static Task<T> OnCompletedOnUI<T>(this Task<T> task, Action<T> action) => task.Then(true, t => { if (t.IsCompletedSuccessfully) action(t.Result); });

        public static Task<T> OnContinueOnUI<T>(this Task<T> task, Action action) => task.Then(true, t => action());

        private static Task<T> Then<T>(this Task<T> task, bool onUI, Action<Task<T>> action)
        {
            var next = new TaskCompletionSource<T>();
            UIThread.BeginWork();
            task.ContinueWith(t =>
            {
                void Run()
                {
                    try
                    {
                        action(t);
                        next.TrySetFromTask(t);
                    }
                    catch (Exception ex)
                    {
                        next.TrySetException(ex);
                        Log.Message(ex.ToString());
                    }
                    finally
                    {
                        UIThread.EndWork();
                    }
                }
                if (onUI)
                    UIThread.Post(Run);
                else
                    Run();
            }, TaskScheduler.Default);
            return next.Task;
        }
    }
}

// Stand-in for Yarn Spinner for Unity, written for this project's headless build.
// YarnTask: a single-threaded awaitable. Continuations run synchronously, on the caller's
// thread, the moment the task completes; nothing ever goes to the thread pool.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Yarn.Unity
{
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder))]
    public sealed class YarnTask
    {
        private List<Action> continuations;

        internal YarnTask() { }

        public static YarnTask CompletedTask
        {
            get
            {
                var task = new YarnTask();
                task.SetResult();
                return task;
            }
        }

        public bool IsCompleted { get; private set; }
        public bool IsFaulted => Exception != null;
        public Exception Exception { get; private set; }

        public YarnTaskAwaiter GetAwaiter() => new YarnTaskAwaiter(this);

        internal void SetResult() => Complete(null);

        internal void SetException(Exception exception) => Complete(exception ?? new Exception("YarnTask failed"));

        private void Complete(Exception exception)
        {
            if (IsCompleted)
            {
                return;
            }

            Exception = exception;
            IsCompleted = true;
            var pending = continuations;
            continuations = null;
            if (pending != null)
            {
                foreach (var continuation in pending)
                {
                    continuation();
                }
            }
        }

        internal void OnCompleted(Action continuation)
        {
            if (IsCompleted)
            {
                continuation();
                return;
            }

            (continuations ??= new List<Action>()).Add(continuation);
        }

        internal void ThrowIfFaulted()
        {
            if (Exception != null)
            {
                ExceptionDispatchInfo.Capture(Exception).Throw();
            }
        }
    }

    public readonly struct YarnTaskAwaiter : ICriticalNotifyCompletion
    {
        private readonly YarnTask task;

        internal YarnTaskAwaiter(YarnTask task) { this.task = task; }

        public bool IsCompleted => task.IsCompleted;
        public void GetResult() => task.ThrowIfFaulted();
        public void OnCompleted(Action continuation) => task.OnCompleted(continuation);
        public void UnsafeOnCompleted(Action continuation) => task.OnCompleted(continuation);
    }

    /// <summary>Lets a method be declared <c>async YarnTask</c>.</summary>
    public struct YarnTaskMethodBuilder
    {
        private YarnTask task;
        private IAsyncStateMachine boxedStateMachine;

        public static YarnTaskMethodBuilder Create() => new YarnTaskMethodBuilder { task = new YarnTask() };

        public YarnTask Task => task;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
            boxedStateMachine = stateMachine;
        }

        public void SetResult() => task.SetResult();

        public void SetException(Exception exception) => task.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(GetMoveNext(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(GetMoveNext(ref stateMachine));
        }

        private Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (boxedStateMachine == null)
            {
                // Boxing copies the state machine (and this builder, task included); the box is
                // told about itself so later awaits reuse it.
                IAsyncStateMachine boxed = stateMachine;
                boxed.SetStateMachine(boxed);
                boxedStateMachine = boxed;
            }

            return boxedStateMachine.MoveNext;
        }
    }
}

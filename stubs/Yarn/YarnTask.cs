// Stand-in for Yarn Spinner for Unity, written for this project's headless build.
// YarnTask: a single-threaded task that the runner polls; usable as an async return type.
using System;
using System.Runtime.CompilerServices;

namespace Yarn.Unity
{
    /// <summary>
    /// Unlike Yarn Spinner's own YarnTask, which can be awaited, this stub has no GetAwaiter. Code
    /// can return it from async methods but cannot await it, and its outcome can only be read
    /// through IsCompleted, IsFaulted and Exception.
    /// </summary>
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder))]
    public sealed class YarnTask
    {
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
        }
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

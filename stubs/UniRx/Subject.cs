// Small working replacement for UniRx's Subject<T>, handing on to System.Reactive, for running the game headless on .NET.
using System;

namespace UniRx
{
    /// <summary>
    /// Has OnNext only; UniRx's can also complete or fail.
    /// </summary>
    public class Subject<T> : IObservable<T>
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);

        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }
}

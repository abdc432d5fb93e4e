// Small working replacement for UniRx's ReactiveProperty<T> (and Int/Bool forms), handing on to System.Reactive, for running the game headless on .NET.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    // A value that emits itself to each new subscriber and again on every change.
    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly BehaviorSubject<T> subject;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue) { subject = new BehaviorSubject<T>(initialValue); }

        public T Value
        {
            get => subject.Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(subject.Value, value)) subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public class IntReactiveProperty : ReactiveProperty<int>
    {
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
    }
}

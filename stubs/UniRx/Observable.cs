// Small working replacement for UniRx's Observable operators (Where, TakeUntil, EveryUpdate), handing on to System.Reactive, for running the game headless on .NET.
using System;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => System.Reactive.Linq.Observable.Where(source, predicate);

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
            => System.Reactive.Linq.Observable.TakeUntil(source, other);

        // The frame number since subscribing (0, 1, 2, ...), once per frame on Engine.Update.
        public static IObservable<long> EveryUpdate()
            => System.Reactive.Linq.Observable.Create<long>(observer =>
            {
                long count = 0;
                Action tick = () => observer.OnNext(count++);
                Engine.Update += tick;
                return () => Engine.Update -= tick;
            });
    }
}

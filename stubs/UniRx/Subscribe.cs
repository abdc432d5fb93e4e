// Small working replacement for UniRx's Subscribe(Action<T>), handing on to System.Reactive, for running the game headless on .NET.
using System;

// In the global namespace on purpose: game files call Subscribe with `using UniRx;` alone, and also with `using UniRx;`
// and `using System;` (which brings System.ObservableExtensions.Subscribe). Extension methods of the global namespace
// are looked up before those of the `using` lines, so both forms compile to this one without ambiguity.
public static class UniRxObservableExtensions
{
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        => System.ObservableExtensions.Subscribe(source, onNext);
}

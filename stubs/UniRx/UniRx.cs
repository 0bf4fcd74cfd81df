// Stand-in for UniRx (namespaces UniRx, UniRx.Triggers): ReactiveProperty, Observable factories
// and the operators the game calls, handed on to System.Reactive with schedulers that run on the
// engine stand-in's frames and game time. Not UniRx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Rx = System.Reactive.Linq.Observable;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default { get { return default(Unit); } }
        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }
    }

    /// <summary>Runs work on the main thread inside the engine's frames, timed by game time.</summary>
    public sealed class MainThreadScheduler : IScheduler
    {
        public static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        static readonly DateTimeOffset epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        /// <summary>
        /// Now is game time counted from a fixed epoch: at Engine.time 2.5 it reads the epoch plus
        /// 2.5 s, and an absolute due time passed to Schedule becomes a delay against this clock.
        /// UniRx's main-thread scheduler reports the wall clock instead.
        /// </summary>
        public DateTimeOffset Now { get { return epoch.AddSeconds(Engine.time); } }
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            SingleAssignmentDisposable d = new SingleAssignmentDisposable();
            Engine.Post(() => { if (!d.IsDisposed) d.Disposable = action(this, state); });
            return d;
        }
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            SingleAssignmentDisposable d = new SingleAssignmentDisposable();
            IDisposable timer = Engine.Schedule(dueTime.TotalSeconds, false, () => { if (!d.IsDisposed) d.Disposable = action(this, state); });
            return new System.Reactive.Disposables.CompositeDisposable(timer, d);
        }
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }
    }

    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        T value;
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }
        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }
        public void SetValueAndForceNotify(T v)
        {
            value = v;
            IObserver<T>[] list;
            lock (observers) list = observers.ToArray();
            foreach (IObserver<T> o in list) o.OnNext(v);
        }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (observers) observers.Add(observer);
            observer.OnNext(value);
            return System.Reactive.Disposables.Disposable.Create(() => { lock (observers) observers.Remove(observer); });
        }
        public void Dispose()
        {
            IObserver<T>[] list;
            lock (observers) { list = observers.ToArray(); observers.Clear(); }
            foreach (IObserver<T> o in list) o.OnCompleted();
        }
        public override string ToString() { return value == null ? "(null)" : value.ToString(); }
    }

    public class ScheduledNotifier<T> : IObservable<T>, IProgress<T>
    {
        readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();
        public void Report(T value) { Engine.Post(() => subject.OnNext(value)); }
        public IDisposable Subscribe(IObserver<T> observer) { return subject.Subscribe(observer); }
    }

    public class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();
        public void Add(IDisposable item) { inner.Add(item); }
        public void Clear() { inner.Clear(); }
        public bool Contains(IDisposable item) { return inner.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { inner.CopyTo(array, arrayIndex); }
        public bool Remove(IDisposable item) { return inner.Remove(item); }
        public int Count { get { return inner.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Dispose() { inner.Dispose(); }
        public IEnumerator<IDisposable> GetEnumerator() { return inner.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The hidden object UniRx runs its coroutines on.</summary>
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;
        public static MainThreadDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return instance;
            }
        }
    }

    public class WWWErrorException : Exception
    {
        public string RawErrorMessage { get; private set; }
        public bool HasResponse { get; private set; }
        public string Text { get; private set; }
        public System.Net.HttpStatusCode StatusCode { get; private set; }
        public Dictionary<string, string> ResponseHeaders { get; private set; }
        public WWW WWW { get; private set; }

        public WWWErrorException(WWW www, string text) : base(www.error)
        {
            WWW = www;
            RawErrorMessage = www.error;
            ResponseHeaders = www.responseHeaders;
            Text = text;
            string status;
            HasResponse = www.responseHeaders.TryGetValue("STATUS", out status);
            if (HasResponse && int.TryParse(status.Split(' ').ElementAtOrDefault(1), out int code)) StatusCode = (System.Net.HttpStatusCode)code;
        }
        public override string ToString() { return RawErrorMessage + " " + Text; }
    }

    public static class ObservableWWW
    {
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return Rx.Create<WWW>(o =>
            {
                WWW www = new WWW(url, null, headers);
                bool stopped = false;
                Action hook = null;
                hook = () =>
                {
                    if (stopped || !www.isDone) return;
                    stopped = true;
                    Engine.updateHooks.Remove(hook);
                    if (progress != null) progress.Report(1f);
                    if (www.error != null) o.OnError(new WWWErrorException(www, www.text));
                    else { o.OnNext(www); o.OnCompleted(); }
                };
                Engine.Post(() => { if (!stopped) Engine.updateHooks.Add(hook); });
                return System.Reactive.Disposables.Disposable.Create(() => { stopped = true; Engine.Post(() => Engine.updateHooks.Remove(hook)); });
            });
        }
    }

    public static partial class Observable
    {
        static IScheduler Main { get { return MainThreadScheduler.Instance; } }

        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(o =>
            {
                long count = 0;
                bool disposed = false;
                Action hook = () => { if (!disposed) o.OnNext(count++); };
                Engine.updateHooks.Add(hook);
                return System.Reactive.Disposables.Disposable.Create(() => { disposed = true; Engine.updateHooks.Remove(hook); });
            });
        }
        public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, Main); }
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) { return Rx.Timer(dueTime, period, Main); }
        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(period, Main); }
        public static IObservable<Unit> Start(Action action) { return Rx.Start(action, ThreadPoolScheduler.Instance).Select(_ => Unit.Default); }
        public static IObservable<T> Start<T>(Func<T> function) { return Rx.Start(function, ThreadPoolScheduler.Instance); }
        public static IObservable<T> Return<T>(T value) { return Rx.Return(value, Scheduler.Immediate); }
        public static IObservable<int> Range(int start, int count) { return Rx.Range(start, count, Scheduler.Immediate); }
        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources)
        {
            if (sources.Length == 0) return Rx.Return(new T[0]);
            return Rx.Zip(sources.Select(s => Rx.LastAsync(s))).Select(l => l.ToArray());
        }
        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
        {
            return WhenAll<Unit>(sources).Select(_ => Unit.Default);
        }
        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources) { return Rx.CombineLatest(sources); }
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return Rx.Create<Unit>(o =>
            {
                bool cancelled = false;
                MainThreadDispatcher d = MainThreadDispatcher.Instance;
                Coroutine c = d.StartCoroutine(Run(coroutine(), () => cancelled, o));
                return System.Reactive.Disposables.Disposable.Create(() => { cancelled = true; if (c != null && d != null) d.StopCoroutine(c); });
            });
        }
        static IEnumerator Run(IEnumerator body, Func<bool> cancelled, IObserver<Unit> o)
        {
            // If the coroutine throws, the engine logs the exception and ends the routine, so the
            // observer gets neither OnCompleted nor OnError; UniRx passes the exception to
            // OnError.
            yield return body;
            if (!cancelled()) { o.OnNext(Unit.Default); o.OnCompleted(); }
        }

        // ---------------------------------------------------------------- operators
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector) { return Rx.Select(source, selector); }
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) { return Rx.Skip(source, count); }
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, dueTime, Main); }
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Throttle(source, dueTime, Main); }
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Timeout(source, dueTime, Main); }
        public static IObservable<IList<T>> Buffer<T, TWindowBoundary>(this IObservable<T> source, IObservable<TWindowBoundary> windowBoundaries) { return Rx.Buffer(source, windowBoundaries); }
        public static IObservable<T> Repeat<T>(this IObservable<T> source) { return Rx.Repeat(source); }
        public static IObservable<T> Concat<T>(this IObservable<T> source, params IObservable<T>[] seconds) { return Rx.Concat(new[] { source }.Concat(seconds)); }
        public static IObservable<TAccumulate> Scan<TSource, TAccumulate>(this IObservable<TSource> source, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> accumulator) { return Rx.Scan(source, seed, accumulator); }
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) { return Rx.ObserveOn(source, Main); }
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
        {
            return Rx.Catch(source, (TException ex) => { errorAction(ex); return Rx.Empty<T>(); });
        }
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source, Action<T> onResult)
        {
            return MainThreadDispatcher.Instance.StartCoroutine(Await(source, onResult));
        }
        static IEnumerator Await<T>(IObservable<T> source, Action<T> onResult)
        {
            bool done = false; T last = default(T); bool has = false;
            // An error is only logged and ends the wait with no result, whereas UniRx's overload
            // without an onError rethrows it.
            using (source.Subscribe(v => { last = v; has = true; }, e => { Debug.LogException(e); done = true; }, () => done = true))
                while (!done) yield return null;
            if (has) onResult(last);
        }

        // ---------------------------------------------------------------- subscribe
        static void Log(Exception e) { Debug.LogException(e); }
        /// <summary>
        /// In these overloads without an onError, errors are only logged through
        /// Debug.LogException; UniRx's Subscribe rethrows them.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source) { return source.Subscribe(new Observer<T>(_ => { }, Log, () => { })); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) { return source.Subscribe(new Observer<T>(onNext, Log, () => { })); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) { return source.Subscribe(new Observer<T>(onNext, onError, () => { })); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) { return source.Subscribe(new Observer<T>(onNext, Log, onCompleted)); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) { return source.Subscribe(new Observer<T>(onNext, onError, onCompleted)); }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next; readonly Action<Exception> error; readonly Action completed;
            bool stopped;
            public Observer(Action<T> next, Action<Exception> error, Action completed) { this.next = next; this.error = error; this.completed = completed; }
            public void OnNext(T value) { if (!stopped) next(value); }
            public void OnError(Exception e) { if (stopped) return; stopped = true; error(e); }
            public void OnCompleted() { if (stopped) return; stopped = true; completed(); }
        }
    }

    public static class Disposable
    {
        public static IDisposable Create(Action dispose) { return System.Reactive.Disposables.Disposable.Create(dispose); }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            Engine.AddOnDestroy(gameObject, disposable);
            return disposable;
        }
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            return AddTo(disposable, component == null ? null : component.gameObject);
        }
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>Every frame's Update while the component lives and is active; ends when it is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            // Destroying the component stops the values but sends no OnCompleted, and the update
            // hook stays registered until the subscription is disposed; UniRx's trigger completes
            // the stream on destroy.
            return Observable.EveryUpdate()
                .Where(_ => component != null && component.gameObject.activeInHierarchy)
                .Select(_ => Unit.Default);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

[System.Runtime.InteropServices.ComVisible(true)]
public class Scheduler
{

    /// <summary>
    /// Holds each one-shot timer keyed by its state object so it stays referenced until it fires
    /// and is disposed.
    /// </summary>
    private static readonly ConcurrentDictionary<object, Timer> s_Timers = new ConcurrentDictionary<object, Timer>();

    /// <summary>
    /// Provide initial empty task
    /// </summary>
    private static Task initializationTask;

    static Scheduler()
    {
        InitTask();
    }

    public Scheduler()
    {
    }

    /// <summary>
    /// Set timeout to invoke delegate a = Action
    /// </summary>
    /// <param name="a"> Delegate </param>
    /// <param name="time"> Timeout time </param>
    public static void ScheduleAfter(TimeSpan time, Action a)
    {
        // TotalMilliseconds is truncated to int, e.g. 1.9 ms becomes 1; spans over int.MaxValue ms
        // overflow.
        ScheduleAfter((int)time.TotalMilliseconds, a);
    }

    /// <summary>
    /// Customize t object to be invoked
    /// </summary>
    /// <typeparam name="T"> Use custom t object </typeparam>
    /// <param name="a"> Delegate </param>
    /// <param name="time"> Timeout time </param>
    /// <param name="t"> Customize t object </param>
    public static void ScheduleAfter<T>(TimeSpan time, T t, Action<T> a)
    {
        ScheduleWithState<T>((int)time.TotalMilliseconds, t, a);
    }

    /// <summary>
    /// Invoke Action once when the time is up
    /// </summary>
    /// <param name="time"> Expiry time (milliseconds) </param>
    /// <param name="a"> Delegate </param>
    public static void ScheduleAfter(int time, Action a)
    {
        var obj = new object();
        var timer = new Timer(OnTimerElapsed, obj, Timeout.Infinite, Timeout.Infinite);

        // Started only once it is in the dictionary, so even a zero timeout finds it there.
        s_Timers.TryAdd(obj, timer);
        timer.Change(time, Timeout.Infinite);

        // The timer is disposed before the action runs, so an action that throws still leaves no
        // timer behind.
        void OnTimerElapsed(object state)
        {
            if (s_Timers.TryRemove(state, out var expired)) {
                expired.Dispose();
            }
            a?.Invoke();
        }
    }

    /// <summary>
    /// Invoke Action once when the time is up
    /// </summary>
    /// <param name="time"> Expiry time (milliseconds) </param>
    /// <param name="t"> Customize t object </param>
    /// <param name="a"> Delegate </param>
    public static void ScheduleWithState<T>(int time, T t, Action<T> a)
    {
        var obj = new object();
        var timer = new Timer(OnTimerElapsed, obj, Timeout.Infinite, Timeout.Infinite);

        s_Timers.TryAdd(obj, timer);
        timer.Change(time, Timeout.Infinite);

        void OnTimerElapsed(object state)
        {
            if (s_Timers.TryRemove(state, out var expired)) {
                expired.Dispose();
            }
            a?.Invoke(t);
        }
    }

    /// <summary>
    /// Asynchronous invocation
    /// </summary>
    /// <typeparam name="T"> Object type </typeparam>
    /// <param name="t"> Customize t object </param>
    /// <param name="a"> Delegate </param>
    /// <returns> Asynchronous task </returns>
    public static Task RunWithStateAsync<T>(T t, Action<T> a)
    {

        return Task.Factory.StartNew(Invoke);

        // Wraps the action so the state argument is captured; a null a throws inside the task, not
        // here.
        void Invoke()
        {
            a(t);
        }
    }

    /// <summary>
    /// Asynchronous invocation
    /// </summary>
    /// <typeparam name="TResult"> Return type </typeparam>
    /// <param name="f"> Delegate </param>
    /// <returns> Asynchronous task </returns>
    public static Task<TResult> RunAsync<TResult>(Func<TResult> f)
    {
        return Task.Factory.StartNew(f);
    }

    /// <summary>
    /// Asynchronous invocation
    /// </summary>
    /// <param name="a"> Action object </param>
    /// <returns> Asynchronous task </returns>
    public static Task RunAsync(Action a)
    {
        return Task.Factory.StartNew(a);
    }

    /// <summary>
    /// Get asynchronous global empty task
    /// </summary>
    /// <returns> Completed empty task </returns>
    public static Task GetInitializationTask()
    {
        return initializationTask;
    }

    private static void SetTask(Task task)
    {
        initializationTask = task;
    }

    /// <summary>
    /// Runs and waits on an empty task so GetInitializationTask always returns an already completed
    /// task.
    /// </summary>
    private static void InitTask()
    {
        var tmp = new Task(() => { });
        tmp.Start();
        tmp.Wait();

        SetTask(tmp);
    }
}

// Stand-in for the maker's Agilent.Physics libraries (PhysicsCulture, Logging, Timing), which are not to be had.
// Only the members HWControl calls, doing their work with the framework's own culture, tracing and clocks.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Agilent.Physics
{
    /// <summary>The culture the instrument's threads run in: the invariant culture, so numbers format alike everywhere.</summary>
    public static class PhysicsCulture
    {
        public static CultureInfo DefaultCulture { get { return CultureInfo.InvariantCulture; } }
    }
}

namespace Agilent.Physics.Logging
{
    /// <summary>Writes the instrument's trace messages through System.Diagnostics tracing.</summary>
    public static class PhysicsTrace
    {
        static readonly TraceSource s_source = new TraceSource("Agilent.Physics", SourceLevels.All);

        public static void Trace(TraceEventType eventType, string message)
        {
            s_source.TraceEvent(eventType, 0, message);
        }
    }
}

namespace Agilent.Physics.Timing
{
    /// <summary>Plain waits in seconds.</summary>
    public static class SystemTimer
    {
        /// <summary>Waits the given number of seconds.</summary>
        public static void Tarry(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
        }
    }

    /// <summary>A delay that starts when it is made and is done once its seconds have passed.</summary>
    public class DelayTimer
    {
        readonly Stopwatch m_clock = Stopwatch.StartNew();
        readonly double m_seconds;

        public DelayTimer(double seconds)
        {
            m_seconds = seconds;
        }

        public bool DelayDone() { return TimeLeft() <= 0.0; }

        /// <summary>Seconds left until the delay is done (0 or less once it is).</summary>
        public double TimeLeft() { return m_seconds - m_clock.Elapsed.TotalSeconds; }
    }

    /// <summary>A periodic timer: while enabled it ticks every period, and Wait returns at the next tick.</summary>
    public class IntervalTimer : IDisposable
    {
        readonly double m_periodMs;
        readonly Stopwatch m_clock = new Stopwatch();
        long m_ticksTaken;

        /// <param name="periodMs">The period in milliseconds.</param>
        public IntervalTimer(double periodMs)
        {
            m_periodMs = periodMs;
        }

        public bool Enabled
        {
            get { return m_clock.IsRunning; }
            set
            {
                if (value && !m_clock.IsRunning)
                {
                    m_ticksTaken = 0;
                    m_clock.Restart();
                }
                else if (!value)
                    m_clock.Stop();
            }
        }

        /// <summary>Waits for the next tick, checking the abort handle every <paramref name="pollSeconds"/>.</summary>
        /// <param name="pollSeconds">How often to look at the abort handle.</param>
        /// <param name="msTimeout">The longest wait in milliseconds, or -1 for no limit.</param>
        /// <param name="abortEvent">When set, the wait ends and returns false; may be null.</param>
        /// <param name="throwOnAbort">Throw OperationCanceledException on abort instead of returning false.</param>
        /// <returns>True at the tick; false on abort or timeout.</returns>
        public bool Wait(double pollSeconds, int msTimeout, WaitHandle abortEvent, bool throwOnAbort)
        {
            double due = (m_ticksTaken + 1) * m_periodMs;
            Stopwatch waited = Stopwatch.StartNew();
            int pollMs = Math.Max(1, (int)(pollSeconds * 1000.0));
            while (m_clock.Elapsed.TotalMilliseconds < due)
            {
                if (msTimeout >= 0 && waited.ElapsedMilliseconds >= msTimeout)
                    return false;
                int sleep = (int)Math.Min(pollMs, Math.Ceiling(due - m_clock.Elapsed.TotalMilliseconds));
                if (abortEvent != null ? abortEvent.WaitOne(Math.Max(sleep, 0)) : Sleep(sleep))
                {
                    if (throwOnAbort)
                        throw new OperationCanceledException();
                    return false;
                }
            }
            m_ticksTaken = (long)(m_clock.Elapsed.TotalMilliseconds / m_periodMs);
            return true;
        }

        static bool Sleep(int ms)
        {
            Thread.Sleep(Math.Max(ms, 0));
            return false;
        }

        public void Dispose()
        {
            m_clock.Stop();
        }
    }
}

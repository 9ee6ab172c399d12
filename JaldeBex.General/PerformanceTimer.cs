using System;
using System.Diagnostics;

namespace JaldeBex.General
{
    /// <summary>
    /// Starts timing when it is created; Seconds is the time elapsed since then.
    /// </summary>
    public class PerformanceTimer
    {
        public PerformanceTimer()
        {
            _stopwatch = Stopwatch.StartNew();
        }

        public double Seconds
        {
            get { return _stopwatch.Elapsed.TotalSeconds; }
        }

        private Stopwatch _stopwatch;
    }
}

/*
 * Aggregates numeric samples into timed windows. Each Add appends a value under a lock on the
 * buffer. Once intervalSec seconds have passed since the window began, it logs the tag and each
 * selected statistic through LogManager.Logger and starts a new window. Reports occur only during
 * Add, never on a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belsarel.VI.Core.Logging
{
    public class SamplingLogger
    {
        /// <summary>
        /// Flags combine, e.g. Average | Min = 5.
        /// </summary>
        [Flags]
        public enum Function : uint
        {
            Average = 1 << 0,
            Max = 1 << 1,
            Min = 1 << 2,
            Count = 1 << 3,
        }

        readonly string tag;
        readonly int intervalSec;
        readonly Function function;
        /// <summary>
        /// Enum.GetValues orders members by value, so output always reads Average, Max, Min, Count.
        /// </summary>
        readonly Function[] functionArray;
        readonly List<double> buffer = new List<double>();
        readonly StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Despite its name, this is the start of the current window.
        /// </summary>
        DateTime nextInterval = DateTime.Now;

        public SamplingLogger(string tag, int intervalSec, Function functions)
        {
            this.tag = tag;
            this.intervalSec = intervalSec;
            this.function = functions;
            this.functionArray = Enum.GetValues(typeof(Function)).Cast<Function>().ToArray();
        }

        public void Add(double value)
        {
            lock (this.buffer)
            {
                this.buffer.Add(value);
                this.LogDistinct();
            }
        }

        void LogDistinct()
        {
            // With intervalSec 10, an Add 9.5 s into the window returns; one at 10.2 s reports,
            // including that sample.
            if ((DateTime.Now - this.nextInterval).TotalSeconds < intervalSec)
                return;

            this.sb.Clear();
            this.sb.Append(this.tag);
            this.sb.Append(' ');
            foreach (var item in this.functionArray)
                if (this.function.HasFlag(item))
                    this.sb.Append($"{item}:{this.LogMethod(item)} ");
            LogManager.Logger.Information(this.sb.ToString());

            this.buffer.Clear();
            this.nextInterval = DateTime.Now;
        }

        string LogMethod(Function f)
        {
            if (this.buffer.Count == 0)
                return "NA";
            switch (f)
            {
                case Function.Average:
                    // Samples 2, 4 and 9 give Average 5.
                    return $"{this.buffer.Sum() / this.buffer.Count()}";
                case Function.Max:
                    return $"{this.buffer.Max()}";
                case Function.Min:
                    return $"{this.buffer.Min()}";
                case Function.Count:
                    return $"{this.buffer.Count}";
                default:
                    return "NA";
            }
        }
    }
}

/*
 * Times a named section with a Stopwatch between Start and Stop, logs the elapsed milliseconds
 * through ErrorManager as Info, and returns them.
 */
using System;
using System.Diagnostics;

namespace Telvinia.Diagnostics
{
  public sealed class MeasureTime
  {
    private string name;
    private Stopwatch watch;

    public MeasureTime(string name)
    {
      this.name = name;
      watch = new Stopwatch();
    }

    public void Start()
    {
      watch.Start();
    }

    public double Stop()
    {
      watch.Stop();

      // Ticks are 100 ns each, so 25,000 ticks divided by 10,000 gives 2.5 ms.
      double ticks = watch.Elapsed.Ticks;
      // Angabe in[ms]
      ErrorManager.Write(String.Format("Measured time for {0}: {1} ms", name, ticks / 10000.0), ErrorType.Info);
      // Resetting makes the next Start count from zero instead of adding to the last run.
      watch.Reset();
      return ticks / 10000.0;
    }
  }
}

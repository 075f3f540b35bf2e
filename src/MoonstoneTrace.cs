/*
 * Sets up optional tracing of hardware port traffic through a named MoonstoneTraceSource.
 * GetConfigSettings reads per-direction log lengths from the source's configuration attributes.
 * EnableTracing wraps an IPort in a PortTrace that logs through the source and copies those
 * lengths once, so GetConfigSettings must run first for configured values to apply. Disabling,
 * whether called directly or triggered by the wrapped port's disconnect, logs a marker, turns the
 * source off, flushes it and drops the wrapper.
 */
namespace Agilent.CommonBaseband.HWControl {
    using System;
    using System.Collections;
    using System.Diagnostics;

    public class MoonstoneTrace
    {
        private string m_name;

        internal MoonstoneTrace(string name)
        {
            // For name "Rx" this gives source "MoonstoneRx" and file "MoonstoneRxTrace.txt".
            this.m_name = "Moonstone" + name;
            this.Filename = this.m_name + "Trace.txt";
            this.Source = new MoonstoneTraceSource(this.m_name);
            // Each log length defaults to 8 data words per transfer until configuration overrides
            // it.
            this.ReadLogLength = 8;
            this.ReadFifoLogLength = 8;
            this.WriteLogLength = 8;
            this.WriteFifoLogLength = 8;
            // When the source carries only the DefaultTraceListener, that listener is removed so
            // EnableTracing adds the file listener instead. Any other configured listener set is
            // kept.
            if ((this.Source.Listeners.Count == 1) && (this.Source.Listeners[0] is DefaultTraceListener))
            {
                this.Source.Listeners.RemoveAt(0);
            }
        }

        public MoonstoneTraceSource Source { get; private set; }

        public PortTrace Port { get; private set; }

        public string Filename { get; set; }

        public int ReadLogLength { get; set; }

        public int ReadFifoLogLength { get; set; }

        public int WriteLogLength { get; set; }

        public int WriteFifoLogLength { get; set; }

        internal void GetConfigSettings()
        {
            foreach (DictionaryEntry entry in this.Source.Attributes)
            {
                int length;
                // Keys match without regard to case. A value that fails to parse as an int is
                // skipped, leaving the earlier length, and unknown keys are ignored.
                if (string.Equals((string)entry.Key, "readLogLength", StringComparison.OrdinalIgnoreCase) && int.TryParse((string)entry.Value, out length))
                {
                    this.ReadLogLength = length;
                    continue;
                }
                if (string.Equals((string)entry.Key, "readFifoLogLength", StringComparison.OrdinalIgnoreCase) && int.TryParse((string)entry.Value, out length))
                {
                    this.ReadFifoLogLength = length;
                    continue;
                }
                if (string.Equals((string)entry.Key, "writeLogLength", StringComparison.OrdinalIgnoreCase) && int.TryParse((string)entry.Value, out length))
                {
                    this.WriteLogLength = length;
                    continue;
                }
                if (string.Equals((string)entry.Key, "writeFifoLogLength", StringComparison.OrdinalIgnoreCase) && int.TryParse((string)entry.Value, out length))
                {
                    this.WriteFifoLogLength = length;
                }
            }
        }

        public IPort EnableTracing(IPort ioPort)
        {
            // A file listener is added only when no listener exists, so configured listeners take
            // precedence over Filename.
            if (this.Source.Listeners.Count == 0)
            {
                TextWriterTraceListener listener = new TextWriterTraceListener(this.Filename);
                this.Source.Listeners.Add(listener);
            }
            this.Source.Switch.Level = SourceLevels.Verbose;
            DateTime now = DateTime.Now;
            this.Source.TraceInformation("Trace enabled " + now.ToShortDateString() + " " + now.ToLongTimeString());
            // Each call builds a new PortTrace with its own subscription to the disconnect event.
            this.Port = new PortTrace(ioPort, this.Source);
            this.Port.ReadLogLength = this.ReadLogLength;
            this.Port.ReadFifoLogLength = this.ReadFifoLogLength;
            this.Port.WriteLogLength = this.WriteLogLength;
            this.Port.WriteFifoLogLength = this.WriteFifoLogLength;
            this.Port.DisconnectEvent += new EventHandler(this.Port_DisconnectEvent);
            return this.Port;
        }

        private void Port_DisconnectEvent(object sender, EventArgs e)
        {
            this.DisableTracing();
        }

        public void DisableTracing()
        {
            DateTime now = DateTime.Now;
            this.Source.TraceInformation("Trace disabled " + now.ToShortDateString() + " " + now.ToLongTimeString());
            // Turning the level off before flushing stops further lines while writing out the
            // disabled marker.
            this.Source.Switch.Level = SourceLevels.Off;
            this.Source.Flush();
            this.Port = null;
        }
    }
}

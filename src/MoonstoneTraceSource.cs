namespace Agilent.CommonBaseband.HWControl {
    using System.Diagnostics;

    public class MoonstoneTraceSource : TraceSource
    {
        public MoonstoneTraceSource(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Only these attribute names are accepted for this source in the application's trace
        /// configuration.
        /// </summary>
        protected override string[] GetSupportedAttributes()
        {
            return new string[] { "readLogLength", "readFifoLogLength", "writeLogLength", "writeFifoLogLength" };
        }
    }
}

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// <para>Modes available for main memory read-back accumulation </para>
    /// </summary>
    public enum AccumulationModes
    {
        /// <summary>
        /// 	No accumulation; just return the result of a single acquire.
        /// </summary>
        Off = 0,

        /// <summary>
        /// 	Each input sample is added to the vector element of the corresponding position in the input data.
        /// </summary>
        VectorAverage = 1,

        /// <summary>
        /// 	Each input sample is interpreted as an address, and the value in the
        /// 	corresponding vector element is incremented regardless of magnitude or value.
        /// </summary>
        Histogram = 2
    }
}

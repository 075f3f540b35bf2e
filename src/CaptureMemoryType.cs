using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// Main Memory Type
    /// </summary>
    public enum CaptureMemoryType : int
    {
        /// <summary>
        /// 	from network analyzer SV chip measurement port
        /// </summary>
        Dram = 0,

        /// <summary>
        /// 	from network analyzer SV chip fast i/o port
        /// </summary>
        FastCap = 1
    }
}

/*
 * Data formats selectable for Arb data, each with an explicit int code; the codes are not
 * sequential.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum ArbDataFormat : int
    {
        IQ32Bit = 3,
        IOnly16Bit = 66,
        IQ64Bit = 36,
        IOnly32Bit = 99,
        Symbol4Bit = 128,
        Symbol8Bit = 129,
        Symbol16Bit = 130,
        Symbol32Bit = 131,
        Symbol64Bit = 132
    }
}

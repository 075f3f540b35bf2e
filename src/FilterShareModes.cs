/*
 * Internal modes for sharing filters between channels, with explicit non-sequential codes.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    internal enum FilterShareModes : int
    {
        ChannelA = 0,
        Alternating = 1,
        Independent = 4,
        ChannelB = 5,
        None = 8
    };
}

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    internal delegate void MemoryMoveDelegate(int srcAddr, int dstAddr, int length);
}

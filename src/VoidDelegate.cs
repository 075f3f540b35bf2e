namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    internal delegate void VoidDelegate();
}

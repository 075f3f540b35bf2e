namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public delegate void PortEventDelegate(object sender, PortEventArgs eventFlags);
}

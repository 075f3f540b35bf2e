namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public delegate void ReceiverEventDelegate(object sender, ReceiverEventArgs eventFlags);
}

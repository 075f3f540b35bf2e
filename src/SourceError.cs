/*
 * Source error codes. Apart from None and All, every member is one bit from 0x1 to 0x1000. All is
 * -1, meaning every bit is set, so a bitwise AND with it keeps any combination of errors.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum SourceError : int
    {
        None = 0,
        All = -1,
        IlbErr = 1,
        DacOvld = 2,
        DacDrop = 4,
        MrkErr = 8,
        FeldInPll = 0x10,
        FeldDcm = 0x20,
        FeldPll = 0x40,
        FadeOvld = 0x80,
        FadeDrop = 0x100,
        DspDrop = 0x200,
        SlugErr = 0x400,
        FlashErr = 0x800,
        DacDcm = 0x1000
    }
}

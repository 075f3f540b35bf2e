/*
 * Sources for Arb data: block RAM, DRAM, Gaussian or uniform noise.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum ArbDataSource : int
    {
        BlockRam = 0,
        Dram = 1,
        GaussianNoise = 2,
        UniformNoise = 3
    }    
}

/*
 * Describes a filter specification through settable mode, delay and tap count, and writes time or
 * frequency coefficients into arrays the caller supplies.
 */
namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// FilterSpecification interface
	/// </summary>
	public interface IFilterSpec
	{
		void GetTimeCoef(double[] coef);
		void GetFreqCoef(double[] coef, int size);
		Filter.FilterModes Mode { get; set; }
		double Delay { get; set; }
		int TapCount { get; set; }
	}
}

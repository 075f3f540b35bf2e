/*
 * Holds the result of a step calibration: complex coefficients, a step magnitude and an integer
 * delay. The constructors default the delay to 0 and the coefficients to null. CloneReversed
 * builds an independent copy with conjugated coefficients.
 */
using Agilent.CommonBaseband.DspLib;
namespace Agilent.CommonBaseband.HWControl
{
	public class StepCalComplexResult
	{
		#region Public Members
		public Complex[] Coefficients;
		public double StepMagnitude;
		public int Delay;
		#endregion

		#region Contructor

		public StepCalComplexResult()
		:this(null, 0.0, 0)
		{
		}

		public StepCalComplexResult(Complex[] coefficients, double stepMagnitude)
		:this(coefficients, stepMagnitude, 0)
		{
		}

		public StepCalComplexResult(Complex[] coefficients, double stepMagnitude, int delay)
		{
			this.Coefficients = coefficients;
			this.StepMagnitude = stepMagnitude;
			this.Delay = delay;
		}

		#endregion Contructor

		#region Public Methods

		/// <summary>
		/// Copies the delay and magnitude and fills a new array with the conjugate of each
		/// coefficient, keeping their order. Null Coefficients throw NullReferenceException.
		/// </summary>
		public StepCalComplexResult CloneReversed()
		{
			StepCalComplexResult crr = new StepCalComplexResult();
			crr.Delay = this.Delay;
			crr.StepMagnitude = this.StepMagnitude;
			crr.Coefficients = new Complex[this.Coefficients.Length];
			for (int i = 0; i < this.Coefficients.Length; i++)
			{
				crr.Coefficients[i] = this.Coefficients[i].Conj();

			}
			return crr;
		}

		#endregion Public Methods
	}
}

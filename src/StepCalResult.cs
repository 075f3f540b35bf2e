namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Compensation to be used for crosstalk adjustment.
    /// </summary>
    public class StepCalCompensation
    {
        /// <summary>
        /// Crosstalk calibration factor for each channel.
        /// </summary>
        public double[] CrossTalk;

        /// <summary>
        /// The caller's array is kept rather than copied, so later changes to it show here.
        /// </summary>
        public StepCalCompensation(double[] crossTalk)
        {
            CrossTalk = crossTalk;
        }
    }
    
    /// <summary>
    /// Wraps the results of a step calibration.
    /// </summary>
    public class StepCalResult
    {
        public double[] Coefficients;
        public double[] AuxData;
        public double StepMagnitude;
        public int Delay;

        /// <summary>
        /// This constructor leaves AuxData null and Delay at 0.
        /// </summary>
        public StepCalResult(double[] coefficients, double stepMagnitude)
            : this(coefficients, null, stepMagnitude, 0)
        { }

        public StepCalResult(double[] coefficients, double[] auxData, double stepMagnitude, int delay)
        {
            Coefficients = coefficients;
            AuxData = auxData;
            StepMagnitude = stepMagnitude;
            Delay = delay;
        }
    }
}

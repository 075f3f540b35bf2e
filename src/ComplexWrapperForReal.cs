/*
 * Exposes a real-valued double array as read-only complex values, each with a zero imaginary part,
 * so real samples can be consumed where complex ones are expected.
 */
namespace Agilent.CommonBaseband.HWControl
{
    internal class ComplexWrapperForReal
    {
        private double[] m_array;

        internal ComplexWrapperForReal(double[] array)
        {
            this.m_array = array;
        }

        public DspLib.Complex this[int index]
        {
            get
            {
                return new DspLib.Complex(this.m_array[index], 0.0);
            }
        }

        public int Length
        {
            get
            {
                return this.m_array.Length;
            }
        }
    }
}

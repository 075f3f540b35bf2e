/*
 * Presents a flat array of interleaved real and imaginary doubles as indexable DspLib.Complex
 * values, reading and writing straight through to the wrapped array.
 */
namespace Agilent.CommonBaseband.HWControl
{
    internal class ComplexWrapper
    {
        private double[] m_array;

        internal ComplexWrapper(double[] array)
        {
            this.m_array = array;
        }

        public DspLib.Complex this[int index]
        {
            get
            {
                return new DspLib.Complex(this.m_array[index * 2], this.m_array[(index * 2) + 1]);
            }
            set
            {
                this.m_array[index * 2] = value.re;
                this.m_array[(index * 2) + 1] = value.im;
            }
        }

        public int Length
        {
            get
            {
                // Integer division drops an odd trailing element, so 7 doubles give 3 values.
                return (this.m_array.Length / 2);
            }
        }
    }
}

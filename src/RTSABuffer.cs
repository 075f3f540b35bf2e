/*
 * Alternates between two buffers: one receives histogram data while the other,
 * CurrentOutputBuffer, is read out. NextBuffer toggles the index between 0 and 1, and Reset
 * returns it to 0.
 */
namespace Agilent.CommonBaseband.HWControl {
    public class RTSABuffer
    {
        private int m_CurrentHistogramBuffer;

        public RTSABuffer()
        {
            this.m_CurrentHistogramBuffer = 0;
        }

        public void Reset()
        {
            this.m_CurrentHistogramBuffer = 0;
        }

        public void NextBuffer()
        {
            this.m_CurrentHistogramBuffer++;
            if (this.m_CurrentHistogramBuffer > 1)
            {
                this.m_CurrentHistogramBuffer = 0;
            }
        }

        public int CurrentHistogramBuffer
        {
            get
            {
                return this.m_CurrentHistogramBuffer;
            }
        }

        public int CurrentOutputBuffer
        {
            get
            {
                // Always the other buffer: histogram 0 gives output 1, and histogram 1 gives
                // output 0.
                return ((this.m_CurrentHistogramBuffer + 1) % 2);
            }
        }
    }
}

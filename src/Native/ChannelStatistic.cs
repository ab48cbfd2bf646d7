/*
 * Pairs a summed value with the number of samples it covers and works out their mean when asked;
 * ColorData.GetBlackStatistics creates one of these for each channel.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System;

    public struct ChannelStatistic
    {
        private Int32 m_sum;
        private Int32 m_count;

        public ChannelStatistic(Int32 sum, Int32 count)
        {
            this.m_sum = sum;
            this.m_count = count;
        }

        #region Properties

        public Int32 Sum
        {
            get { return m_sum; }
            set { m_sum = value; }
        }

        public Int32 Count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        public Double Average
        {
            // Both operands are converted to Double before dividing, so a Sum of 10 and a Count of
            // 4 give 2.5 rather than 2. A Count of zero gives NaN or infinity instead of throwing.
            get { return (Double)this.m_sum / (Double)m_count; }
        }

        #endregion
    }
}

/*
 * Copies a native per-channel black level block into managed fields at construction. The block
 * holds four channel corrections, then a block height and width, then that many values laid out
 * row by row. Setters and later native changes do not affect each other.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System;

    public unsafe class PerChannelBlackCorrection
    {
        private Int32[] m_correction;
        private Int32 m_blockHeight;
        private Int32 m_blockWidth;
        private Int32[,] m_block;

        /// <summary>
        /// Layout: cblack[0..3] are the channels, [4] is the height, [5] is the width, and from [6]
        /// on come height times width values. A 2 by 3 block occupies cblack[6] to cblack[11].
        /// </summary>
        internal PerChannelBlackCorrection(UInt32* cblack)
        {
            this.m_correction = new Int32[4]
            {
                (Int32)cblack[0],
                (Int32)cblack[1],
                (Int32)cblack[2],
                (Int32)cblack[3]
            };
            this.m_blockHeight = (Int32)cblack[4];
            this.m_blockWidth = (Int32)cblack[5];
            // The height and width must be read before this copy, because they set the array's
            // shape.
            this.m_block = NativeMethods.CopyToTwoDimensionalArray((Int32*)&cblack[6], this.m_blockHeight, this.m_blockWidth, false);
        }

        #region Properties

        public Int32[] Correction
        {
            get { return m_correction; }
            set { m_correction = value; }
        }

        public Int32 BlockHeight
        {
            get { return m_blockHeight; }
            set { m_blockHeight = value; }
        }

        public Int32 BlockWidth
        {
            get { return m_blockWidth; }
            set { m_blockWidth = value; }
        }

        public Int32[,] Block
        {
            get { return m_block; }
            set { m_block = value; }
        }

        #endregion
    }
}

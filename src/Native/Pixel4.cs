/*
 * Groups four values of one type, one per channel, stored in R, G1, B, G2 order. ColorData fills
 * it in that order from native coefficient rows.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System.Diagnostics;

    /// <summary>
    /// The debugger display lists the channels in constructor order, with B before G2.
    /// </summary>
    [DebuggerDisplay("R={R}, G1={G1}, B={B}, G2={G2}")]
    public struct Pixel4<T>
    {
        private T m_R;
        private T m_G1;
        private T m_B;
        private T m_G2;

        /// <summary>
        /// The argument order is R, G1, B, G2, not R, G1, G2, B. Because this is a mutable struct,
        /// setting a property on a copy does not change the original.
        /// </summary>
        public Pixel4(T r, T g1, T b, T g2)
        {
            this.m_R = r;
            this.m_G1 = g1;
            this.m_B = b;
            this.m_G2 = g2;
        }

        #region Properties

        public T R
        {
            get { return this.m_R; }

            set { this.m_R = value; }
        }

        public T G1
        {
            get { return this.m_G1; }

            set { this.m_G1 = value; }
        }

        public T B
        {
            get { return this.m_B; }

            set { this.m_B = value; }
        }

        public T G2
        {
            get { return this.m_G2; }

            set { this.m_G2 = value; }
        }

        #endregion
    }
}

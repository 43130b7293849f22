using System.Windows;

namespace Evviria.PDF
{
    /// <summary>
    /// Page information.
    /// </summary>
    public sealed class PageInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="size">The width and height of the page. For illustration, a width of 1.0 unit measures 1/72 of an inch
        /// in default user space.</param>
        /// <param name="rotation">The page rotation count. It can be 0, 1, 2, or 3, meaning 0, 90, 180, or 270 degrees clockwise, respectively.</param>
        public PageInfo(Size size, int rotation)
        {
            // Size is stored as given; units are 1/72 inch, so 612 by 792 is 8.5 by 11 inches.
            m_size = size;
            m_rotation = rotation;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PageInfo()
        {
            // A rotation of -1 is outside 0..3 and marks an info object that has not been filled
            // in.
            m_size = new Size(0, 0);
            m_rotation = -1;
        }

        /// <summary>
        /// Set or get the width and height of the page.
        /// </summary>
        public Size Size
        {
            // Neither setter validates its value, so Rotation can hold anything besides -1 and
            // 0..3.
            set { m_size = value; }
            get { return m_size; }
        }

        /// <summary>
        /// Set or get the page rotation count.
        /// </summary>
        /// <value>It can be 0, 1, 2, or 3, meaning 0, 90, 180, or 270 degrees clockwise, respectively.</value>
        public int Rotation
        {
            set { m_rotation = value; }
            get { return m_rotation; }
        }

        private Size m_size;
        private int m_rotation;
    }

}

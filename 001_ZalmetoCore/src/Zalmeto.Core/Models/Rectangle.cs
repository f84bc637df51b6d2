/*
 * Stores a box as pixel edges, with proportional position and size kept as separate, unlinked
 * values.
 */
namespace Zalmeto.Core.Models
{
    public class Rectangle
    {
        public int Top { get; set; }
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Right { get; set; }

        /// <summary>
        /// Left 10 and Right 50 give a Width of 40; Height works the same way from Top and Bottom.
        /// </summary>
        public int Width
        {
            get
            {
                return Right - Left;
            }
        }

        public int Height
        {
            get
            {
                return Bottom - Top;
            }
        }

        public double ProportionalX1 { get; set; }
        public double ProportionalY1 { get; set; }
        public double ProportionalWidth { get; set; }
        public double ProportionalHeight { get; set;}
    }
}

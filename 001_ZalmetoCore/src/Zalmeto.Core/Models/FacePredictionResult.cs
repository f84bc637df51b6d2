/*
 * Holds a label and distance, starting at -1 and 0.
 */
namespace Zalmeto.Core.Models
{
    public class FacePredictionResult
    {
        public int Label = -1;
        public double Distance = 0;
    }
}

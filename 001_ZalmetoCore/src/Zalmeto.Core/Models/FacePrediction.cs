/*
 * Attaches a double prediction score to a Face; both values are stored as set.
 */
namespace Zalmeto.Core.Models
{
    public class FacePrediction
    {
        public Face Face
        {
            get { return _face; }
            set { _face = value; }
        }
        private Face _face;

        public double Prediction
        {
            get { return _prediction; }
            set { _prediction = value; }
        }
        private double _prediction;
    }
}

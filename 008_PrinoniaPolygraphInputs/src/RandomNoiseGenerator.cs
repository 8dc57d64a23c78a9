using System;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Adds a random integer in [0, NoiseRange) to each sample.
    /// </summary>
    public class RandomNoiseGenerator : InputSource
    {
        private Random rndNoiseGenerator;
        private int _noiseRange;

        public RandomNoiseGenerator(InputSource source, int noiseRange) : base(source)
        {
            rndNoiseGenerator = new Random();
            _noiseRange = noiseRange;
        }

        public int NoiseRange
        {
            get { return _noiseRange; }
            set { _noiseRange = value; }
        }

        protected override void OnReset()
        {
        }

        /// <summary>
        /// Apply modifications to given input data and add some random noise.
        /// </summary>
        /// <param name="originalData">The input data.</param>
        /// <returns></returns>
        protected override double AddDataPoint(double originalData)
        {
            // Random.Next throws if the range is negative; a range of zero always adds zero.
            return originalData + rndNoiseGenerator.Next(_noiseRange);
        }
    }
}

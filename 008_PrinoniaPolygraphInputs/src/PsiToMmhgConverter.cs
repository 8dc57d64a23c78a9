/*
 * Converts each pressure sample from psi to mmHg with a fixed factor and keeps no state; for
 * example, 2 psi becomes 103.43.
 */
namespace Prinonia.Polygraph.Inputs
{
    public class PsiToMmhgConverter : InputSource
    {
        public PsiToMmhgConverter(InputSource source)
            : base(source)
        {
        }

        protected override double AddDataPoint(double originalData)
        {
            // conversion from psi to mmhg
            return originalData * 51.715;
        }

        protected override void OnReset()
        {
        }
    }
}

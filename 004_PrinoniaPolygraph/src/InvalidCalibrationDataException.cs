/*
 * An exception type that carries only a message about invalid calibration data.
 */
using System;

namespace Prinonia.Polygraph
{
    public class InvalidCalibrationDataException : Exception
    {
        public InvalidCalibrationDataException( string message ) : base( message )
        {
        }
    }
}

/*
 * Holds an instrument's calibration set and converts it to and from a fixed 256-byte record. The
 * set has three pressure channels, each with a five-term regression plus six integer pressure
 * coefficients, and three channels that have only a regression. ToBytes writes an 11-byte text
 * marker, a version byte, a two-byte length, an MD5 digest of the payload and a 201-byte payload.
 * The byte-array constructor checks the marker, the version range and the digest, then passes the
 * payload to one of three loaders. ToBytes and every loader walk the same field order and offsets,
 * so a layout change in one must be mirrored in the others, and the small Store/Get helpers fix
 * the encodings as big-endian floats and sign-magnitude big-endian ints.
 */
using System;
using Prinonia.Polygraph.Inputs;
using System.Security.Cryptography;
using System.Text;
using VASTRemote.Communication;
using System.Linq;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// There are two ways to build this: the parameterless constructor gives fresh channel objects
	/// dated today at the current version, while the byte-array constructor fills every property
	/// only through the loader it selects.
	/// </summary>
	public class CPSEliteCalibrationData
	{
		/// <summary>
		/// This is the version ToBytes writes and the highest one the byte-array constructor
		/// accepts; as an instance field with an initializer it is set before either constructor
		/// body runs, so the version check can read it.
		/// </summary>
		public readonly int CurrentVersion = 5;

		public CPSEliteCalibrationData()
		{
			// Each channel gets its own new object, so two fresh sets share no channel state.
			BPData = new PressureCalibrationData();
			TRData = new PressureCalibrationData();
			ARData = new PressureCalibrationData();
			SCData = new RegressionCoefficients();
			SRData = new RegressionCoefficients();
			PLEData = new RegressionCoefficients();
			CalibrationDate = DateTime.Today;
			Version = CurrentVersion;
		}

		/// <summary>
		/// BP, TR and AR have private setters and are replaced only by the constructors and
		/// loaders, while callers can reassign SC, SR and PLE.
		/// </summary>
		public PressureCalibrationData BPData { get; private set; }
		public PressureCalibrationData TRData { get; private set; }
		public PressureCalibrationData ARData { get; private set; }
		public RegressionCoefficients SCData { get; set; }
		public RegressionCoefficients SRData { get; set; }
		public RegressionCoefficients PLEData { get; set; }
		/// <summary>
		/// This is the version the data was read as. ToBytes ignores it and always writes
		/// CurrentVersion with the version 5 layout, so loading a version 3 record and saving it
		/// again changes its format.
		/// </summary>
		public int Version { get; private set; }
		/// <summary>
		/// Only the year offset from 2000, the month and the day survive ToBytes; the time of day
		/// is dropped.
		/// </summary>
		public DateTime CalibrationDate { get; set; }

		/// <summary>
		/// True only when all six WasCalibrated flags are set, so a single uncalibrated channel
		/// makes it false; BP, TR and AR must each still hold a RegressionCoefficients instance.
		/// </summary>
		public bool AllSensorsCalibrated
		{
			get { return (BPData.RegressionCoefficients.WasCalibrated && TRData.RegressionCoefficients.WasCalibrated && ARData.RegressionCoefficients.WasCalibrated && SCData.WasCalibrated && SRData.WasCalibrated && PLEData.WasCalibrated); }
		}

		/// <summary>
		/// Pairs a channel's regression with its integer coefficients; the constructor creates only
		/// the regression, and Coefficients is set by the loaders or by the caller.
		/// </summary>
		public class PressureCalibrationData
		{
			public PressureCalibrationData()
			{
				RegressionCoefficients = new RegressionCoefficients();
			}

			public RegressionCoefficients RegressionCoefficients { get; set; }
			public PressureCoefficients Coefficients { get; set; }
		}

		/// <summary>
		/// The payload is 201 bytes. BP, TR and AR each take a 21-byte regression block (five
		/// floats and a flag) plus six 4-byte ints, 45 bytes each. SC, SR and PLE follow as 21-byte
		/// blocks, then the year, month and day. The sizes add up as 3×45 + 3×21 + 3 = 201, which
		/// fills dataToSave exactly.
		/// </summary>
		public byte[] ToBytes()
		{
			// The header has 11 marker bytes, a zero byte at 11, the version at 12, the length at
			// 13–14 and the 16-byte digest at 15–30, with the payload from 31. That uses 232 bytes
			// and leaves the rest zero.
			byte[] buffer = new byte[256];
			byte[] dataToSave = new byte[201];

			int offset = 0;

			// BP values
			offset = StoreRegressionCoefficients(BPData.RegressionCoefficients, dataToSave, offset);
			// Each integer coefficient takes four sign-magnitude bytes, in C1 to C6 order, and the
			// loaders read them back in that same order.
			offset = StoreInt(BPData.Coefficients.PressureSensitivity_C1, dataToSave, offset);
			offset = StoreInt(BPData.Coefficients.PressureOffset_C2, dataToSave, offset);
			offset = StoreInt(BPData.Coefficients.TempSensitivityCoefficient_C3, dataToSave, offset);
			offset = StoreInt(BPData.Coefficients.TempOffsetCoefficient_C4, dataToSave, offset);
			offset = StoreInt(BPData.Coefficients.ReferenceTemp_C5, dataToSave, offset);
			offset = StoreInt(BPData.Coefficients.TemperatureSensitivity_C6, dataToSave, offset);
			// TR values
			offset = StoreRegressionCoefficients(TRData.RegressionCoefficients, dataToSave, offset);
			offset = StoreInt(TRData.Coefficients.PressureSensitivity_C1, dataToSave, offset);
			offset = StoreInt(TRData.Coefficients.PressureOffset_C2, dataToSave, offset);
			offset = StoreInt(TRData.Coefficients.TempSensitivityCoefficient_C3, dataToSave, offset);
			offset = StoreInt(TRData.Coefficients.TempOffsetCoefficient_C4, dataToSave, offset);
			offset = StoreInt(TRData.Coefficients.ReferenceTemp_C5, dataToSave, offset);
			offset = StoreInt(TRData.Coefficients.TemperatureSensitivity_C6, dataToSave, offset);
			// AR values
			offset = StoreRegressionCoefficients(ARData.RegressionCoefficients, dataToSave, offset);
			offset = StoreInt(ARData.Coefficients.PressureSensitivity_C1, dataToSave, offset);
			offset = StoreInt(ARData.Coefficients.PressureOffset_C2, dataToSave, offset);
			offset = StoreInt(ARData.Coefficients.TempSensitivityCoefficient_C3, dataToSave, offset);
			offset = StoreInt(ARData.Coefficients.TempOffsetCoefficient_C4, dataToSave, offset);
			offset = StoreInt(ARData.Coefficients.ReferenceTemp_C5, dataToSave, offset);
			offset = StoreInt(ARData.Coefficients.TemperatureSensitivity_C6, dataToSave, offset);
			// SC
			offset = StoreRegressionCoefficients(SCData, dataToSave, offset);
			// SR
			offset = StoreRegressionCoefficients(SRData, dataToSave, offset);
			// PLE
			offset = StoreRegressionCoefficients(PLEData, dataToSave, offset);
			// Calibration date
			offset = StoreByte((byte)(CalibrationDate.Year - 2000), dataToSave, offset);
			// The month and day each take one byte, as the year before them does. The year byte
			// holds Year minus 2000, so 2024 is stored as 24, and the unchecked cast wraps outside
			// 2000–2255.
			offset = StoreByte(Convert.ToByte(CalibrationDate.Month), dataToSave, offset);
			offset = StoreByte(Convert.ToByte(CalibrationDate.Day), dataToSave, offset);

			// hash data for check
			MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
			// The digest covers only the payload, not the header, so the version and length bytes
			// are not part of what it checks.
			hasher.TransformFinalBlock(dataToSave, 0, dataToSave.Length);

			// Store preambule
			byte[] preambule = System.Text.Encoding.UTF8.GetBytes("CALIBRATION");
			// The marker is 11 UTF-8 bytes, and the reader compares bytes 0–10 against the same
			// text.
			Array.Copy(preambule, 0, buffer, 0, preambule.Length);
			// Version
			buffer[preambule.Length + 1] = (byte)CurrentVersion;
			// Store data length
			buffer[preambule.Length + 2] = (byte)(dataToSave.Length >> 8 & 0xFF);
			// The length is big-endian, so 201 is written as 0x00 then 0xC9.
			buffer[preambule.Length + 3] = (byte)(dataToSave.Length & 0xFF);
			// Store hash
			Array.Copy(hasher.Hash, 0, buffer, preambule.Length + 4, hasher.Hash.Length);
			// Store data
			Array.Copy(dataToSave, 0, buffer, preambule.Length + 4 + hasher.Hash.Length, dataToSave.Length);

			// The returned array is always 256 bytes, which is above the 226-byte minimum the
			// reader requires.
			return buffer;
		}

		/// <summary>
		/// Writes a 21-byte block: Beta0 to Beta4 narrowed to float, which loses any precision
		/// beyond single precision, then 1 or 0 for the flag.
		/// </summary>
		private int StoreRegressionCoefficients(RegressionCoefficients regressionCoefficients, byte[] buffer, int offset)
		{
			offset = StoreFloat((float)regressionCoefficients.Beta0, buffer, offset);
			offset = StoreFloat((float)regressionCoefficients.Beta1, buffer, offset);
			offset = StoreFloat((float)regressionCoefficients.Beta2, buffer, offset);
			offset = StoreFloat((float)regressionCoefficients.Beta3, buffer, offset);
			offset = StoreFloat((float)regressionCoefficients.Beta4, buffer, offset);
			offset = StoreByte((byte)(regressionCoefficients.WasCalibrated ? 1 : 0), buffer, offset);
			return offset;
		}

		/// <summary>
		/// Each Store helper writes at offset and returns the next free position, so calls chain by
		/// reassigning offset.
		/// </summary>
		private int StoreByte(byte value, byte[] buffer, int offset)
		{
			buffer[offset] = value;
			return offset + 1;
		}

		/// <summary>
		/// Sign-magnitude and big-endian: the high bit of the first byte carries the sign and the
		/// other 31 bits hold the absolute value, so -5 becomes 80 00 00 05. Math.Abs throws
		/// OverflowException for int.MinValue, so that value cannot be stored.
		/// </summary>
		private int StoreInt(int value, byte[] buffer, int offset)
		{
			int tmp = Math.Abs(value);
			buffer[offset] = (byte)(((tmp >> 24) & 0xFF) | ((value < 0) ? 0x80 : 0));
			buffer[offset + 1] = (byte)((tmp >> 16) & 0xFF);
			buffer[offset + 2] = (byte)((tmp >> 8) & 0xFF);
			buffer[offset + 3] = (byte)(tmp & 0xFF);
			return offset + 4;
		}

		/// <summary>
		/// Writes the IEEE 754 single-precision bytes most significant first whatever the CPU, so
		/// 1.0f becomes 3F 80 00 00. On little-endian machines the bytes from BitConverter are
		/// reversed to get this order.
		/// </summary>
		private int StoreFloat(float value, byte[] buffer, int offset)
		{
			byte[] b = BitConverter.GetBytes(value);

			//NOTE: Expecting all C# CPUs IEEE 754N compliant
			if (BitConverter.IsLittleEndian)
			{
				buffer[offset] = b[3];
				buffer[offset + 1] = b[2];
				buffer[offset + 2] = b[1];
				buffer[offset + 3] = b[0];
			}
			else
			{
				buffer[offset] = b[0];
				buffer[offset + 1] = b[1];
				buffer[offset + 2] = b[2];
				buffer[offset + 3] = b[3];
			}

			return offset + 4;
		}

		/// <summary>
		/// Reverses StoreInt: masks off the sign bit, rebuilds the 31-bit magnitude and negates it
		/// if the bit was set, so 80 00 00 00 decodes to 0.
		/// </summary>
		private int GetInt(byte[] buffer, int offset)
		{
			int result = (((buffer[offset] & 0x7F) << 24) +
						  (buffer[offset + 1] << 16) +
						  (buffer[offset + 2] << 8) +
						  buffer[offset + 3]);

			if ((buffer[offset] & 0x80) == 0x80)//sign bit
				return -result;
			return result;
		}

		/// <summary>
		/// Returns an int so the loaders can compare it with 0, and any non-zero byte counts as
		/// calibrated.
		/// </summary>
		private int GetByte(byte[] buffer, int offset)
		{
			return buffer[offset];
		}

		/// <summary>
		/// Reverses StoreFloat; on big-endian hosts the stored order already matches BitConverter,
		/// so the bytes are read in place.
		/// </summary>
		private float GetFloat(byte[] buffer, int offset)
		{
			//NOTE: Expecting all C# CPUs IEEE 754N compliant
			if (BitConverter.IsLittleEndian)
			{
				byte[] b = { buffer[offset + 3], buffer[offset + 2], buffer[offset + 1], buffer[offset] };
				return (BitConverter.ToSingle(b, 0));
			}
			else
			{
				return BitConverter.ToSingle(buffer, offset);
			}
		}

		/// <summary>
		/// Version 3 is using the older units for high/low pressures and slope/intercept results
		/// </summary>
		/// <param name="calibrationData"></param>
		private void LoadV3Calibration(byte[] calibrationData)
		{
			// Version 3 stores the regression terms as sign-magnitude ints in units of 1e-9, so a
			// stored 1500000000 yields 1.5. Its field offsets are the same as in the later
			// formats.
			double pressureScaling = 0.000000001;
			int offset = 0;
			BPData = new PressureCalibrationData();
			// Offsets advance inside the argument list, which relies on C#'s left-to-right
			// evaluation. The terms are read at 0, 4, 8, 12 and 16 and the flag at 20. The
			// coefficients then step 1 past the flag and 4 per int, so the BP block ends with C6
			// at 41.
			BPData.RegressionCoefficients = new RegressionCoefficients(GetInt(calibrationData, offset) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetByte(calibrationData, offset += 4) > 0);
			// Q1 to Q6 are not in the record; every loader sets the same fixed values, and ToBytes
			// does not write them.
			BPData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			TRData = new PressureCalibrationData();
			// This block starts at 45 because offset still points at the previous C6 and += 4
			// moves past it.
			TRData.RegressionCoefficients = new RegressionCoefficients(GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetByte(calibrationData, offset += 4) > 0);
			TRData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			ARData = new PressureCalibrationData();
			ARData.RegressionCoefficients = new RegressionCoefficients(GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetByte(calibrationData, offset += 4) > 0);
			ARData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			// SC begins at 135, after the three 45-byte pressure blocks, and its flag sits at 155.
			SCData = new RegressionCoefficients(GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetByte(calibrationData, offset += 4) > 0);
			// SR and PLE start with += 1 because offset points at the preceding flag byte, which
			// gives 156 and 177; the final flag lands at 197.
			SRData = new RegressionCoefficients(GetInt(calibrationData, offset += 1) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetByte(calibrationData, offset += 4) > 0);
			PLEData = new RegressionCoefficients(GetInt(calibrationData, offset += 1) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetInt(calibrationData, offset += 4) * pressureScaling, GetByte(calibrationData, offset += 4) > 0);

			// Version 3 records hold no date, so the date becomes the day of loading.
			CalibrationDate = DateTime.Today;
		}

		/// <summary>
		/// Version 4 is using floats for high/low pressure and slope/intercept results
		/// So we remove the division before passing slope/intercept results to the constructors
		/// </summary>
		/// <param name="calibrationData"></param>
		private void LoadV4Calibration(byte[] calibrationData)
		{
			// Uses the same offsets as version 3, but the regression terms are read as floats with
			// no scaling.
			int offset = 0;

			BPData = new PressureCalibrationData();
			BPData.RegressionCoefficients = new RegressionCoefficients(GetFloat(calibrationData, offset), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			BPData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			TRData = new PressureCalibrationData();
			TRData.RegressionCoefficients = new RegressionCoefficients(GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			TRData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			ARData = new PressureCalibrationData();
			ARData.RegressionCoefficients = new RegressionCoefficients(GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			ARData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			SCData = new RegressionCoefficients(GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			SRData = new RegressionCoefficients(GetFloat(calibrationData, offset += 1), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			PLEData = new RegressionCoefficients(GetFloat(calibrationData, offset += 1), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);

			// Version 4 records carry no date either.
			CalibrationDate = DateTime.Today;
		}

		/// <summary>
		/// Version 5 is using floats for high/low pressure and slope/intercept results
		/// So we remove the division before passing slope/intercept results to the constructors
		/// Version 5 also saves the calibration date.
		/// </summary>
		/// <param name="calibrationData"></param>
		private void LoadV5Calibration(byte[] calibrationData)
		{
			int offset = 0;

			BPData = new PressureCalibrationData();
			BPData.RegressionCoefficients = new RegressionCoefficients(GetFloat(calibrationData, offset), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			BPData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			TRData = new PressureCalibrationData();
			TRData.RegressionCoefficients = new RegressionCoefficients(GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			TRData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			ARData = new PressureCalibrationData();
			ARData.RegressionCoefficients = new RegressionCoefficients(GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			ARData.Coefficients = new PressureCoefficients { PressureSensitivity_C1 = GetInt(calibrationData, offset += 1), PressureOffset_C2 = GetInt(calibrationData, offset += 4), TempSensitivityCoefficient_C3 = GetInt(calibrationData, offset += 4), TempOffsetCoefficient_C4 = GetInt(calibrationData, offset += 4), ReferenceTemp_C5 = GetInt(calibrationData, offset += 4), TemperatureSensitivity_C6 = GetInt(calibrationData, offset += 4), Q1 = 65536, Q2 = 131072, Q3 = 64, Q4 = 32, Q5 = 128, Q6 = 2097152 };
			SCData = new RegressionCoefficients(GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			SRData = new RegressionCoefficients(GetFloat(calibrationData, offset += 1), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);
			PLEData = new RegressionCoefficients(GetFloat(calibrationData, offset += 1), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetFloat(calibrationData, offset += 4), GetByte(calibrationData, offset += 4) > 0);

			// Offset rests on the PLE flag at 197, so the pre-increments read bytes 198, 199 and
			// 200, the three date bytes ToBytes writes last.
			byte year = calibrationData[++offset];
			byte month = calibrationData[++offset];
			byte day = calibrationData[++offset];
			try
			{
				// The month is clamped to 1–12 and the day to 0–31, but a day of 0 or a day past
				// the month's end, such as 31 for February, still makes DateTime throw. The empty
				// catch then leaves CalibrationDate at default(DateTime), because this path never
				// runs the parameterless constructor.
				CalibrationDate = new DateTime(2000 + year, Math.Max(1, Math.Min(12, (int)month)), Math.Max(0, Math.Min(31, (int)day)));
			}
			catch (Exception) {  }
		}

		/// <summary>
		/// Parses a record in the ToBytes layout. It checks the size, the marker, the version and
		/// the digest in that order, and any failure throws before the loader sets a calibration
		/// property.
		/// </summary>
		public CPSEliteCalibrationData(byte[] buffer)
		{
			// Buffers shorter than 226 bytes are rejected at once.
			if (buffer.Length < 226)//201+20+5
				throw new InvalidCalibrationDataException("Unable to parse calibration data from the buffer (buffer too small)");

			string preambule = System.Text.Encoding.UTF8.GetString(buffer, 0, 11);
			if (preambule != "CALIBRATION")
				throw new InvalidCalibrationDataException("Unable to parse calibration data from the buffer (missing preambule)");

			// Byte 11 is skipped, matching the gap ToBytes leaves, and only versions 3 up to
			// CurrentVersion are accepted.
			Version = (int)buffer[12];
			if (Version < 3 || Version > CurrentVersion)
				throw new InvalidCalibrationDataException("Unable to parse calibration data from the buffer (unsupported version)");

			// The declared length comes big-endian from bytes 13–14 and is capped at what follows
			// the 31-byte header. A 256-byte ToBytes record declares 201 bytes and has 225
			// available, so 201 are taken.
			byte[] dataToParse = new byte[Math.Min((buffer[13] << 8) + buffer[14], buffer.Length - 31)];
			byte[] storedHash = new byte[16];
			Array.Copy(buffer, 15, storedHash, 0, storedHash.Length);
			Array.Copy(buffer, 31, dataToParse, 0, dataToParse.Length);
			MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
			hasher.TransformFinalBlock(dataToParse, 0, dataToParse.Length);
			// All 16 digest bytes are compared, and any single mismatch fails the whole record.
			bool hashMatches = true;
			for (int i = 0; i < 16; i++)
			{
				if (hasher.Hash[i] != storedHash[i])
					hashMatches = false;
			}
			// This failure is raised as a plain Exception, not InvalidCalibrationDataException, so
			// a handler catching only that type does not receive it.
			if (!hashMatches)
				throw new Exception("Unable to parse calibration data from the buffer (invalid hash)");

			// Versions 3 and 4 share the layout but encode the numbers differently, and any
			// version reaching the final branch is 5.
			if (Version == 3)
				LoadV3Calibration(dataToParse);
			else if (Version == 4)
				LoadV4Calibration(dataToParse);
			else
				LoadV5Calibration(dataToParse);
		}

	}

	/// <summary>
	/// Both constructors set a CalibrationProblem category, which is exposed through ProblemType
	/// alongside the message.
	/// </summary>
	public class InstrumentFactoryCalibrationException : Exception
	{
		public enum CalibrationProblem
		{
			PressureCoefficientsOutOfRange,
			CalibrationMissing,
			CalibrationIncomplete
		}

		public InstrumentFactoryCalibrationException(string message, CalibrationProblem problemType)
			: base(message)
		{
			ProblemType = problemType;
		}

		/// <summary>
		/// Works like the two-argument form but also keeps the causing exception as InnerException.
		/// </summary>
		public InstrumentFactoryCalibrationException(string message, CalibrationProblem problemType, Exception innerException)
			: base(message, innerException)
		{
			ProblemType = problemType;
		}

		public CalibrationProblem ProblemType { get; private set; }
	}
}

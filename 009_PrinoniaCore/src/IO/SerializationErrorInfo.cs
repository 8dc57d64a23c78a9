/*
 * Holds a file, the exception raised for it and a completeness value, all set once by the
 * constructor.
 */
using System;
using System.IO;

namespace Prinonia.Core.IO
{
	public class SerializationErrorInfo
	{
		public SerializationErrorInfo(FileInfo fileInfo, Exception e, double completeness)
		{
			FileInfo = fileInfo;
			Exception = e;
			Completeness = completeness;
		}

		public Exception Exception { get; private set; }

		public FileInfo FileInfo { get; private set; }

		public double Completeness { get; private set; }
	}
}

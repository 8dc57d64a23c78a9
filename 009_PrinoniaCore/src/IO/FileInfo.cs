using System;

namespace Prinonia.Core.IO
{
	/// <summary>
	/// Represents file-level information about a CPS data file.
	/// </summary>
	public class FileInfo
	{
		internal FileInfo(Type type, SerializerKind serializerKind, string path)
		{
			this.Type = type;
			this.SerializerKind = serializerKind;
			this.FilePath = path;
		}

		/// <summary>
		/// Gets the file path.
		/// </summary>
		public string FilePath { get; }

		/// <summary>
		/// Gets the type of object contained in the file.
		/// </summary>
		public Type Type { get; }

		/// <summary>
		/// Gets the kind of serializer capable of saving and loading the object
		/// contained in this file.
		/// </summary>
		public SerializerKind SerializerKind { get; }

		/// <summary>
		/// Returns the string representation of the object.
		/// </summary>
		/// <returns>A string representation.</returns>
		public override string ToString()
		{
			// The file path is not part of the text.
			return string.Format("{0}, {1}", Type, this.SerializerKind);
		}
	}
}

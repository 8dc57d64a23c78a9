using System;

namespace Prinonia.Core.IO
{
	/// <summary>
	/// An object for storing the state of a asynchronous serialization request.
	/// </summary>
	/// <typeparam name="T">A type that is saved.</typeparam>
	public class AsyncSerializerHandler<T> where T : class, ISerializableObject<T>
	{
		/// <summary>
		/// Initializes a new instance of the AsyncSerializerHandler class for an object that is currently being saved.
		/// </summary>
		/// <param name="obj">The object being saved.</param>
		public AsyncSerializerHandler(T obj)
		{
			this.Object = obj;
			this.IsComplete = false;
		}

		/// <summary>
		/// Initializes a new instance of the AsyncSerializerHandler class for a list that has been loaded.
		/// </summary>
		/// <param name="list">The list that has loaded.</param>
		public AsyncSerializerHandler(SerializableObjectList<T> list)
		{
			// A handler built from a loaded list is complete at once and holds no single object.
			this.Object = null;
			this.IsComplete = true;
			this.List = list;
		}

		/// <summary>
		/// Gets the object resulting from load request.
		/// </summary>
		public SerializableObjectList<T> List
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the object being saved or loaded.
		/// </summary>
		public T Object
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether this handler has completed the requested action.
		/// </summary>
		public bool IsComplete
		{
			get;
			private set;
		}
	}
}

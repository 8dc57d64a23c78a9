/*
 * Holds a subject's user measurements in a list-backed collection that keeps each item's link to
 * its owner and marks the set dirty whenever its contents change. File naming, saving, timestamps
 * and container attachment are passed to a private SerializableObjectImpl subclass created in each
 * constructor. The collection records its Subject when attached to one. Contains and Remove rely
 * on UserMeasurement equality, which is by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using CPSCore.CPS;

namespace Prinonia.Polygraph.Analysis
{
    public class UserMeasurementsCollection : ICollection<UserMeasurement>, ISerializableObject<UserMeasurementsCollection>
    {
        private readonly List<UserMeasurement> _measurements;
        private readonly SerializableObjectImpl _serializable;

        /// <summary>
        /// Creates a collection not attached to any subject. The file name without extension is
        /// given, and the root path is left null.
        /// </summary>
        public UserMeasurementsCollection(ISerialization serialization, string fileName) 
        {
            _measurements = new List<UserMeasurement>();
            _serializable = new SerializableObjectImpl(serialization, this, null /* rootPath */, fileName /* fileNameWithoutExtension */);
        }

        /// <summary>
        /// Same as the other constructor, but attaches to the subject at once, which also sets
        /// Subject.
        /// </summary>
        public UserMeasurementsCollection(ISerialization serialization, IReadOnlyConfig config, Subject subject, string fileName)
        {
            _measurements = new List<UserMeasurement>();
            _serializable = new SerializableObjectImpl(serialization, this, null /* rootPath */, fileName /* fileNameWithoutExtension */);
            AssignToContainerObject(serialization, config, subject);
        }

        #region ICollection<UserMeasurement> Members

        /// <summary>
        /// SetCollection throws if the item already belongs to any collection, including this one.
        /// A successful add marks the set dirty so the change is saved.
        /// </summary>
        public void Add(UserMeasurement item)
        {
            _measurements.Add(item);
            item.SetCollection(this);
            this.IsDirty = true;
        }

        /// <summary>
        /// Unlinks every item so each can join another collection. An empty collection is left as
        /// it is and is not marked dirty.
        /// </summary>
        public void Clear()
        {
            if (_measurements.Count > 0)
            {
                foreach (var v in _measurements)
                    v.SetCollection(null);
                _measurements.Clear();
                this.IsDirty = true;
            }
        }

        public bool Contains(UserMeasurement item)
        {
            return _measurements.Contains(item);
        }

        public void CopyTo(UserMeasurement[] array, int arrayIndex)
        {
            _measurements.CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return _measurements.Count; }
        }

        public Boolean IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Only a found item is unlinked and marks the set dirty; matching is by reference.
        /// </summary>
        public bool Remove(UserMeasurement item)
        {
            if (_measurements.Remove(item))
            {
                item.SetCollection(null);
                this.IsDirty = true;
                return true;
            }
            else
                return false;
        }

        #endregion

        #region IEnumerable<UserMeasurement> Members

        public IEnumerator<UserMeasurement> GetEnumerator()
        {
            return _measurements.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _measurements.GetEnumerator();
        }

        #endregion

        public Subject Subject { get; private set; }

        #region ISerializableObject<UserMeasurementsCollection> Members

        public Serializer<UserMeasurementsCollection> GetSerializer(SerializerKind serializerKind) { return _serializable.GetSerializer(serializerKind); }
        /// <summary>
        /// Subject is set only when the container is a Subject; any other container leaves Subject
        /// unchanged.
        /// </summary>
        public void AssignToContainerObject(ISerialization serialization, IReadOnlyConfig config, ISerializableContainerObject container)
        {
            _serializable.AssignToContainerObject(serialization, config, container);
            if (container is Subject)
                this.Subject = (Subject)container;
        }
        /// <summary>
        /// Null until the collection is attached to a subject.
        /// </summary>
        public string GetContainerId() { return Subject == null ? null : Subject.Id; }
        public void Save(SerializerKind serializerKind) { _serializable.Save(serializerKind); }
        public Boolean IsDirty { get { return _serializable.IsDirty; } set { _serializable.IsDirty = value; } }
        public String GetDirectoryName(SerializerKind serializerKind) { return _serializable.GetDirectoryName(serializerKind); }
        public String RootDirectoryPath { get { return _serializable.RootDirectoryPath; } }
        public String FileNameWithoutExtension { get { return _serializable.FileNameWithoutExtension; } }
        public String GetFileNameExtension(SerializerKind serializerKind) { return _serializable.GetFileNameExtension(serializerKind); }
        public String GetFileName(SerializerKind serializerKind) { return _serializable.GetFileName(serializerKind); }
        public String GetFullPath(SerializerKind serializerKind) { return _serializable.GetFullPath(serializerKind); }
        public Int32 Index { get { return _serializable.Index; } }
        public void SetFileNameWithoutExtension(String filename) { _serializable.SetFileNameWithoutExtension(filename); }
        public void SetFileNameExtension(SerializerKind serializerKind, String @extension) { _serializable.SetFileNameExtension(serializerKind, @extension); }
        public DateTime LastModified { get { return _serializable.LastModified; } }
        public DateTime Created { get { return _serializable.Created; } }
        /// <summary>
        /// Proposes a file name based on the subject id, or a random name when there is no subject.
        /// </summary>
        public String GetNewName(SerializerKind serializerKind)
        {
            var subjectId = Subject == null ? null : Subject.Id;
            return _serializable.GetNewName(serializerKind, subjectId);
        }
        #endregion

        /// <summary>
        /// Passes a creation time through to the serialization helper; SetModified does the same
        /// for the last-modified time.
        /// </summary>
        internal void SetCreated(DateTime created)
        {
            if (_serializable == null)
                throw new InvalidOperationException("Instance has not been attached to a serializable object.");
            _serializable.InternalSetCreated(created);
        }

        internal void SetModified(DateTime modified)
        {
            if (_serializable == null)
                throw new InvalidOperationException("Instance has not been attached to a serializable object.");
            _serializable.InternalSetLastModified(modified);
        }

        /// <summary>
        /// Wraps the base class's timestamp setters so the outer class can call them, and adds
        /// GetNewName.
        /// </summary>
        private class SerializableObjectImpl : SerializableObjectImpl<UserMeasurementsCollection>
        {
            public SerializableObjectImpl(ISerialization serialization, UserMeasurementsCollection obj, string rootPath, string fileNameWithoutExtension) 
                : base(serialization, null, obj, rootPath, fileNameWithoutExtension) { }
            public void InternalSetLastModified(DateTime lastModified) { base.SetLastModified(lastModified); }
            public void InternalSetCreated(DateTime createdDate) { base.SetCreated(createdDate); }

            /// <summary>
            /// Starts from name, or from a random file name when name is blank. While name.ext
            /// exists in the serializer's directory under the root path, it tries name_1, name_2
            /// and so on. For example, if S7.ext and S7_1.ext exist, the result is S7_2.
            /// </summary>
            public String GetNewName(SerializerKind serializerKind, String name)
            {
                String newName = String.IsNullOrWhiteSpace(name) ? Path.GetRandomFileName() : name;
                Int32 tryCounter = 1;
                String subjectsfolder = Path.Combine(RootDirectoryPath, GetDirectoryName(serializerKind));
                while (File.Exists(Path.Combine(subjectsfolder, String.Format("{0}.{1}", newName, GetFileNameExtension(serializerKind)))))                   
                    newName = String.Format("{0}_{1}", name, tryCounter++);

                return newName;
            }
        }
    }
}

/*
 * Keeps a subject's numerical-scoring results as a scoresheet that can be saved, with file
 * handling delegated to the nested SerializableObjectImpl. One constructor loads from a file path.
 * Another creates a new score under the subject's folder with a collision-free name, and a third
 * uses a name given by the caller. Changing the final call or a chart selection marks the score
 * dirty. AssignToContainerObject reattaches the stored charts to the subject's loaded charts and
 * adds the rest as unselected charts.
 */
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prinonia.Polygraph.Analysis
{
    /// <summary>
    ///  This is the Numerical Scoring API for Polygraph.dll.  This being used by
    /// CPSApps by default.  Not to mistaken with ESS (Evidentiary Scoring System)
    /// </summary>
    public class NumericalScore : Scoresheet, ISerializableObject<NumericalScore>
    {
        /// <summary>
        /// Set in every constructor. All persistence members forward to it.
        /// </summary>
        SerializableObjectImpl m_serializable;

        #region NumericalScore Members

        /// <summary>
        /// Shared by all instances and incremented atomically. Only the file-path constructor takes
        /// a number, so the other constructors leave _numericalScoreIndex at 0.
        /// </summary>
        private static int _numericalScoreCounter;
        private readonly int _numericalScoreIndex;

        /// <summary>
        /// Handed out by reference through Metadata. Callers change it in place, and those changes
        /// do not set IsDirty.
        /// </summary>
        private IList<string> m_metadata = new List<string>();
        private NSFinalCall m_finalcall = NSFinalCall.NotScored;

        #endregion

        #region Constructors
        internal NumericalScore(ISerialization serialization, SerializerKind defaultSerializerKind, string fullPath, Prinonia.Core.IUserProfileManager profileManager)
            : base(defaultSerializerKind, profileManager)
        {
            // Interlocked gives concurrent constructions distinct numbers. The first instance gets
            // 1.
            _numericalScoreIndex = Interlocked.Increment(ref _numericalScoreCounter);

            this.m_serializable = new SerializableObjectImpl(serialization, defaultSerializerKind, this, fullPath);
        }

        /// <summary>
        /// Reads the folder from subject directly, so subject must not be null here.
        /// </summary>
        internal NumericalScore(ISerialization serialization, SerializerKind defaultSerializerKind, Subject subject, Prinonia.Core.IUserProfileManager profileManager)
            : base(defaultSerializerKind, subject, profileManager)
        {
            String rpath = subject.GetSubjectDirectory();
            String name = Subject != null ? Subject.Id : null;
            this.m_serializable = new SerializableObjectImpl(serialization, this, rpath, name);
            // Chooses a name that does not collide, for example "S12_1" when "S12" already exists.
            this.m_serializable.SetFileNameWithoutExtension(this.m_serializable.GetNewName(defaultSerializerKind, name));
        }

        /// <summary>
        /// Uses the name exactly as given, with no check against existing files.
        /// </summary>
        internal NumericalScore(ISerialization serialization, SerializerKind defaultSerializerKind, Subject subject, String name, Prinonia.Core.IUserProfileManager profileManager)
            : base(defaultSerializerKind, subject, profileManager)
        {
            String rpath = subject.GetSubjectDirectory();
            this.m_serializable = new SerializableObjectImpl(serialization, this, rpath, name);
        }

        #region Numerical Score Properties

        /// <summary>
        /// Reads and writes the same file name as FileNameWithoutExtension and
        /// SetFileNameWithoutExtension.
        /// </summary>
        public String Name
        {
            get { return this.m_serializable.FileNameWithoutExtension; }
            set { this.m_serializable.SetFileNameWithoutExtension(value); }
        }

        public IList<String> Metadata
        {
            get { return m_metadata; }
        }

        public NSFinalCall FinalCall
        {
            get
            {
                return m_finalcall;
            }
            set
            {
                // IsDirty is set only on a real change, so assigning the current value leaves the
                // score clean.
                if (m_finalcall != value)
                {
                    m_finalcall = value;
                    this.IsDirty = true;
                }
            }
        }

        #endregion

        #endregion

        #region Numerical Score Methods

        //
        // Called by Scoresheet to cleanup spot scores.  NumericalScore marks itself dirty
        // if a selection changed on a chart.  See Scoresheet.SelectionChanged for why this
        // event is allowed to pass.
        protected override void chart_SelectionChanged(object sender, ScorableEntitySelectionChangedEventArgs e)
        {
            // The base handling runs first, and then the score is marked dirty so it will be
            // recalculated.
            base.chart_SelectionChanged(sender, e);

            //
            // Mark the score dirty so it will recalculate.
            this.IsDirty = true;
        }

        /// <summary>
        /// Throws InvalidOperationException if no m_serializable is attached. SetModified below
        /// follows the same rule.
        /// </summary>
        internal void SetCreated(DateTime created)
        {
            if (this.m_serializable == null)
                throw new InvalidOperationException("Instance has not been attached to a serializable object.");
            this.m_serializable.InternalSetCreated(created);
        }

        internal void SetModified(DateTime modified)
        {
            if (this.m_serializable == null)
                throw new InvalidOperationException("Instance has not been attached to a serializable object.");
            this.m_serializable.InternalSetLastModified(modified);
        }

        /// <summary>
        /// Wraps the chart without checking that it belongs to this score.
        /// </summary>
        public NumericalScoreChartProvider GetChartProvider(Chart chart)
        {
            return new NumericalScoreChartProvider(this, chart);
        }

        //
        //  Returns the chart provider matching the given chart.
        //  Returns null if none found.
        public NumericalScoreChartProvider GetChartProvider(CPSCore.CPS.Chart chart)
        {
            // Matches on Id == ChartId and returns a new provider for each call. It returns null
            // if either side is missing or no chart matches.
            if (this.Charts == null || chart == null) return null;
            foreach (var c in this.Charts)
            {
                if (c != null && c.Id == chart.ChartId) return new NumericalScoreChartProvider(this, c);
            }
            return null;
        }

        #endregion

        #region ISerializableObject<NumericalScore> implementation

        public void Save(SerializerKind serializerKind)
        {
            this.m_serializable.Save(serializerKind);
        }

        public bool IsDirty
        {
            get { return this.m_serializable.IsDirty; }
            set { this.m_serializable.IsDirty = value; }
        }

        public string GetDirectoryName(SerializerKind serializerKind)
        {
            return this.m_serializable != null ? this.m_serializable.GetDirectoryName(serializerKind) : String.Empty;
        }

        public string RootDirectoryPath
        {
            get { return this.m_serializable != null ? this.m_serializable.RootDirectoryPath : String.Empty; }
        }

        public string FileNameWithoutExtension
        {
            get
            {
                return this.m_serializable.FileNameWithoutExtension;
            }
        }

        public string GetFileNameExtension(SerializerKind serializerKind)
        {
            return this.m_serializable != null ? this.m_serializable.GetFileNameExtension(serializerKind) : String.Empty;
        }

        public string GetFileName(SerializerKind serializerKind)
        {
            return this.m_serializable.GetFileName(serializerKind);
        }

        /// <summary>
        /// Get the complete file path +  the serializer specific file name extension
        /// </summary>
        public string GetFullPath(SerializerKind serializerKind)
        {
            return this.m_serializable.GetFullPath(serializerKind);
        }

        public Int32 Index { get { return m_serializable.Index; } }

        public Serializer<NumericalScore> GetSerializer(SerializerKind serializerKind)
        {
            return this.m_serializable.GetSerializer(serializerKind);
        }

        public void SetFileNameWithoutExtension(string filename)
        {
            this.m_serializable.SetFileNameWithoutExtension(filename);
        }

        public void SetFileNameExtension(SerializerKind serializerKind, string extension)
        {
            this.m_serializable.SetFileNameExtension(serializerKind, extension);
        }

        /// <summary>
        /// Unlike EssScore, this passes the cast subject, which may be null, to m_serializable.
        /// Stored charts that match are reattached. Each loaded chart without a match is wrapped,
        /// added and then marked unselected.
        /// </summary>
        public void AssignToContainerObject(ISerialization serialization, IReadOnlyConfig config, ISerializableContainerObject containerObject)
        {
            Subject subject = containerObject as Subject;
            this.m_serializable.AssignToContainerObject(serialization, config, subject);
            this.Subject = subject;
            if (subject != null)
            {
                foreach (CPSCore.CPS.Chart chart in subject.GetObjects<CPSCore.CPS.Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010))
                {
                    Chart existing_chart = this.GetChart(chart);

                    if (existing_chart != null)
                        existing_chart.AttachToChart(chart);
                    else
                    {
                        existing_chart = new Chart(chart);
                        this.AddChart(existing_chart);
                        existing_chart.Selected = false;
                    }
                }
            }
        }

        public string GetContainerId()
        {
            return (Subject == null) ? (null) : Subject.Id;
        }

        #endregion

        #region ISerializableObjectBase implementation

        public DateTime LastModified { get { return this.m_serializable.LastModified; } }
        public DateTime Created { get { return this.m_serializable.Created; } }

        public string GetNewName(SerializerKind serializerKind)
        {
            String name = Subject != null ? Subject.Id : null;
            return this.m_serializable.GetNewName(serializerKind, name);
        }

        #endregion

        /// <summary>
        /// Remove all  specified charts.  This marks the numerical score dirty if the contents have changed.
        /// </summary>
        /// <param name="chartsToRemove">Charts to Remove.</param>
        public void RemoveCharts(IEnumerable<Chart> chartsToRemove)
        {
            // Calls RemoveChart once for each chart, in the enumeration order.
            foreach (Chart chart in chartsToRemove)
            {
                RemoveChart(chart);                
            }
        }

        /// <summary>
        /// Stores the index in m_serializable, and the Index property reads it back.
        /// </summary>
        public void SetIndex(int index)
        {
            m_serializable.InternalSetIndex(index);
        }

        public override string ToString()
        {
            // For example: "NumericalScore.3 (Name = S12, Dirty = False)".
            return string.Format("NumericalScore.{0} (Name = {1}, Dirty = {2})", _numericalScoreIndex, Name, IsDirty);
        }

        #region SerializableObjectImpl Class
        /// <summary>
        /// Exposes the protected index and date setters of the generic base through Internal*
        /// methods. The second constructor passes a null serializer kind to the base.
        /// </summary>
        class SerializableObjectImpl : SerializableObjectImpl<NumericalScore>
        {
            public SerializableObjectImpl(ISerialization serialization, SerializerKind serializerKind, NumericalScore obj, string fullPath)
                : base(serialization, serializerKind, obj, fullPath)
            {
            }

            public SerializableObjectImpl(ISerialization serialization,
                                          NumericalScore obj,
                                          string rootPath,
                                          string fileNameWithoutExtension)
                : base(serialization, null, obj, rootPath, fileNameWithoutExtension)
            {
            }

            public void InternalSetIndex(int idx) { this.Index = idx; }
            public void InternalSetLastModified(DateTime lastModified) { this.SetLastModified(lastModified); }
            public void InternalSetCreated(DateTime createdDate) { this.SetCreated(createdDate); }

            /// <summary>
            /// Returns name itself if no file with that name and this kind's extension exists in
            /// the kind's folder. Otherwise it appends _1, _2 and so on: "S12" becomes "S12_1",
            /// then "S12_2". A blank name is first replaced by Path.GetRandomFileName().
            /// </summary>
            public string GetNewName(SerializerKind serializerKind, String name)
            {
                String ret = name;
                if (String.IsNullOrWhiteSpace(ret))
                {
                    ret = System.IO.Path.GetRandomFileName();
                }
                String dir = System.IO.Path.Combine(this.RootDirectoryPath, GetDirectoryName(serializerKind));
                int count = 1;
                while (System.IO.File.Exists(System.IO.Path.Combine(dir, String.Format("{0}.{1}", ret, GetFileNameExtension(serializerKind)))))
                {
                    ret = String.Format("{0}_{1}", name, count++);
                };
                return ret;
            }
        }
        #endregion
    }
}

/*
 * Creates every scoresheet kind the analysis uses, registers each new instance by its runtime
 * type, and disposes them all together on request. One shared instance is reached through Manager.
 * Initialize must supply the profile manager and serialization first, because each factory method
 * hands those objects to the constructor it calls. Composite scoresheets are cached by subject and
 * chart set, so repeated requests return one instance until DisposeAllScoresheets clears the
 * cache. The numerical-score helpers build paths under the subject directory, pick an unused local
 * file name, or load a saved score instead of computing a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CPSCore.CPS;
using Prinonia.Core.IO;

namespace Prinonia.Polygraph.Analysis
{
    public class ScoringManager
    {
        /// <summary>
        /// Shared instance, created when the type is first used. Manager returns it, and the
        /// private constructor keeps other code from making more.
        /// </summary>
        public static ScoringManager _instance = new ScoringManager();
        private Prinonia.Core.IUserProfileManager _profileManager;
        private Core.Serialization _serialization;
        /// <summary>
        /// Every scoresheet handed out by the factory methods, grouped by its exact runtime type,
        /// so DisposeAllScoresheets can reach each one.
        /// </summary>
        private Dictionary<Type, List<Scoresheet>> _scoresheets;
        /// <summary>
        /// Composite scoresheets keyed by subject id plus sorted chart ids; see
        /// CreateCompositeScoresheet.
        /// </summary>
        private Dictionary<String, CompositeScoresheet> _compositeScoresheetCache;

        private ScoringManager()
        {
            _scoresheets = new Dictionary<Type, List<Scoresheet>>();
            _compositeScoresheetCache = new Dictionary<string, CompositeScoresheet>();
        }

        public static ScoringManager Manager { get { return _instance; } }

        /// <summary>
        /// Stores the two dependencies passed to every later constructor, so factory calls made
        /// before this pass null for both. Calling it again affects only scoresheets created
        /// afterwards.
        /// </summary>
        public void Initialize(Prinonia.Core.IUserProfileManager profileManager, Prinonia.Core.Serialization serialization)
        {
            _profileManager = profileManager;
            _serialization = serialization;
        }

        /// <summary>
        /// Adds the sheet to the list for its exact runtime type, creating that list on first use,
        /// so each derived score type gets its own list.
        /// </summary>
        private void Track(Scoresheet ss)
        {
            Type trackType = ss.GetType();
            if (!_scoresheets.ContainsKey(trackType))
                _scoresheets.Add(trackType, new List<Scoresheet>());
            _scoresheets[trackType].Add(ss);
        }

        public Scoresheet CreateEmptyScoresheet(SerializerKind serializerKind, Subject subject)
        {
            var newEmptyScoresheet = new Scoresheet(serializerKind, subject, _profileManager);
            Track(newEmptyScoresheet);
            return newEmptyScoresheet;
        }

        public CompositeScoresheet CreateCompositeScoresheet(SerializerKind serializerKind, Subject subject, IEnumerable<CPSCore.CPS.Chart> charts)
        {
            var chartList = charts.ToList();
            // The key is the subject id followed by the chart ids, sorted and joined with
            // newlines, so chart order does not matter. For example, subject S1 with charts B then
            // A gives S1, A, B on separate lines, the same key as A then B.
            var cacheKey = subject.Id + "\n" + string.Join("\n", chartList.Select(c => c.ChartId).OrderBy(s => s));
            // A cache hit returns the earlier instance as it is, even if serializerKind differs,
            // and that instance is not tracked a second time.
            if (_compositeScoresheetCache.ContainsKey(cacheKey))
                return _compositeScoresheetCache[cacheKey];
            var ret = new CompositeScoresheet(serializerKind, subject, chartList, _profileManager);
            Track(ret);
            _compositeScoresheetCache.Add(cacheKey, ret);
            return ret;
        }

        public ResponseMagnitudeScore CreateResponseMagnitudesScoresheet(SerializerKind serializerKind, Scoresheet scoresheet)
        {
            var newResp = new ResponseMagnitudeScore(_serialization, serializerKind, scoresheet, _profileManager);
            Track(newResp);
            return newResp;
        }

        public ResponseMagnitudeScore CreateResponseMagnitudesScoresheet(SerializerKind serializerKind, String filePath)
        {
            var newResp = new ResponseMagnitudeScore(_serialization, serializerKind, filePath, _profileManager);
            Track(newResp);
            return newResp;
        }

        public ProbabilityScore CreateProbabilityScore(SerializerKind serializerKind, Scoresheet scoresheet)
        {
            var newProb = new ProbabilityScore(_serialization, serializerKind, scoresheet, _profileManager);
            Track(newProb);
            return newProb;
        }
        
        public ProbabilityScore CreateProbabilityScore(SerializerKind serializerKind, String filePath)
        {
            var newProb = new ProbabilityScore(_serialization, serializerKind, filePath, _profileManager);
            Track(newProb);
            return newProb;
        }

        public OssScore CreateOssScore(SerializerKind serializerKind, Scoresheet scoresheet)
        {
            var newOss = new OssScore(_serialization, serializerKind, scoresheet, _profileManager);
            Track(newOss);
            return newOss;
        }

        public OssScore CreateOssScore(SerializerKind serializerKind, String filePath)
        {
            var newOss = new OssScore(_serialization, serializerKind, filePath, _profileManager);
            Track(newOss);
            return newOss;
        }

        public EssScore CreateEssScore(SerializerKind serializerKind, Scoresheet scoresheet)
        {
            var newEss = new EssScore(_serialization, serializerKind, scoresheet, _profileManager);
            Track(newEss);
            return newEss;
        }

        public EssScore CreateEssScore(SerializerKind serializerKind, String filePath)
        {
            var newEss = new EssScore(_serialization, serializerKind, filePath, _profileManager);
            Track(newEss);
            return newEss;
        }

        public NumericalScore CreateNumericalScore(SerializerKind serializerKind, String fileName)
        {
            var newNum = new NumericalScore(_serialization, serializerKind, fileName, _profileManager);
            Track(newNum);
            return newNum;
        }

        public NumericalScore CreateNumericalScore(SerializerKind serializerKind, Subject subject, String fileName)
        {
            var newNum = new NumericalScore(_serialization, serializerKind, subject, fileName, _profileManager);
            Track(newNum);
            return newNum;
        }

        /// <summary>
        /// Builds subject directory, then serializer directory, then name.extension for the chosen
        /// serializer, without checking that the file exists.
        /// </summary>
        public String GetNumericalScorePath(SerializerKind serializerKind, Subject subject, String scoresheetName)
        {
            var ser = _serialization.GetSerializer<NumericalScore>(serializerKind);
            return System.IO.Path.Combine(subject.GetSubjectDirectory(), ser.GetSerializationDirectoryName(), String.Format("{0}.{1}", scoresheetName, ser.GetFileExtension()));
        }

        /// <summary>
        /// Returns a full path in the subject's numerical-score directory, of the form
        /// name-localN.ext, whose file does not exist yet.
        /// </summary>
        public String GetNewLocalNumericalScoreFileNameFrom(SerializerKind serializerKind, Subject subject, String scoresheetName)
        {
            var ser = _serialization.GetSerializer<NumericalScore>(serializerKind);
            String pathToSaveNumBase = System.IO.Path.Combine(subject.GetSubjectDirectory(), ser.GetSerializationDirectoryName());
            if (scoresheetName.EndsWith("-local")) //we probably loaded a numerical score and the user okayed the change, so now they're saving the results
                scoresheetName = scoresheetName.Substring(0, scoresheetName.Length - 6);
            String localNameSuffix = "local";
            Int32 counter = 0;
            // Tries name-local, then name-local1, name-local2 and so on until no such file exists.
            // For example, if Test-local.ext exists and Test-local1.ext does not, the result ends
            // in Test-local1.ext.
            while (System.IO.File.Exists(System.IO.Path.Combine(pathToSaveNumBase, String.Format("{0}-{2}.{1}", scoresheetName, ser.GetFileExtension(), localNameSuffix))))
            {
                ++counter;
                localNameSuffix = "local" + (counter != 0 ? counter.ToString() : "");
            }
            return System.IO.Path.Combine(pathToSaveNumBase, String.Format("{0}-{2}.{1}", scoresheetName, ser.GetFileExtension(), localNameSuffix));
        }

        /// <summary>
        /// Returns the first numerical-score file of the subject whose name without extension
        /// matches scoresheetName, or null when none matches. The file is read with the default
        /// serializer rather than a chosen kind, and the loaded score is not tracked.
        /// </summary>
        public NumericalScore TryLoadNumericalScore(Subject subject, String scoresheetName)
        {
            var fileInfos = subject.GetObjectsFileInfo<NumericalScore>();
            foreach (var fileInfo in fileInfos)
            {
                if (String.Compare(System.IO.Path.GetFileNameWithoutExtension(fileInfo.FullName), scoresheetName, true) == 0) //The scoresheet name can only differ by case, per-user-profile
                {
                    return _serialization.GetSerializer<NumericalScore>().Deserialize(fileInfo.FullName);
                }
            }
            return null;
        }

        /// <summary>
        /// Reuses a saved score when a file exists at this score's default path, and otherwise
        /// scores from scratch. Either way the returned instance is tracked.
        /// </summary>
        public NumericalScore CreateNumericalScore(SerializerKind serializerKind, Subject subject)
        {
            NumericalScore newNum = new NumericalScore(_serialization, serializerKind, subject, _profileManager);
            // The fresh instance only serves to find the default path and serializer. When the
            // file exists, it is replaced by the deserialized copy and never tracked.
            if (System.IO.File.Exists(newNum.GetFullPath(serializerKind)))
            {
                var deserializer = newNum.GetSerializer(serializerKind);
                newNum = deserializer.Deserialize(newNum.GetFullPath(serializerKind));
                // Attaches the loaded score to the serialization, the current profile's
                // configuration and the subject before it is returned. This dereferences
                // _profileManager, so Initialize must have run.
                newNum.AssignToContainerObject(_serialization, _profileManager.CurrentProfile.Config, subject);
            }
            else
            {
                newNum.Score();
            }
            Track(newNum);
            return newNum;
        }

        /// <summary>
        /// Unlike CreateNumericalScore(serializerKind, subject), this always computes a new score
        /// and never looks for a saved file.
        /// </summary>
        public NumericalScore CreateNewNumericalScore(SerializerKind serializerKind, Subject subject)
        {
            NumericalScore newNum = new NumericalScore(_serialization, serializerKind, subject, _profileManager);
            newNum.Score();
            Track(newNum);
            return newNum;
        }

        /// <summary>
        /// Clears the composite cache first, so a later request cannot return a disposed composite.
        /// It then disposes every tracked sheet and empties its list. The per-type keys stay, so
        /// Track reuses the empty lists.
        /// </summary>
        public void DisposeAllScoresheets()
        {
            _compositeScoresheetCache.Clear();
            foreach (var v in _scoresheets.Keys)
            {
                foreach (var ss in _scoresheets[v])
                    ss.Dispose();
                _scoresheets[v].Clear();
            }
        }
    }
}

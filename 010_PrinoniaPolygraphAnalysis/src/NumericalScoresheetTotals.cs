/*
 * Holds one integer total per question label for a scoring group, together with the scoresheet
 * indexes of the charts in that group. Values can be reached by label or by insertion position.
 * Whenever a labeled value reports a Value change, a PropertyChanged for "Total" is raised, so the
 * sum can be rebound in the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace Prinonia.Polygraph.Analysis
{
    public class NumericalScoresheetTotals: INotifyPropertyChanged
    {
        private IList<int> _chartIndexes;
        private IDictionary<string, LabeledValue<int>> _totals;
        /// <summary>
        /// Maps a position to a label in first-insertion order; this backs Get(int) and
        /// SetValue(int, int).
        /// </summary>
        private IDictionary<int, string> _indexMap;

        public static readonly string TotalPropertyName = "Total";
        private static readonly PropertyChangedEventArgs TotalPropertyChangedEventArgs = new PropertyChangedEventArgs(TotalPropertyName);

        public event PropertyChangedEventHandler PropertyChanged;

        public NumericalScoresheetTotals(IEnumerable<string> labels, IEnumerable<int> chartIndexes)
        {
            _totals = new Dictionary<string, LabeledValue<int>>();
            _indexMap = new Dictionary<int, string>();
            foreach (string label in labels)
            {
                // Duplicate labels are ignored, so positions stay dense from 0 to Count - 1.
                if (!_totals.ContainsKey(label))
                {
                    LabeledValue<int> lval = new LabeledValue<int>(label);
                    _totals.Add(label, lval);
                    _indexMap.Add(_indexMap.Count, label);
                    lval.PropertyChanged += new PropertyChangedEventHandler(lval_PropertyChanged);
                }
            }
            // Copies the indexes, so later changes to the source sequence do not affect this
            // group.
            _chartIndexes = new List<int>(chartIndexes);
        }

        /// <summary>
        /// Relays only Value changes from any labeled value as a single Total change.
        /// </summary>
        void lval_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LabeledValue<int>.ValuePropertyName)
            {
                OnPropertyChanged(TotalPropertyChangedEventArgs);
            }
        }

        private void OnPropertyChanged(PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, propertyChangedEventArgs);
        }

        public IEnumerable<LabeledValue<int>> Totals
        {
            get { return _totals.Values; }
        }

        public IEnumerable<string> Labels
        {
            get { return _totals.Keys; }
        }

        public IEnumerable<int> ChartsIndexes
        {
            get { return _chartIndexes; }
        }

        public int ChartsCount
        {
            get { return _chartIndexes.Count; }
        }
        
        /// <summary>
        /// Throws when the group has no charts.
        /// </summary>
        public int FirstChartIndex
        {
            get { return _chartIndexes[0]; }
        }

        /// <summary>
        /// An unknown label throws KeyNotFoundException; the integer overloads throw for a position
        /// outside 0 to Count - 1.
        /// </summary>
        public LabeledValue<int> Get(string label)
        {
            return _totals[label];
        }

        public LabeledValue<int> Get(int index)
        {
            return _totals[_indexMap[index]];
        }

        public void SetValue(string label, int value)
        {
            _totals[label].Value = value;
        }

        public void SetValue(int index, int value)
        {
            _totals[_indexMap[index]].Value = value;
        }

        public int Count
        {
            get { return _totals.Count; }
        }

        /// <summary>
        /// Recomputed on every read as the plain sum of all label values.
        /// </summary>
        public int Total
        {
            get
            {
                int ret = 0;
                foreach (LabeledValue<int> labledValue in _totals.Values)
                {
                    ret += labledValue.Value;
                }
                return ret;
            }
        }

        public override string ToString()
        {
            var ret = new StringBuilder();
            foreach (LabeledValue<int> labeledValue in _totals.Values)
            {
                ret.Append(labeledValue.Label);
                ret.Append('=');
                ret.Append(labeledValue.Value);
                ret.Append("\r\n ");
            }
            ret.Append("Total");
            ret.Append('=');
            ret.Append(Total);
            return ret.ToString();
        }
    }
}

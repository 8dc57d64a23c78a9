using CPSCore;
using CPSCore.CPS;
using CPSProUI.SequenceManagement;
using Prinonia.Polygraph.Inputs;
using System;
using System.Collections.Generic;
using System.Windows;

namespace CPSProUI.ChartController
{
    /// <summary>
    /// Watches motion sensor inputs while a chart records and puts a motion annotation on the chart
    /// when a sensor's value goes over the threshold; a sensor is marked again only after it has
    /// gone back under the threshold.
    /// </summary>
    public class AutomaticMotionMarker : IDisposable
    {
        private readonly IViewChart m_view;
        private readonly ChartRecorderBase m_recorder;
        private readonly List<(InputSource Source, InputSource.DataTracer Tracer)> m_observed = new List<(InputSource, InputSource.DataTracer)>();
        private double m_threshold = 1;

        public AutomaticMotionMarker(IViewChart view, ChartRecorderBase recorder)
        {
            m_view = view;
            m_recorder = recorder;
        }

        public void SetMotionThreshold(double threshold)
        {
            m_threshold = threshold;
        }

        public void Observe(InputSource source, string label, SignalDescriptor linkedChannel)
        {
            bool over = false;
            InputSource.DataTracer tracer = (instance, valueIn, valueOut) =>
            {
                bool nowOver = Math.Abs(valueOut) > m_threshold;
                if (nowOver && !over)
                {
                    ChartMarking.Put(m_view, m_recorder, label, AnnotationSources.Motion, linkedChannel);
                }
                over = nowOver;
            };
            source.Tracer += tracer;
            lock (m_observed) m_observed.Add((source, tracer));
        }

        public void Dispose()
        {
            lock (m_observed)
            {
                foreach (var observed in m_observed) observed.Source.Tracer -= observed.Tracer;
                m_observed.Clear();
            }
        }
    }

    /// <summary>
    /// Marks the subject's spoken response on the chart: at most one mark per question stage, and
    /// none while paused (before the chart starts and between questions).
    /// </summary>
    public class SubjectResponseMarking : IDisposable
    {
        private readonly IViewChart m_view;
        private readonly ChartRecorderBase m_recorder;
        private readonly QuestionStageManager m_stageManager;
        private bool m_markedThisStage;

        public SubjectResponseMarking(IViewChart view, ChartRecorderBase recorder, QuestionStageManager stageManager)
        {
            m_view = view;
            m_recorder = recorder;
            m_stageManager = stageManager;
            if (m_stageManager != null) m_stageManager.StageChanged += StageManager_StageChanged;
        }

        public bool IsPaused { get; set; }

        public bool EnabledByUser { get; set; }

        public void MarkSubjectResponse(SignalDescriptor linkedChannel)
        {
            if (IsPaused || !EnabledByUser || m_markedThisStage) return;
            m_markedThisStage = true;
            ChartMarking.Put(m_view, m_recorder, "SR", AnnotationSources.SubjectVoice, linkedChannel);
        }

        private void StageManager_StageChanged(object sender, StageEventArgs e)
        {
            m_markedThisStage = false;
        }

        public void Dispose()
        {
            if (m_stageManager != null) m_stageManager.StageChanged -= StageManager_StageChanged;
        }
    }

    internal static class ChartMarking
    {
        /// <summary>
        /// Adds an automatic annotation at the recorder's current sample, on the UI thread.
        /// </summary>
        internal static void Put(IViewChart view, ChartRecorderBase recorder, string label, AnnotationSources source, SignalDescriptor linkedChannel)
        {
            int sample = recorder.DeviceDataCount;
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (view.Frequency < 0.1) return;
                int timeOffsetMs = (int)(sample / view.Frequency * 1000.0);
                var annotation = new Annotation(timeOffsetMs, 0, label, Chart.LatestChartVersion)
                {
                    Source = source,
                    LinkedChannel = linkedChannel?.ToString(),
                };
                view.AddAnnotation(annotation, true);
            }));
        }
    }
}

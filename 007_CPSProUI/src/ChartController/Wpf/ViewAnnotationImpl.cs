/*
 * Binds one chart annotation visual to its core annotation model so that edits made in the chart
 * flow back into the model. The constructor copies the model text into the visual's note and
 * subscribes to the visual's change and delete notifications. The change handler copies note,
 * position and target offset into the model, then raises a general change event. The wrapper
 * properties read and write the visual directly and throw once the object is disposed. Dispose
 * detaches the handlers and drops both references.
 */
using System;
using System.ComponentModel;
using CpsCore = CPSCore.CPS;
using CpsChartWpf = WpfChart;
using System.Windows;
using CPSCore.CPS;
using WpfChart;

namespace CPSProUI.ChartController.Wpf
{
	internal sealed class ViewAnnotationImpl : IViewAnnotation, IViewElement<AnnotationVisual, CPSCore.CPS.Annotation>
	{
		private CpsChartWpf.AnnotationVisual m_visual;
		private CpsCore.Annotation m_source;

		private bool _isDisposed;

		public event EventHandler AnnotationChanged;
		public event EventHandler DeleteRequested;

		internal ViewAnnotationImpl(CpsChartWpf.AnnotationVisual visual, CpsCore.Annotation source)
		{
			m_visual = visual;
			m_source = source;

			// The note is seeded before the handlers are attached, so this first copy does not
			// come back through the change handler into the model.
			m_visual.Note = m_source.Text;

			m_visual.PropertyChanged += m_visual_PropertyChanged;
			m_visual.DeleteRequested += m_visual_DeleteRequested;
		}

		private void m_visual_DeleteRequested(object sender, EventArgs e)
		{
			if (DeleteRequested != null)
			{
				DeleteRequested(this, e);
			}
		}

		/// <summary>
		/// AnnotationChanged is raised for every property name, including ones not handled below,
		/// and also when the model reference is already null.
		/// </summary>
		private void m_visual_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_source != null)
			{
				if (e.PropertyName == "Note")
				{
					m_source.Text = m_visual.Note;
				}
				else if (e.PropertyName == "Location")
				{
					// The horizontal position is scaled by 1000/60 and truncated. X = 3.0 gives
					// 3000/60 = 50, and X = 0.1 gives 1.666…, which becomes 1.
					m_source.TimeOffset = (int)(m_visual.Location.X * 1000.0 / 60);
					// The target offset is recomputed only while a visible target exists. It is
					// the annotation's Y minus the target's own vertical offset, so Y 140 with the
					// target at 100 gives 40.
					if (this.m_visual.AnnotationTarget != null && this.m_visual.AnnotationTarget.IsVisible)
					{
						double offset = this.m_visual.Location.Y - this.m_visual.AnnotationTarget.GetRelativeVerticalOffset();
						this.AnnotationTargetOffset = offset;
					}
					// The model's Y is written only when it differs by more than double.Epsilon,
					// so an unchanged position leaves the model untouched.
					if (Math.Abs(m_source.YPos - m_visual.Location.Y) > double.Epsilon)
						m_source.YPos = m_visual.Location.Y;
				}
				else if (e.PropertyName == "AnnotationTargetOffset")
				{
					m_source.LinkedChannelOffset = this.AnnotationTargetOffset;
				}
			}

			if (AnnotationChanged != null)
			{
				AnnotationChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each member below checks the disposed flag first, because Dispose sets the visual to
		/// null and a later access would otherwise fail with a null reference.
		/// </summary>
		public System.Windows.Point Location
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				return m_visual.Location;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				m_visual.Location = value;
			}
		}

		public string Annotation
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				return m_visual.Annotation;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				m_visual.Annotation = value;
			}
		}

		public CpsChartWpf.IAnnotationTarget AnnotationTarget
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				return m_visual.AnnotationTarget;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				m_visual.AnnotationTarget = value;
			}
		}

		public double AnnotationTargetOffset
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				return m_visual.AnnotationTargetOffset;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				m_visual.AnnotationTargetOffset = value;
			}
		}

		public AnnotationVisual Visual
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				return m_visual;
			}
		}

		public CpsCore.Annotation Model
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewAnnotationImpl object");
				}
				return m_source;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Cleanup runs at most once and only on the Dispose() path. The finalizer path only sets
		/// the flag and leaves the managed visual alone.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing && !this._isDisposed)
			{
				if (m_visual != null)
				{
					// The target link is cleared while the handlers are still attached. The
					// handlers are then removed, so the visual stops referencing this wrapper and
					// stops writing into a released model.
					m_visual.AnnotationTarget = null;
					m_visual.PropertyChanged -= m_visual_PropertyChanged;
					m_visual.DeleteRequested -= m_visual_DeleteRequested;
				}
				m_visual = null;
				m_source = null;
			}

			_isDisposed = true;
		}

		~ViewAnnotationImpl()
		{
			Dispose(false);
		}
		#endregion

		#region IViewElement<AnnotationVisual,Annotation> Members

		public IViewElement<CpsChartWpf.AnnotationVisual, CpsCore.Annotation> AsIViewElement()
		{
			return this;
		}

		#endregion
	}
}

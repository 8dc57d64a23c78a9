/*
 * Holds a chart annotation's text, note, position, size and selection state, and keeps
 * FormattedText copies of the annotation and note ready for drawing. Each setter that touches
 * text, size or brush rebuilds the affected cached FormattedText, using an Arial typeface and the
 * current UI culture. It then raises PropertyChanged through a helper that tolerates the handler
 * list being emptied mid-call. As an ITrackingTarget it receives user actions from InputTracker:
 * activation opens a popup below the given screen point, and a delete request is passed on to
 * DeleteRequested subscribers.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.ComponentModel;

namespace WpfChart
{
    /// <summary>
    /// A Non-Element class for holding information about an annotation in text form.
    /// </summary>
    public class AnnotationVisual: INotifyPropertyChanged, ITrackingTarget
    {
        #region Public Fields

        /// <summary>
        /// textSize represents a parameter that sizes text for annotations, in points
        /// </summary>
        private double _textSize = 12.0;
        
        /// <summary>
        /// textBrush represents a parameter that colors annotation text
        /// </summary>
        private Brush _textBrush = Brushes.Black.GetAsFrozen() as Brush;

        /// <summary>
        /// annotation represents annotation to be applied to graphs
        /// </summary>
        private string _annotation;
        public string Annotation
        {
            get { return _annotation; }
            set 
            {
                // Strings compare by value, so assigning equal text skips the rebuild and raises
                // no event.
                if (_annotation != value)
                {
                    _annotation = value;
                    if (_annotation != null)
                    {
                        // FormattedText fixes its size and brush when it is constructed, so
                        // TextSize and TextBrush must rebuild this object whenever they change.
                        _cachedFormattedAnnotation
                            = new FormattedText(_annotation,
                                                CultureInfo.CurrentUICulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                _textSize,
                                                _textBrush);
                    }
                    else
                    {
                        _cachedFormattedAnnotation = null;
                    }
                    SafeRaiseEvent("Annotation");
                }
            }
        }

        /// <summary>
        /// Null until Annotation is given non-null text; assigning null clears it again.
        /// </summary>
        private FormattedText _cachedFormattedAnnotation;
        /// <summary>
        /// An immutable reference to the annotation text (can change only when the annotation text itself changes)
        /// </summary>
        public FormattedText AnnotationFormattedText { get { return _cachedFormattedAnnotation; } }

        /// <summary>
        /// The size of the font for annotation text in points.
        /// </summary>
        public double TextSize
        {
            get { return _textSize; }
            set 
            {
                // Exact double comparison; assigning the current size rebuilds nothing and raises
                // no event.
                if (_textSize != value)
                {
                    _textSize = value;

                    // annotation changed
                    if (_annotation != null)
                    {
                        _cachedFormattedAnnotation
                            = new FormattedText(_annotation,
                                                CultureInfo.CurrentUICulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                _textSize,
                                                _textBrush);
                    }
                    else
                    {
                        _cachedFormattedAnnotation = null;
                    }
                    
                    // note changed
                    if (_note != null)
                    {
                        _cachedFormattedNote
                            = new FormattedText(_note,
                                                CultureInfo.CurrentUICulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                _textSize,
                                                _textBrush);
                        // Only the note wraps, at 200 device-independent units wide; annotation
                        // text is never width-limited here.
                        _cachedFormattedNote.MaxTextWidth = 200;
                    }
                    else
                    {
                        _cachedFormattedNote = null;
                    }
                    
                    SafeRaiseEvent("TextSize");
                    // Also raised as "Annotation" so that listeners of that name re-read
                    // AnnotationFormattedText, which has just been rebuilt with the new size.
                    SafeRaiseEvent("Annotation");
                }
            }
        }

        /// <summary>
        /// The brush used to draw the annotation text onto the canvas
        /// Supports Color brushes, Linear and Radial Gradient brushes
        /// All other brush types may return unexpected results.
        /// </summary>
        public Brush TextBrush
        {
            get { return _textBrush; }
            set
            {
                // Compares by reference, so a new brush instance of the same colour still rebuilds
                // both cached texts and raises events.
                if (!Object.ReferenceEquals(_textBrush, value))
                {
                    _textBrush = value;

                    // annotation changed
                    if (_annotation != null)
                    {
                        _cachedFormattedAnnotation
                            = new FormattedText(_annotation,
                                                CultureInfo.CurrentUICulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                _textSize,
                                                _textBrush);
                    }
                    else
                    {
                        _cachedFormattedAnnotation = null;
                    }
                    
                    // note changed
                    if (_note != null)
                    {
                        _cachedFormattedNote
                            = new FormattedText(_note,
                                                CultureInfo.CurrentUICulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                _textSize,
                                                _textBrush);
                        _cachedFormattedNote.MaxTextWidth = 200;
                    }
                    else
                    {
                        _cachedFormattedNote = null;
                    }
                    
                    SafeRaiseEvent("TextBrush");
                    SafeRaiseEvent("Annotation");
                }
            }
        }

        /// <summary>
        /// The note starts as an empty string while the annotation starts null, and
        /// NoteFormattedText stays null until Note, TextSize or TextBrush is assigned.
        /// </summary>
        private string _note = string.Empty;
        /// <summary>
        /// Notes about the annotation, and to include in the tooltip
        /// </summary>
        public string Note
        {
            get { return _note; }
            set
            {
                // Value comparison as with Annotation; only Note itself is raised here, not
                // Annotation.
                if (_note != value)
                {
                    _note = value;
                    if (_note != null)
                    {
                        _cachedFormattedNote
                            = new FormattedText(_note,
                                                CultureInfo.CurrentUICulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                _textSize,
                                                _textBrush);
                        _cachedFormattedNote.MaxTextWidth = 200;
                    }
                    else
                    {
                        _cachedFormattedNote = null;
                    }
                    SafeRaiseEvent("Note");
                }
            }
        }
        
        private FormattedText _cachedFormattedNote;
        /// <summary>
        /// An immutable reference to the annotation notes text (is affected by the parent if we reference this 
        /// with a binding)
        /// </summary>
        public FormattedText NoteFormattedText { get { return _cachedFormattedNote; } }
        #endregion

        #region Private Helper Functions

        /// <summary>
        /// Raises PropertyChanged for one property name and swallows only a NullReferenceException
        /// thrown in this method itself. That case occurs if the last handler unsubscribes between
        /// the null check and the invocation.
        /// </summary>
        private void SafeRaiseEvent(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (System.NullReferenceException nre_exc)
            {
                // TargetSite is the method that threw, so an exception coming from inside a
                // handler differs from this method and is rethrown.
                if (nre_exc.TargetSite != System.Reflection.MethodBase.GetCurrentMethod())
                    throw;
            }
        }
        #endregion
        
        #region dependency property
        public event PropertyChangedEventHandler PropertyChanged;
        
        private bool _isSelected;

        /// <summary>
        /// Unlike the other setters, this raises IsSelected on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; SafeRaiseEvent("IsSelected"); } }

        private Point _location;
       
        public Point Location
        {
            get { return _location; }
            set
            {
                if (_location != value)
                {
                    _location = value;
                    SafeRaiseEvent("Location");
                }
            }
        }

        private Size _size;

        public Size Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    SafeRaiseEvent("Size");
                }
            }
        }

        private IAnnotationTarget _annotationTarget = null;

        public IAnnotationTarget AnnotationTarget
        {
            get { return _annotationTarget; }
            set
            {
                if (!object.ReferenceEquals(_annotationTarget, value))
                {
                    _annotationTarget = value;
                    SafeRaiseEvent("AnnotationTarget");
                }
            }
        }

        private double _annotationTargetOffset = 0.0;

        public double AnnotationTargetOffset
        {
            get { return _annotationTargetOffset; }
            set 
            {
                // A difference larger than double.Epsilon means any nonzero difference counts;
                // assigning NaN makes the comparison false, so NaN is never stored.
                if (Math.Abs(_annotationTargetOffset - value) > double.Epsilon)
                {
                    _annotationTargetOffset = value;
                    SafeRaiseEvent("AnnotationTargetOffset");
                }
            }
        }
        #endregion

        /// <summary>
        /// Default constructor initializing default values
        /// </summary>
        public AnnotationVisual()
        {
            // Both values equal the field defaults, so the setters find no change and raise no
            // event during construction.
            Size = new Size();
            Location = new Point();
        }

        #region Tracking target

        public void OnUserActivate(Point screen)
        {
            AnnotationPopup popup = new AnnotationPopup(this);
            // The popup sits below the point by the annotation's height, e.g. screen (100, 50)
            // with Size.Height 20 opens at (100, 70).
            popup.VerticalOffset = screen.Y + Size.Height;
            popup.HorizontalOffset = screen.X;
            popup.IsOpen = true;
        }

        public event EventHandler DeleteRequested;

        public void OnUserRequestDelete()
        {
            // Raised only when there are subscribers; the sender is this annotation so a handler
            // can remove it.
            if (DeleteRequested != null)
            {
                DeleteRequested(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}

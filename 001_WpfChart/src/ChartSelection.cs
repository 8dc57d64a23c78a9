using System;
using System.Collections.Generic;
using System.Windows;

namespace WpfChart {
  /// <summary>
  /// A region of chart data, given as point indices and a top and bottom value, that may span
  /// several channels; the first channel added sets the data range and the height.
  /// </summary>
  public class ChartSelection {
    #region Private fields

    private double _selectionTop;
    private double _selectionBottom;
    // Allow multichannel selections... 
    private List<ChannelCanvas> _channelCanvi = new List<ChannelCanvas>();
    #endregion
    #region Class Constructor

    internal event EventHandler<ChartSelectionEventArgs> SelectionChanged;


    #region Snapshot Table
    internal ChartSelection(ChannelCanvas channel)
      : this(channel, -1, -1, double.NaN, double.NaN) {
    }

    internal ChartSelection(ChannelCanvas channel, int start, int end)
      : this(channel, start, end, double.NaN, double.NaN) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartSelection" /> class.
    /// </summary>
    /// <param name="channel">The channel.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <param name="top">The top.</param>
    /// <param name="bottom">The bottom.</param>
    internal ChartSelection(ChannelCanvas channel, int start, int end, double top, double bottom) {
      // The channel must be added before the horizontal update, which clamps against
      // Channel.Count.
      _channelCanvi.Add(channel);
      // This call will set the top/bottom if NaN
      UpdateHorizontalDimensions(start, end);

      // Once we've ensured the top/bottom aren't NaN, reset the selection to 
      // smash a negative heights...
      if(!double.IsNaN(top) && !double.IsNaN(bottom)) {
        _selectionTop = top;
        _selectionBottom = bottom;
        IsUserHeight = true;
      }
      else {
        // With no user top and bottom, the height comes from the channel data in
        // ComputeSelectionDimensions.
        SelectionHeight = 0;
      }
      ComputeSelectionDimensions();
      MinHeight = 10;
    }
    #endregion
    #endregion
    public ChannelCanvas Channel {
      get {
        if(_channelCanvi.Count > 0)
          return _channelCanvi[0];
        return null;
      }
    }
    public IList<ChannelCanvas> Channels {
      get {
        return _channelCanvi.AsReadOnly();
      }
    }
    #region Selection dimensions

    /// <summary>
    /// Gets or sets the start.
    /// </summary>
    /// <value>
    /// The start.
    /// </value>
    public int SelectionStart { get; private set; }

    /// <summary>
    /// Gets or sets the end.
    /// </summary>
    /// <value>
    /// The end.
    /// </value>
    public int SelectionEnd { get; private set; }

    /// <summary>
    /// Updates the horizontal dimensions.
    /// </summary>
    /// <param name="selectionStart">The horizontal start.</param>
    /// <param name="selectionEnd">The horizontal end.</param>
    public void UpdateHorizontalDimensions(int selectionStart, int selectionEnd) {
      // Safety to not select beyond the live data.
      selectionStart = Math.Min(this.Channel.Count, selectionStart);
      // if we're selecting backwards from index 0, set it as -1
      selectionEnd = Math.Min(this.Channel.Count, Math.Max(-1, selectionEnd));
      // Raises the resized event only on a real change, after dimensions are recomputed.
      if(SelectionStart != selectionStart || SelectionEnd != selectionEnd) {
        SelectionStart = selectionStart;
        SelectionEnd = selectionEnd;
        ComputeSelectionDimensions();
        RaiseSelectionChangedEvent((ChartSelectionEventArgs.SelectionResizedEventArgs));
      }
    }

    /// <summary>
    /// Gets or sets the height.
    /// </summary>
    /// <value>
    /// The height.
    /// </value>
    public double SelectionHeight { get; private set; }


    /// <summary>
    /// Gets or sets the top.
    /// </summary>
    /// <value>
    /// The top.
    /// </value>
    public double SelectionTop {
      get {
        return _selectionTop;
      }
      set {
        SetTopAndBottom(value, _selectionBottom);
      }
    }

    /// <summary>
    /// Gets or sets the bottom.
    /// </summary>
    /// <value>
    /// The bottom.
    /// </value>
    public double SelectionBottom {
      get {
        return _selectionBottom;
      }
      set {
        SetTopAndBottom(_selectionTop, value);
      }
    }

    /// <summary>
    /// Sets the top and bottom values.
    /// </summary>
    /// <param name="top"></param>
    /// <param name="bottom"></param>
    public void SetTopAndBottom(double top, double bottom) {
      // Top must be above bottom; any other pair is ignored and raises no event.
      if(top > bottom) {
        if(_selectionTop != top ||
            _selectionBottom != bottom) {
          _selectionTop = top;
          _selectionBottom = bottom;
          IsUserHeight = true;
          ComputeSelectionDimensions();
          RaiseSelectionChangedEvent((ChartSelectionEventArgs.SelectionResizedEventArgs));
        }
      }
    }

    #endregion

    #region Selection Status

    /// <summary>
    /// Invalidates the bounds.
    /// </summary>
    public void InvalidateBounds() {
      ComputeSelectionDimensions();
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
    /// </value>
    public bool IsValid {
      get {
        // -1 in either index marks an empty selection.
        return SelectionStart != -1 && SelectionEnd != -1 && SelectionHeight >= 0;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is mouse over.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is mouse over; otherwise, <c>false</c>.
    /// </value>
    public bool IsMouseOver {
      get;
      set;
    }

    /// <summary>
    /// Gets a value indicating whether IsDraggingLeft.
    /// </summary>
    /// <value>
    /// <c>true</c> if [is dragging left]; otherwise, <c>false</c>.
    /// </value>
    public bool IsDraggingLeft {
      get;
      set;
    }

    /// <summary>
    /// Gets a value indicating whether IsDraggingRight.
    /// </summary>
    /// <value>
    /// <c>true</c> if [is dragging right]; otherwise, <c>false</c>.
    /// </value>
    public bool IsDraggingRight {
      get;
      set;
    }

    /// <summary>
    /// Gets a value indicating whether IsDraggingTop
    /// </summary>
    /// <value>
    /// <c>true</c> if [is dragging top]; otherwise, <c>false</c>.
    /// </value>
    public bool IsDraggingTop {
      get;
      set;
    }

    /// <summary>
    /// Gets a value indicating whether IsDraggingBottom
    /// </summary>
    /// <value>
    /// <c>true</c> if [is dragging bottom]; otherwise, <c>false</c>.
    /// </value>
    public bool IsDraggingBottom {
      get;
      set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is user height.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is user height; otherwise, <c>false</c>.
    /// </value>
    public bool IsUserHeight {
      get;
      private set;
    }

    /// <summary>
    /// Gets the minimum height.
    /// </summary>
    /// <value>
    /// The minimum height.
    /// </value>
    public double MinHeight {
      get;
      private set;
    }
    #endregion


    #region Private Methods

    /// <summary>
    /// Computes the selection dimensions.
    /// </summary>
    private void ComputeSelectionDimensions() {
      // If the start/end is empty, the selection is too...
      if(SelectionStart == -1 || SelectionEnd == -1) {
        SelectionHeight = 0;
        _selectionTop = 0;
        _selectionBottom = 0;
        return;
      }

      var localMin = double.MaxValue;
      var localMax = double.MinValue;

      // If we didn't change the height, then recalc it...
      if(!IsUserHeight) {
        // Top and bottom follow the data range between the indices; a min above max means no data
        // and collapses the height to zero.
        var metrics = Channel.GetLocalMetrics(SelectionStart, SelectionEnd, 25);
        localMin = metrics.Min;
        localMax = metrics.Max;
        if(localMin <= localMax) {
          _selectionTop = localMax;
          _selectionBottom = localMin;
          SelectionHeight = Math.Abs(_selectionTop - _selectionBottom);
        }
        else {
          // No data...
          SelectionHeight = 0.0;
          _selectionTop = 0;
          _selectionBottom = 0;
        }
      }
      else {
        // Since these are all one channel - we've already adjusted to
        // make sure they are appropriate - this code is to smash against
        // modified selections from user dragging for translations...
        localMin = Math.Min(_selectionTop, _selectionBottom);
        localMax = Math.Max(_selectionTop, _selectionBottom);
        SelectionHeight = Math.Abs(localMax - localMin);
        _selectionTop = localMax;
        _selectionBottom = localMin;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Clears the selection.
    /// </summary>
    public void ClearSelection() {
      SelectionStart = -1;
      SelectionEnd = -1;
      SelectionHeight = 0;
      RaiseSelectionChangedEvent((ChartSelectionEventArgs.SelectionResizedEventArgs));
    }

    /// <summary>
    /// Snaps the selection to being based solely upon the channel data.
    /// </summary>
    public void Snap() {
      IsUserHeight = false;
      ComputeSelectionDimensions();
      RaiseSelectionChangedEvent((ChartSelectionEventArgs.SelectionResizedEventArgs));
    }

    private void RaiseSelectionChangedEvent(ChartSelectionEventArgs evtArgs) {
      if(SelectionChanged != null) {
        SelectionChanged(this, evtArgs);
      }
    }
    #endregion

    public Rect GetBoundingBox() {
      return Channel.GetSelectionBoundingBox();
    }

    #region Joining Stat Table Selections

    /// <summary>
    /// Assimilates the selection.  This function will absorb a selection,
    /// listeners, and controls into the current selection, rendering the object passed
    /// useless.
    /// </summary>
    /// <param name="selection">The selection.</param>
    internal void Assimilate(ChartSelection selection) {
      // Channels move first, then handlers are moved one at a time so each listener is on exactly
      // one selection.
      if(selection == null || object.ReferenceEquals(selection, this))
        return;
      foreach(var cc in selection.Channels) {
        this.AddChannel(cc);
      }
      if(selection.SelectionChanged == null)
        return;
      foreach(var delg in selection.SelectionChanged.GetInvocationList()) {
        selection.SelectionChanged -= (EventHandler<ChartSelectionEventArgs>)delg;
        SelectionChanged += (EventHandler<ChartSelectionEventArgs>)delg;
      }
    }

    public void AddChannel(ChannelCanvas cc) {
      // Duplicates are ignored, so the channel is told of the selection only once.
      if(!Channels.Contains(cc)) {
        _channelCanvi.Add(cc);
        cc.AddToSelection(this);
        RaiseSelectionChangedEvent((ChartSelectionEventArgs.ChannelsChangedEventArgs));
      }
    }
    public void RemoveChannel(ChannelCanvas cc) {
      if(Channels.Contains(cc)) {
        // The channel is detached before it is removed, and the list keeps it until the channel
        // has cleaned up.
        cc.DisposeSelection(this);
        cc.ShowClipLineForChannel(false);
        _channelCanvi.Remove(cc);
        RaiseSelectionChangedEvent((ChartSelectionEventArgs.ChannelsChangedEventArgs));
      }
    }
    #endregion
  }
}

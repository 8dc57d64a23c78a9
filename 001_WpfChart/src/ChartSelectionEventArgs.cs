using System;

namespace WpfChart {
  public class ChartSelectionEventArgs : EventArgs {

    #region Private Fields
    #endregion
    #region Public Static Fields

    /// <summary>
    /// Shared instances carry only the change type and never change, so one of each is reused for
    /// every event.
    /// </summary>
    public static readonly ChartSelectionEventArgs SelectionCreatedEventArgs;
    public static readonly ChartSelectionEventArgs SelectionDisposedEventArgs;
    public static readonly ChartSelectionEventArgs SelectionResizedEventArgs;
    public static readonly ChartSelectionEventArgs ChannelsChangedEventArgs;
    #endregion

    #region Class Constructor
    /// <summary>
    /// Initializes the <see cref="ChartSelectionEventArgs"/> class.
    /// </summary>
    static ChartSelectionEventArgs() {
      SelectionCreatedEventArgs = new ChartSelectionEventArgs(ChartSelectionChangeType.Created);
      SelectionDisposedEventArgs = new ChartSelectionEventArgs(ChartSelectionChangeType.Disposed);
      SelectionResizedEventArgs = new ChartSelectionEventArgs(ChartSelectionChangeType.Resized);
      ChannelsChangedEventArgs = new ChartSelectionEventArgs(ChartSelectionChangeType.ChannelsChanged);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartSelectionEventArgs"/> class.
    /// </summary>
    /// <param name="chgType">Type of the CHG.</param>
    public ChartSelectionEventArgs(ChartSelectionChangeType chgType) {
      ChangeType = chgType;
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the type of the change.
    /// </summary>
    /// <value>
    /// The type of the change.
    /// </value>
    public ChartSelectionChangeType ChangeType { get; private set; }
    #endregion

    #region Public Methods
    #endregion
  }
}

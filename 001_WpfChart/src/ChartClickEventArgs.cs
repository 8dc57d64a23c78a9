/*
 * Carries the details of a mouse click on the chart to event handlers: which buttons were down,
 * where the click happened, and which channel canvases lay under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WpfChart
{
  public class ChartClickEventArgs : EventArgs
  {
    private IList<ChannelCanvas> _channels;
    private Point _clickLocation;
    private MouseButtonsPressed _mouseButtonsPressed;



    public ChartClickEventArgs(MouseButtonsPressed buttonsPressed, Point clickLocation, IList<ChannelCanvas> channelsUnderMouse)
    {
      this._channels = channelsUnderMouse;
      this._clickLocation = clickLocation;
      this._mouseButtonsPressed = buttonsPressed;

    }

    /// <summary>
    /// Yields the stored list lazily, reading it at enumeration time rather than at construction,
    /// and yields nothing when the list is null.
    /// </summary>
    public IEnumerable<ChannelCanvas> ChannelsUnderMouse
    {
      get
      {
        if (_channels != null)
        {
          for (int i = 0; i < _channels.Count; i++)
          {
            yield return _channels[i];
          }
        }
      }
    }

    public Point ClickLocation
    {
      get { return _clickLocation; }
    }

    public MouseButtonsPressed MouseButtonsPressed
    {
      get { return _mouseButtonsPressed; }
    }

    /// <summary>
    /// Each flag masks one bit of the combined button value, so several can be true at once.
    /// </summary>
    public bool LeftButtonPressed { get { return (_mouseButtonsPressed & MouseButtonsPressed.LeftButton) != 0; } }
    public bool RightButtonPressed { get { return (_mouseButtonsPressed & MouseButtonsPressed.RightButton) != 0; } }
    public bool MiddleButtonPressed { get { return (_mouseButtonsPressed & MouseButtonsPressed.MiddleButton) != 0; } }



  }
}

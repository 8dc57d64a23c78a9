using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace WpfChart
{
    /// <summary>
    /// A non-element class for tracking mouse and keyboard events between 
    /// an arbitrary target with a location and offset scaling transforms,
    /// and an arbitrary input element.
    /// </summary>
    /// <remarks>
    /// The intent here is to make an element independent class that will setup 
    /// event handlers, and manipulate an object with an arbitrary location based
    /// on user interaction with an input element.  In general, the idea is that the 
    /// element can enable dragging of an annotation object, like text above a chart plot
    /// 
    /// This is supports moving around an object with point, size and location
    /// in some reference frame using offest and scaling.  The offset
    /// and scaling forward the bottom left of the element, where scaling goes from
    /// pixels to the units of location, so an object will be moved with the mouse 
    /// left to right and bottom to top.
    /// </remarks>
    internal class InputTracker
    {
        #region Factory
        /// <summary>
        /// Starts tracking all the desired events that may work to manipulate the target at the given location, offset and scale.
        /// </summary>
        /// <param name="element">The input element to track</param>
        /// <param name="target">The target that will be manipulated on the element, mostly supports dragging by the user</param>
        /// <param name="offset"></param>
        /// <param name="scale"></param>
        /// <param name="mouseDelta"></param>
        /// <returns></returns>
        /// <remarks>
        /// <para>
        /// Offset represents the pixel displacement from the bottom-left of the element
        /// to the locating origin (0,0) for the target here.
        /// 
        /// Scale represents the scaling, where it is assumed, but not necessarily true
        /// that the target units are in some sort of double floating point.
        /// </para>
        /// <para>
        /// MouseDelta represents the displacement from the left-bottom corner of a target's 
        /// drawn sit at the time a mouse is pressed on that target object.  Rather than
        /// moving the target's center (location) to the mouse pointer, it places the center (location)
        /// where the mouse pointer is currently relative to its lower left corner.
        /// </para>
        /// </remarks>
        public static InputTracker TrackElement(IInputElement element, ITrackingTarget target, Point offset, Point scale, Point mouseDelta, bool enableDrag)
        {
            // Only one tracker is active at a time. The previous one is stopped first so its
            // preview handlers and key handlers are removed before new ones are added to the
            // element.
            if (mInstance != null)
            {
                //This also results in a kind of releasing of the mouse events too, which may otherwise interfere.
                mInstance.StopTracking();
            }
            mInstance = new InputTracker(element, target, offset, scale, mouseDelta, enableDrag);
            return mInstance;
        }
        #endregion

        #region Private Fields
        private IInputElement mElement;
        private ITrackingTarget mTarget;
        private Point mOffset;
        private Point mScale;   //this would need to change if the scaling x and y were each enabled to be continuously scaled
        private Point mDelta;
        private Window mWindow;
        private bool trackMouseDown;
        private bool trackMouseUp;
        private bool trackMouseMove;
        private bool trackKeyDown;
        /// <summary>
        /// Set on a hit mouse-down and cleared by any drag move. A mouse-up with this still set
        /// counts as a click and opens the target.
        /// </summary>
        private bool mouseClicked; //because only one trackers are track event at the same time, we temporarily use this then
        private bool enableDragging = true;

        private static InputTracker mInstance;
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Takes mouse capture away from the element so the preview mouse handlers added by
        /// StartTracking receive the events.
        /// </summary>
        private InputTracker(IInputElement element, ITrackingTarget target, Point offset, Point scale, Point mouseDelta, bool enableDrag)
        {
            Console.WriteLine("Constructing input tracker");
            mElement = element;
            mTarget = target;
            mOffset = offset;
            mScale = scale;

            // Is null when the element is not in a Window. In that case no keyboard handlers are
            // attached, so Delete and Escape have no effect.
            mWindow = Window.GetWindow(mElement as DependencyObject);

            mDelta = mouseDelta;

            enableDragging = enableDrag;

            //Make sure the mouse tracking is avaialble for the input element, not already captured
            //We want all the capture for internal use
            mElement.ReleaseMouseCapture();

            StartTracking();
        }
        #endregion
        private bool m_IsMouseDown = false;
        #region Event Handlers
        //We want to trigger on the tunnel preview event to make sure things area a little less stateful
        /// <summary>
        ///     This allows the element to be drag if clicked in its 
        ///     area 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_IsMouseDown = true;
            if(!trackMouseDown)
            {
                return;
            }
            

            // Maps the target location to element pixels. X is scaled and offset, but Y is only
            // subtracted from the offset, so Y is taken as already in pixels. For example, offset
            // (10,200), scale X 2 and location (5,50) give (20,150).
            Point mousePos = e.GetPosition(mElement);

            Point targetPos = mTarget.Location;
            targetPos.X = mOffset.X + targetPos.X * mScale.X;
            targetPos.Y = mOffset.Y - targetPos.Y;

            // Hit box is the target Size measured from the mapped point toward increasing X and Y.
            bool hit = (mousePos.X >= targetPos.X) && (mousePos.X <= targetPos.X + mTarget.Size.Width) &&    //compare against the x
                        (mousePos.Y >= targetPos.Y) && (mousePos.Y <= targetPos.Y + mTarget.Size.Height);    //compare against the y

            // Set delta with respect to the target's top-left corner. 
            mDelta = new Point(mousePos.X - targetPos.X, mousePos.Y - targetPos.Y);

            if(hit)    //In the bound, so we know to capture moving events to drag the object
            {
                e.Handled = true; //We want to only handle this event if the target was truly hit.
                trackMouseMove = true;
                trackMouseUp = true;
                mouseClicked = true;
            }
            else
            {
                // A press outside the target ends tracking entirely. The target is deselected and
                // the event continues to other handlers.
                StopTracking();
            }
        }

        //We want to trigger on the tunnel preview event to make sure things area a little less stateful
        /// <summary>
        ///     Note the mouse may or may not be within the bounds of the localized target it seemed...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_IsMouseDown = false;
            if(!trackMouseUp)
            {
                return;
            }

            Point mousePos = e.GetPosition(mElement);

            Point targetPos = mTarget.Location;
            targetPos.X = mOffset.X + targetPos.X * mScale.X;
            targetPos.Y = mOffset.Y - targetPos.Y;

            //Ensure that the up is in fact within the bounds, if not then cancel the event...
            bool hit = (mousePos.X >= targetPos.X) && (mousePos.X <= targetPos.X + mTarget.Size.Width) &&    //compare against the x
                        (mousePos.Y >= targetPos.Y) && (mousePos.Y <= targetPos.Y + mTarget.Size.Height);    //compare against the y

            // Releasing the mouse outside the target deselects it, even after a drag.
            if(!hit)
            {
                StopTracking();
            }
            else
            {
                //Don't want any other event handlers, ie this control, it's parent whoever's wrapper, to get this event.
                //In other words, drop it entirely after we've done our job.
                e.Handled = true;  

                trackMouseMove = false;

                if (mouseClicked)
                {
                    // This fallback position is relative to the window, not the screen. It is
                    // replaced with a true screen point when the element is a Visual.
                    Point screen = e.GetPosition(null);
                    if (mElement is Visual)
                    {
                        screen = (mElement as Visual).PointToScreen(targetPos);
                    }

                    mTarget.OnUserActivate(screen);
                }
            }

            mouseClicked = false;
        }

        //We want to trigger on the preview
        /// <summary>
        ///  This updates the element position, where the mouse is relative to the drag location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Movement only drags while trackMouseMove is set. That flag is true right after
            // StartTracking, so with dragging enabled a move can reposition the target before any
            // press.
            if (!trackMouseMove || !enableDragging)
            {
                return;
            }
            e.Handled = true;

            // Any drag movement turns the gesture into a move, so the mouse-up will not open the
            // popup.
            mouseClicked = false;

            Point mousePos = e.GetPosition(mElement);
            // Inverse of the hit-test mapping. Continuing the example with delta (4,3): a pointer
            // at (24,153) gives X = (24-4-10)/2 = 5 and Y = 200-(153-3) = 50.
            mousePos.X = ((mousePos.X - mDelta.X) - mOffset.X) / mScale.X;
            mousePos.Y = mousePos.Y - mDelta.Y;
            mousePos.Y = mOffset.Y - mousePos.Y;
            mTarget.Location = mousePos;
        }

        //This can be independent of the trigger on the preview
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!trackKeyDown)
            {
                return;
            }

            // Every key is marked handled while tracking, not just Delete, Back and Escape. Other
            // window controls do not see keys until tracking stops.
            e.Handled = true;
            
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                mTarget.OnUserRequestDelete();
            }
            else if(e.Key == Key.Escape)
            {
                StopTracking();
            }
        }

        /// <summary>
        /// Any focus loss within the window ends tracking and deselects the target.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StopTracking();
        }
        #endregion

        #region Event Tracking
        /// <summary>
        /// Start listening to both mouse and key events on the element and the window it is within
        /// This essentially picks up from where we left off...
        /// </summary>
        private void StartTracking()
        {
            Console.WriteLine("starting tracking");
            DependencyObject el = mElement as DependencyObject;

            // Focus is needed so key events and LostKeyboardFocus relate to this element.
            Keyboard.Focus(mElement);
            if(mWindow != null)
            {
                Keyboard.AddPreviewKeyDownHandler(mWindow, OnKeyDown);
                Keyboard.AddLostKeyboardFocusHandler(mWindow, OnLostKeyboardFocus);
            }

            Mouse.AddPreviewMouseDownHandler(el, OnMouseDown);
            Mouse.AddPreviewMouseUpHandler(el, OnMouseUp);
            Mouse.AddPreviewMouseMoveHandler(el, OnMouseMove);

            trackMouseDown = true;
            trackMouseUp = true;
            trackMouseMove = true;
            trackKeyDown = true;

            mTarget.IsSelected = true;
        }

        /// <summary>
        /// Finishes tracking of the items the element and its window.
        /// </summary>
        private void StopTracking()
        {
            // Safe to call twice: removing an unattached handler does nothing in WPF.
            Console.WriteLine("stopping tracking: ");
            trackMouseDown = false;
            trackMouseUp = false;
            trackMouseMove = false;
            trackKeyDown = false;
            //stop the tracking globally
            DependencyObject el = mElement as DependencyObject;
            Mouse.RemovePreviewMouseDownHandler(el, OnMouseDown);
            Mouse.RemovePreviewMouseUpHandler(el, OnMouseUp);
            Mouse.RemovePreviewMouseMoveHandler(el, OnMouseMove);

            if(mWindow != null)
            {
                Keyboard.RemovePreviewKeyDownHandler(mWindow, OnKeyDown);
                Keyboard.RemoveLostKeyboardFocusHandler(mWindow, OnLostKeyboardFocus);
            }

            mTarget.IsSelected = false;
        }
        #endregion

    }
}

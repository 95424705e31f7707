/*
 * Drives finger dragging and inertial gliding of a UIScrollView. The constructor takes the content
 * size and snap mode and turns them into per-axis ScrollParams and into the flag set that holds
 * all session state. Mouse moves go through TestMoveChange, which either picks the axes to drag or
 * hands the gesture to an enclosing touch element, and OnDragMove then shifts the scroll position
 * by the finger's movement. On release, OnDragEnd measures the speed and starts either a glide or
 * a finishing animation. A background worker drives that animation by posting ThreadMove frames to
 * the view's element container. Close ends the session, sends the final End position and raises
 * ScrollFinished.
 */
using Renvaren.UIElements.Controls;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
namespace Renvaren.UIElements.Internals
{
    internal class TouchScrollHelper : IDisposable
    {
        /// <summary>
        /// Milliseconds the worker sleeps between posting frames, so frames come at most about 40
        /// times per second (1000 / 25).
        /// </summary>
        public const int FrameDelay = 25;
        /// <summary>
        /// Incremented by each constructor and decremented by Dispose(true); NoActiveScrollers
        /// reports whether it is zero.
        /// </summary>
        internal static int m_scrollerCounter;
        /// <summary>
        /// Bit set of allowed axis modes, snap mode, the axes being dragged (TouchMove bits), the
        /// kind of frame queued for ThreadMove (THREAD_MOVE_MASK bits), and the closing and
        /// mouse-up markers.
        /// </summary>
        private AutoScrollFlags m_flags;
        private UIScrollView m_ScrollView;
        private ScrollParams m_hSizes;
        private ScrollParams m_vSizes;
        /// <summary>
        /// Glide state: speeds, start position, end time and the worker thread; setting AutoThread
        /// to null is how the worker loop is told to stop.
        /// </summary>
        private AutoScroll m_autoscroll;
        /// <summary>
        /// Pointer position at which the last drag delta was applied; OnDragMove measures the next
        /// delta from here.
        /// </summary>
        private System.Drawing.Point pLastPosition;
        private uint bLastTouchScrolling;
        private bool _Disposed;
        /// <summary>
        /// Gesture time of a continued move that was swallowed while a glide kept running; zero
        /// means none. AnotherShortMove ignores moves within 200 ms of it.
        /// </summary>
        private uint m_continueTimeout;
        /// <summary>
        /// Milliseconds given to a finishing animation that settles the view onto its finish
        /// position.
        /// </summary>
        public const uint BoundsFinishing = 300u;

        public TouchScrollHelper(UIScrollView view, ScrollDirection mode, int friction)
        {
            Size contentSize = view.ContentRectangle.Size;
            ScrollSnapMode sm = view.SnapMode;
            TouchScrollHelper.m_scrollerCounter++;
            this.m_ScrollView = view;
            this.m_autoscroll = new AutoScroll(0.0);
            this.m_hSizes = new ScrollParams(view, contentSize, true);
            this.m_vSizes = new ScrollParams(view, contentSize, false);
            this.m_autoscroll.Friction = friction;
            // Both-directions mode lets a drag follow either axis freely; otherwise, if both axes
            // have room to scroll, the drag settles on one of them.
            if (view.TouchScrollDirection == Renvaren.UIElements.ScrollDirection.Both)
            {
                this.m_flags |= AutoScrollFlags.CanScrollIn_H_and_V;
            }
            else if (this.m_vSizes.CanScroll && this.m_hSizes.CanScroll)
            {
                this.m_flags |= AutoScrollFlags.CanScrollIn_H_or_V;
            }

            // SnapToPage is tested first; any other mode except None turns on snapping to the
            // nearest snap point after a glide.
            if (sm == ScrollSnapMode.SnapToPage)
            {
                this.m_flags |= AutoScrollFlags.CanSnapToPage;
            }
            else if (sm != ScrollSnapMode.None)
            {
                this.m_flags |= AutoScrollFlags.CanSnap;
            }
            // Seeds the delta origin with the press position, so the first move scrolls by the
            // full distance travelled since the press.
            this.pLastPosition = UIElementControl.MouseGesture.DownPosition;
        }

        /// <summary>
        /// Call after the content size changes, so that clamping, maximum positions and finish
        /// positions use the new document size.
        /// </summary>
        public void OnDocumentSizeChanged()
        {
            this.m_hSizes.RecalculateDocumentSize(this.m_ScrollView, true);
            this.m_vSizes.RecalculateDocumentSize(this.m_ScrollView, false);
        }

        ~TouchScrollHelper()
        {
            this.Dispose(false);
        }

        public virtual void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Explicit disposal marks the helper disposed, which ends the worker loop, lowers the live
        /// counter and closes without raising ScrollFinished. From the finalizer only the thread
        /// reference is dropped, so a worker still running fails its ownership check and quits.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._Disposed = true;
                TouchScrollHelper.m_scrollerCounter--;
                this.Close(true);
            }
            else if (this.m_autoscroll.AutoThread != null)
            {
                this.m_autoscroll.AutoThread = null;
            }
        }

        public event EventHandler ScrollFinished;

        public void Close(bool scrollerDisposing)
        {
            // Once IsClosing is set, later calls return at once, so ScrollFinished is raised at
            // most once.
            if ((this.m_flags & AutoScrollFlags.IsClosing) != AutoScrollFlags.NONE)
            {
                return;
            }
            this.m_flags |= AutoScrollFlags.IsClosing;
            // Detaching a running worker: both _Disposed and the null thread reference stop its
            // loop, and the finalizer is no longer needed.
            if (this.m_autoscroll.AutoThread != null)
            {
                this._Disposed = true;
                GC.SuppressFinalize(this);
                this.m_autoscroll.AutoThread = null;
            }
            // A normal close ends any active drag with ScrollType.End, resets both finish
            // positions to zero and raises ScrollFinished.
            if (!scrollerDisposing)
            {
                if (this.IsScrolling)
                {
                    this.SetScrollPos(this.m_ScrollView.ScrollPosition, ScrollType.End);
                }
                // Replacing the whole flag set clears the drag axes and any queued frame, so
                // IsScrolling is false before listeners run.
                this.m_flags = AutoScrollFlags.IsClosing;
                this.m_hSizes.FinishPos = (this.m_vSizes.FinishPos = (0));
                if (this.ScrollFinished != null)
                {
                    this.ScrollFinished(this, EventArgs.Empty);
                }
            }
            // Every path leaves only IsClosing set.
            this.m_flags = AutoScrollFlags.IsClosing;
        }

        /// <summary>
        /// Halts a glide where it is: clears the drag axes, detaches the worker, and jumps to the
        /// finish position with ScrollType.End if the view is not already there. The glide state is
        /// reset even when nothing was scrolling.
        /// </summary>
        internal void StopCurrentScroll()
        {
            this.m_continueTimeout = 0u;
            if (this.IsScrolling)
            {
                this.m_flags &= ~AutoScrollFlags.TouchMove;
                if (this.m_autoscroll.AutoThread != null)
                {
                    GC.SuppressFinalize(this);
                    this.m_autoscroll.AutoThread = null;
                }
                if (!this.IsAtFinishPos())
                {
                    this.m_ScrollView.SetScrollPosition(new System.Drawing.Point(this.m_hSizes.FinishPos, this.m_vSizes.FinishPos), ScrollType.End);
                }
            }
            this.m_autoscroll.Reset();
        }

        /// <summary>
        /// Turns raw positions into the Start, Scroll, End sequence the view receives. Without loop
        /// scrolling, each coordinate is first clamped by its axis's ValidatePos. The first call
        /// that is not End sends Start and sets ScrollStarted; an End with no prior Start is
        /// dropped. A later End sends the finish position if the view is not at it, or else the
        /// current position, and then clears ScrollStarted.
        /// </summary>
        internal void SetScrollPos(System.Drawing.Point pos, ScrollType type)
        {
            if (!this.m_hSizes.EnableLoopScroll)
            {
                pos.X = this.m_hSizes.ValidatePos(pos.X);
                pos.Y = this.m_vSizes.ValidatePos(pos.Y);
            }
            if ((this.m_flags & AutoScrollFlags.ScrollStarted) == AutoScrollFlags.NONE)
            {
                if (type != ScrollType.End)
                {
                    this.m_flags |= AutoScrollFlags.ScrollStarted;
                    this.m_ScrollView.SetScrollPosition(pos, ScrollType.Start);
                }
                return;
            }
            if (type == ScrollType.End)
            {
                if (!this.IsAtFinishPos())
                {
                    this.m_ScrollView.SetScrollPosition(new System.Drawing.Point(this.m_hSizes.FinishPos, this.m_vSizes.FinishPos), type);
                }
                else
                {
                    this.m_ScrollView.SetScrollPosition(this.m_ScrollView.ScrollPosition, type);
                }
                this.m_flags &= ~AutoScrollFlags.ScrollStarted;
                return;
            }
            this.m_ScrollView.SetScrollPosition(pos, ScrollType.Scroll);
        }

        public bool CanScrollHorizontal()
        {
            return this.m_hSizes.CanScroll;
        }

        public bool CanScrollVertical()
        {
            return this.m_vSizes.CanScroll;
        }

        /// <summary>
        /// Computes the new origin for a pointer delta. The content follows the finger, so origin =
        /// current position minus delta; for example, Y=100 dragged by diffY=+30 gives Y=70. Axes
        /// that are not being dragged keep org's value. Returns true only if the result differs
        /// from the current position.
        /// </summary>
        public bool OnChangePos(ref System.Drawing.Point org, int diffX, int diffY)
        {
            if (diffX == 0 && diffY == 0)
            {
                return false;
            }
            if ((this.m_flags & AutoScrollFlags.CanScrollIn_H_and_V) == AutoScrollFlags.NONE)
            {
                if (!this.IsScrollingHorizontally)
                {
                    diffX = 0;
                }
                if (!this.IsScrollingVertically)
                {
                    diffY = 0;
                }
            }
            if (this.IsScrollingHorizontally)
            {
                org.X = this.m_ScrollView.ScrollPosition.X - diffX;
            }
            if (this.IsScrollingVertically)
            {
                org.Y = this.m_ScrollView.ScrollPosition.Y - diffY;
            }
            return org != this.m_ScrollView.ScrollPosition;
        }

        /// <summary>
        /// True when a coordinate lies below zero or above its axis maximum, which means the view
        /// was dragged past an edge. Vertical loop scrolling has no edge, so it returns false in
        /// that case.
        /// </summary>
        public bool IsScrolledOutside()
        {
            if (this.m_vSizes.EnableLoopScroll)
            {
                return false;
            }
            System.Drawing.Point scrollPos = this.m_ScrollView.ScrollPosition;
            return scrollPos.Y < 0 || scrollPos.X < 0 || scrollPos.Y > this.m_vSizes.MaxScrollPos || scrollPos.X > this.m_hSizes.MaxScrollPos;
        }

        /// <summary>
        /// For a UIRoller only the vertical axis counts: below a vertical speed of 400 the
        /// SetSlowRollerFinishPos variant decides, and otherwise the regular check does. Other
        /// views need both axes at their finish positions. Both calls run before they are combined,
        /// so short-circuiting never skips either one.
        /// </summary>
        private bool IsAtFinishPos()
        {
            System.Drawing.Point scrollPos = this.m_ScrollView.ScrollPosition;
            if (m_ScrollView is UIRoller)
            {
                if (Math.Abs(this.m_autoscroll.SpeedY) < 400.0)
                {
                    return this.m_vSizes.SetSlowRollerFinishPos(scrollPos.Y, this.m_autoscroll.SpeedY);
                }
                return this.m_vSizes.IsAtFinishPos(scrollPos.Y, this.m_autoscroll.SpeedY);
            }
            else
            {
                bool h = this.m_hSizes.IsAtFinishPos(scrollPos.X, this.m_autoscroll.SpeedX);
                bool v = this.m_vSizes.IsAtFinishPos(scrollPos.Y, this.m_autoscroll.SpeedY);
                return h && v;
            }
        }

        public static bool NoActiveScrollers
        {
            get
            {
                return TouchScrollHelper.m_scrollerCounter == 0;
            }
        }

        /// <summary>
        /// Only the axis bits of the flags; NONE means no drag axis has been chosen yet.
        /// </summary>
        private AutoScrollFlags ScrollDirection
        {
            get
            {
                return this.m_flags & AutoScrollFlags.TouchMove;
            }
        }

        /// <summary>
        /// Kind of frame that the next ThreadMove call will run; NONE makes that frame do nothing.
        /// </summary>
        private AutoScrollFlags ThreadMoveType
        {
            get
            {
                return this.m_flags & AutoScrollFlags.THREAD_MOVE_MASK;
            }
        }

        public bool IsScrolling
        {
            get
            {
                return (this.m_flags & AutoScrollFlags.TouchMove) != AutoScrollFlags.NONE;
            }
        }

        public bool IsScrollingHorizontally
        {
            get
            {
                return (this.m_flags & AutoScrollFlags.HorizontalTouch) == AutoScrollFlags.HorizontalTouch;
            }
        }

        public bool IsScrollingVertically
        {
            get
            {
                return (this.m_flags & AutoScrollFlags.VerticalTouch) == AutoScrollFlags.VerticalTouch;
            }
        }

        /// <summary>
        /// Starts a new gesture. It clears the mouse-up marker and any queued frame kind, so a
        /// running glide's frames stop moving the view. Deltas are then measured from the latest
        /// pointer position.
        /// </summary>
        public void OnGestureStarted(UIMouseEventArgs e, GestureDirection gesture)
        {
            this.m_flags &= ~(AutoScrollFlags.MouseEventEnded | AutoScrollFlags.THREAD_MOVE_MASK);
            this.pLastPosition = UIElementControl.MouseGesture.LastPosition;
        }

        /// <summary>
        /// Handles a further drag while this helper is still alive. If a glide is running and the
        /// new move points along the axes already being scrolled, the move is swallowed and its
        /// time recorded, so moves in the next 200 ms are ignored. Any other move is treated as an
        /// ordinary drag move.
        /// </summary>
        public void OnContinueScroll(UIMouseEventArgs e, GestureDirection gesture)
        {
            this.m_continueTimeout = 0u;
            this.m_flags &= ~AutoScrollFlags.MouseEventEnded;
            this.bLastTouchScrolling = (uint)this.ScrollDirection;
            this.pLastPosition = UIElementControl.MouseGesture.LastPosition;
            if (this.m_autoscroll.AutoThread != null && this.IsScrolling)
            {
                UIElement ue;
                if (this.TestMoveChange(e, out ue) == this.ScrollDirection)
                {
                    this.m_continueTimeout = UIElementControl.MouseGesture.LastPositionTime;
                    return;
                }
            }
            this.OnMouseMove(e);
        }

        /// <summary>
        /// Chooses the axes a move should drag. If both axis bits are already set, it returns them
        /// unchanged. A move mostly along an axis this view cannot scroll is offered to an
        /// enclosing touch element, which is returned through scrollElement. If no such element
        /// exists, that axis is marked as tested so the search is not repeated. Otherwise each
        /// scrollable axis with movement is selected.
        /// </summary>
        private AutoScrollFlags TestMoveChange(UIMouseEventArgs e, out UIElement scrollElement)
        {
            AutoScrollFlags flags = this.m_flags & AutoScrollFlags.TouchMove;
            scrollElement = null;
            if (flags == AutoScrollFlags.TouchMove)
            {
                return flags;
            }
            int dif_x = 0;
            int dif_y = 0;
            bool canScrollHor = this.CanScrollHorizontal();
            bool canScrollVer = this.CanScrollVertical();
            UIElementControl.MouseGesture.GetMoveVectors(ref dif_x, ref dif_y);
            // Example: dif_x=50 with dif_y=10 exceeds 10*4=40, so a view that cannot scroll
            // horizontally looks for a horizontal scroller in its parent; when dif_y=0, any dif_x
            // above 10 qualifies.
            if ((this.m_flags & AutoScrollFlags.ExternCtrlTestedH) == AutoScrollFlags.NONE && !canScrollHor && dif_x > ((dif_y == 0) ? 10 : (dif_y * 4)))
            {
                scrollElement = UIElementControl.FindTouchEnabledElement(this.m_ScrollView.Parent, e, GestureDirection.HorizontalTouch, 0);
                if (scrollElement != null)
                {
                    return AutoScrollFlags.HorizontalTouch;
                }
                this.m_flags |= AutoScrollFlags.ExternCtrlTestedH;
            }
            else if ((this.m_flags & AutoScrollFlags.ExternCtrlTestedV) == AutoScrollFlags.NONE && !canScrollVer && ((dif_x == 0) ? 10 : (dif_x * 4)) < dif_y)
            {
                scrollElement = UIElementControl.FindTouchEnabledElement(this.m_ScrollView.Parent, e, GestureDirection.VerticalTouch, 0);
                if (scrollElement != null)
                {
                    return AutoScrollFlags.VerticalTouch;
                }
                this.m_flags |= AutoScrollFlags.ExternCtrlTestedV;
            }
            AutoScrollFlags ret = AutoScrollFlags.NONE;
            if (canScrollHor && dif_x > 0)
            {
                ret |= AutoScrollFlags.HorizontalTouch;
            }
            if (canScrollVer && dif_y > 0)
            {
                ret |= AutoScrollFlags.VerticalTouch;
            }
            // Unless both axes may move together, the larger component wins and ties go vertical:
            // dif_x=20, dif_y=20 keeps vertical, while dif_x=21 keeps horizontal.
            if (ret == AutoScrollFlags.TouchMove && (this.m_flags & AutoScrollFlags.CanScrollIn_H_and_V) == AutoScrollFlags.NONE)
            {
                if (dif_y < dif_x)
                {
                    ret &= ~AutoScrollFlags.VerticalTouch;
                }
                else
                {
                    ret &= ~AutoScrollFlags.HorizontalTouch;
                }
            }
            return ret;
        }

        /// <summary>
        /// True within 200 ms after a swallowed continue move; the unsigned subtraction still gives
        /// the right gap when the tick counter wraps.
        /// </summary>
        private bool AnotherShortMove
        {
            get
            {
                return this.m_continueTimeout > 0u && UIElementControl.MouseGesture.LastPositionTime - this.m_continueTimeout < 200u;
            }
        }

        public void OnMouseMove(UIMouseEventArgs e)
        {
            // Moves are ignored after mouse up and during the short window after a swallowed
            // continue move.
            if (this.AnotherShortMove || (this.m_flags & AutoScrollFlags.MouseEventEnded) != AutoScrollFlags.NONE)
            {
                return;
            }
            UIElement ue = null;
            AutoScrollFlags move = this.TestMoveChange(e, out ue);
            // Clearing the queued frame kind makes pending glide frames do nothing while the
            // finger is moving.
            this.m_flags &= ~AutoScrollFlags.THREAD_MOVE_MASK;
            // An enclosing element claimed the move, so this helper closes (raising
            // ScrollFinished). The active element, the gesture direction and the click
            // cancellation pass to that element, which is told its gesture has started.
            if (ue != null)
            {
                GestureDirection gesture = (move == AutoScrollFlags.HorizontalTouch) ? GestureDirection.HorizontalTouch : GestureDirection.VerticalTouch;
                this.Close(false);
                e.SetNewActiveElement(ue, gesture);
                e.ClickCanceled = true;
                ITouchGestures gestures = ue as ITouchGestures;
                if (gestures != null)
                {
                    gestures.OnMouseGestureStarted(e, gesture);
                    return;
                }
            }
            else
            {
                AutoScrollFlags old = this.ScrollDirection;
                // The first real movement fixes the drag axes, cancels the click, tells the view
                // the direction changed and sends Start before any delta is applied.
                if (old == AutoScrollFlags.NONE)
                {
                    if (move == AutoScrollFlags.NONE)
                    {
                        return;
                    }
                    this.m_flags |= move;
                    e.ClickCanceled = true;
                    this.m_ScrollView.OnTouchScrollDirectionChanged();
                    this.SetScrollPos(this.m_ScrollView.ScrollPosition, ScrollType.Scroll);
                }
                else if (move != AutoScrollFlags.NONE && old != move)
                {
                    // With free two-axis scrolling, the dragged axes follow each new move
                    // direction.
                    if ((this.m_flags & AutoScrollFlags.CanScrollIn_H_and_V) != AutoScrollFlags.NONE)
                    {
                        e.ClickCanceled = true;
                        this.m_flags &= ~AutoScrollFlags.TouchMove;
                        this.m_flags |= move;
                    }
                    else if ((this.m_flags & AutoScrollFlags.CanScrollIn_H_or_V) != AutoScrollFlags.NONE && old == AutoScrollFlags.NONE)
                    {
                        e.ClickCanceled = true;
                        this.m_flags &= ~AutoScrollFlags.TouchMove;
                        this.m_flags |= move;
                        this.StopCurrentScroll();
                        this.m_ScrollView.OnTouchScrollDirectionChanged();
                    }
                }
                // Applies the pointer delta since the last applied position.
                if (this.IsScrolling)
                {
                    this.OnDragMove(UIElementControl.MouseGesture.LastPosition);
                }
            }
        }

        /// <summary>
        /// Marks the gesture ended so later moves are ignored. A canceled up event, or a gesture
        /// with no touch movement, closes at once. Otherwise an active drag goes to OnDragEnd, and
        /// the helper closes if no drag axis is active afterwards.
        /// </summary>
        public void OnMouseUp(UIMouseEventArgs e)
        {
            this.m_flags |= AutoScrollFlags.MouseEventEnded;
            if (e.UpEventCanceled || e.HasTouchMove == GestureDirection.None)
            {
                this.Close(false);
                return;
            }
            if (this.IsScrolling)
            {
                this.OnDragEnd(UIElementControl.MouseGesture.LastPosition);
            }
            if (!this.IsScrolling)
            {
                this.Close(false);
            }
        }

        /// <summary>
        /// pLastPosition advances only when the origin actually changes, so tiny deltas that move
        /// nothing add up until they do.
        /// </summary>
        private void OnDragMove(System.Drawing.Point curPos)
        {
            System.Drawing.Point org = this.m_ScrollView.ScrollPosition;
            int dif_x = curPos.X - this.pLastPosition.X;
            int dif_y = curPos.Y - this.pLastPosition.Y;
            if (this.OnChangePos(ref org, dif_x, dif_y))
            {
                this.pLastPosition = curPos;
                this.SetScrollPos(org, ScrollType.Scroll);
            }
        }

        /// <summary>
        /// Converts the release into motion. It applies the final delta (unless inside the 200 ms
        /// swallow window). A view past an edge is settled back instead of gliding. Otherwise the
        /// release speed of each dragged axis starts a glide. Page snapping, or a glide that does
        /// not start, goes straight to finishing.
        /// </summary>
        private void OnDragEnd(System.Drawing.Point curPos)
        {
            if (!this.AnotherShortMove)
            {
                this.OnDragMove(curPos);
            }
            this.m_autoscroll.Reset();
            if (this.IsScrollingOutside())
            {
                return;
            }
            uint EndTime = UIElementControl.MouseGesture.LastPositionTime;
            this.CalculateInitialSpeed(ref this.m_autoscroll.SpeedX, ref this.m_autoscroll.SpeedY);
            if ((this.m_flags & AutoScrollFlags.CanSnapToPage) == AutoScrollFlags.CanSnapToPage)
            {
                this.FinishScroll();
                return;
            }
            if (!this.m_autoscroll.StartAutoScroll(this.m_ScrollView.ScrollPosition, this.m_autoscroll.SpeedX, this.m_autoscroll.SpeedY, EndTime))
            {
                this.FinishScroll();
                return;
            }
            // With snapping on, the glide's natural end point is replaced on each axis by the
            // nearest snap point, and the speed is corrected so the glide lands there.
            if ((this.m_flags & AutoScrollFlags.CanSnap) != AutoScrollFlags.NONE)
            {
                System.Drawing.Point endpos = this.m_autoscroll.CalcLastPosition();
                System.Drawing.Point array_pos = System.Drawing.Point.Empty;
                array_pos.X = this.m_hSizes.GetNearestSnapPoint(endpos.X, this.m_autoscroll.StartPos.X);
                array_pos.Y = this.m_vSizes.GetNearestSnapPoint(endpos.Y, this.m_autoscroll.StartPos.Y);
                this.m_autoscroll.CorrectSpeed(array_pos, endpos);
            }
            // Keeps a frame kind that is already queued, or else queues a glide frame; passing
            // m_flags works because DoScrollLoop keeps only its frame bits.
            this.DoScrollLoop((this.ThreadMoveType == AutoScrollFlags.NONE) ? AutoScrollFlags.THREAD_MOVE : this.m_flags);
        }

        /// <summary>
        /// Axes that are not being dragged get zero speed, so the glide stays on the dragged axes.
        /// </summary>
        private void CalculateInitialSpeed(ref double SpeedX, ref double SpeedY)
        {
            SpeedX = (this.IsScrollingHorizontally ? UIElementControl.MouseGesture.CalcSpeed(true) : 0.0);
            SpeedY = (this.IsScrollingVertically ? UIElementControl.MouseGesture.CalcSpeed(false) : 0.0);
        }

        /// <summary>
        /// Returns true when the view is past an edge, after it has either closed (already at the
        /// finish position) or started a finishing animation toward it.
        /// </summary>
        private bool IsScrollingOutside()
        {
            if (this.IsScrolledOutside())
            {
                if (this.IsAtFinishPos())
                {
                    this.Close(false);
                }
                else
                {
                    this.DoScrollLoop(AutoScrollFlags.THREAD_FINISHING);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Settles a drag that has no glide. It animates toward the finish position
        /// (THREAD_FINISHING_NA_POS when snapping is on), or closes if the view is already there.
        /// It returns true only when an animation was started.
        /// </summary>
        private bool FinishScroll()
        {
            if (this.IsScrolling)
            {
                if (!this.IsAtFinishPos())
                {
                    this.DoScrollLoop(((this.m_flags & AutoScrollFlags.CanSnap) != AutoScrollFlags.NONE) ? AutoScrollFlags.THREAD_FINISHING_NA_POS : AutoScrollFlags.THREAD_FINISHING);
                    return true;
                }
                this.Close(false);
            }
            return false;
        }

        /// <summary>
        /// Sets the queued frame kind and makes sure a worker is running; a worker that is already
        /// running picks up the new kind on its next frame.
        /// </summary>
        private void DoScrollLoop(AutoScrollFlags mode)
        {
            this.m_flags &= ~AutoScrollFlags.THREAD_MOVE_MASK;
            this.m_flags |= (mode & AutoScrollFlags.THREAD_MOVE_MASK);
            if ((this.m_flags & AutoScrollFlags.THREAD_FINISHING) == AutoScrollFlags.THREAD_FINISHING)
            {
                // A frame kind containing the THREAD_FINISHING bits gets a deadline 300 ms from
                // now; for example, TickCount 10000 gives an EndTime of 10300.
                this.m_autoscroll.EndTime = (uint)(Environment.TickCount + (int)TouchScrollHelper.BoundsFinishing);
            }
            if (this.m_autoscroll.AutoThread == null)
            {
                this.m_autoscroll.AutoThread = new Thread(new ThreadStart(this.ScrollLoopThreadWorker));
                this.m_autoscroll.AutoThread.IsBackground = true;
                this.m_autoscroll.AutoThread.Priority = ThreadPriority.Normal;
                this.m_autoscroll.AutoThread.Start();
            }
        }

        /// <summary>
        /// Paces the animation. It loops while the helper is alive, still scrolling and still owned
        /// by this thread; the thread id check makes a replaced worker quit. Exceptions end the
        /// loop without being reported.
        /// </summary>
        private void ScrollLoopThreadWorker()
        {
            int id = Thread.CurrentThread.ManagedThreadId;
            try
            {
                while (!this._Disposed && this.IsScrolling && this.m_autoscroll.AutoThread != null && id == this.m_autoscroll.AutoThread.ManagedThreadId)
                {
                    // Frames run on the UI thread. The worker waits for each frame to finish, so
                    // frames never stack up.
                    IAsyncResult result = this.m_ScrollView.ElementContainer.BeginInvoke(new Action(this.ThreadMove));
                    Thread.Sleep(FrameDelay);
                    if (!result.IsCompleted)
                    {
                        result.AsyncWaitHandle.WaitOne();
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // AutoThread is cleared only if it still refers to this worker or the helper was
                // disposed, so a newer worker is never detached.
                if (this.m_autoscroll.AutoThread != null && (this._Disposed || id == this.m_autoscroll.AutoThread.ManagedThreadId))
                {
                    this.m_autoscroll.AutoThread = null;
                }
            }
        }

        /// <summary>
        /// Runs one frame on the UI thread. The queued kind is used up first, and each branch must
        /// queue a kind again to get another frame.
        /// </summary>
        private void ThreadMove()
        {
            AutoScrollFlags type = this.ThreadMoveType;
            this.m_flags &= ~AutoScrollFlags.THREAD_MOVE_MASK;
            // Finishing frame: each axis moves toward its finish position within the time left
            // before the deadline. While either axis still moves, another finishing frame is
            // queued; otherwise the helper closes.
            if (type == AutoScrollFlags.THREAD_FINISHING)
            {
                if (this.IsScrolling)
                {
                    System.Drawing.Point org = this.m_ScrollView.ScrollPosition;
                    uint now = (uint)Environment.TickCount;
                    int x = org.X;
                    int y = org.Y;
                    // Remaining time as a signed value, which turns negative after the deadline;
                    // for example, EndTime 5300 at now 5100 gives 200.
                    int left = (int)(this.m_autoscroll.EndTime - now);
                    bool moveY = this.m_vSizes.RecalculateOrigin(ref y, left);
                    if (this.m_hSizes.RecalculateOrigin(ref x, left) || moveY)
                    {
                        this.m_flags |= AutoScrollFlags.THREAD_FINISHING;
                        this.SetScrollPos(new System.Drawing.Point(x, y), ScrollType.Scroll);
                        return;
                    }
                    this.Close(false);
                    return;
                }
            }
            else if (type == AutoScrollFlags.THREAD_MOVE)
            {
                // Glide frame: once the glide's end time is reached, the helper closes if the view
                // is settled, or otherwise switches to a 300 ms finishing animation.
                uint time = this.m_autoscroll.NextFrameTime();
                if (time >= this.m_autoscroll.EndTime)
                {
                    if (this.IsAtFinishPos())
                    {
                        this.Close(false);
                    }
                    else
                    {
                        this.m_autoscroll.EndTime = (uint)(Environment.TickCount + (int)TouchScrollHelper.BoundsFinishing);
                        this.m_flags |= AutoScrollFlags.THREAD_FINISHING;
                    }
                }
                else if (!this.IsScrollingOutside())
                {
                    if (time >= this.m_autoscroll.EndTime)
                    {
                        time = this.m_autoscroll.EndTime;
                    }
                    else
                    {
                        this.m_flags |= AutoScrollFlags.THREAD_MOVE;
                    }
                    System.Drawing.Point pos = this.m_autoscroll.CalcPositionInTime(time);
                    this.SetScrollPos(pos, ScrollType.Scroll);
                }
                // When no frame was queued again, FinishScroll settles the drag; after a close it
                // does nothing, because no axis is active.
                if ((this.m_flags & AutoScrollFlags.THREAD_MOVE_MASK) == AutoScrollFlags.NONE)
                {
                    this.FinishScroll();
                }
            }
        }
    }
}

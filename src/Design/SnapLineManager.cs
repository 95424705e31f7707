/*
 * Snaps a dragged or resized designer element to lines taken from nearby elements and draws guides
 * for edges that line up. The constructor gathers a SnapLineBounds for every related component in
 * the host container and sorts them by priority. ComputeSnapLines takes a proposed offset and
 * returns it corrected so that the nearest edge within a few pixels lands on a line. DrawSnapLines
 * paints guides for the designer's current bounds and invalidates what the previous call painted.
 * After Dispose, DrawSnapLines returns at once because the drag designer reference is cleared.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.Drawing.Design;

using Renvaren.UIElements.Controls.Design;

namespace Renvaren.UIElements.Design
{
    internal class SnapLineManager
    {
        #region helper classes
        /// <summary>
        /// Pairs a snap line with the component that supplied it and that component's bounds
        /// captured at construction; the line's Offset is measured from these bounds.
        /// </summary>
        private class SnapLineBounds
        {
            private SnapLine m_snapLine;
            private IComponent m_component;
            private Rectangle m_bounds;

            public SnapLineBounds(SnapLine snapLine, IComponent component, Rectangle bounds)
            {
                m_snapLine = snapLine;
                m_component = component;
                m_bounds = bounds;
            }

            public SnapLine SnapLine
            {
                get { return m_snapLine; }
            }
            public IComponent Component
            {
                get { return m_component; }
            }
            public Rectangle Bounds
            {
                get { return m_bounds; }
            }
        }
        /// <summary>
        /// A guide segment, held in container coordinates until Offset shifts it into
        /// adorner-window coordinates. ToRectangle counts both endpoints, so a segment from (10,5)
        /// to (30,5) covers a 21 by 1 rectangle.
        /// </summary>
        private class Line
        {
            private Point m_p1;
            private Point m_p2;

            public Line(Point p1, Point p2)
            {
                m_p1 = p1;
                m_p2 = p2;
            }

            public void Offset(Point p)
            {
                m_p1.Offset(p);
                m_p2.Offset(p);
            }

            public Rectangle ToRectangle()
            {
                return new Rectangle(P1.X, P1.Y, P2.X - P1.X + 1, P2.Y - P1.Y + 1);
            }

            public Point P1
            {
                get { return m_p1; }
            }
            public Point P2
            {
                get { return m_p2; }
            }
        }
        #endregion

        /// <summary>
        /// Snap threshold in pixels; a line is only taken when its distance is strictly below this,
        /// so 4 snaps and 5 does not.
        /// </summary>
        private const int SnapLineSize = 5;

        private IDesignerHost m_host;
        private BehaviorService m_behaviorService;

        private UIElementDesigner m_dragComponentDesigner;
        private Rectangle m_dragComponentBounds;
        private List<SnapLineBounds> m_snapLines;

        /// <summary>
        /// Segments painted by the previous DrawSnapLines call, kept so the next call can
        /// invalidate their area.
        /// </summary>
        private List<Line> m_lastLines;

        private Pen m_linePen = new Pen(SystemColors.Highlight);
        /// <summary>
        /// Position of the element container in adorner-window coordinates; snap geometry is
        /// computed in container coordinates and shifted by this before drawing.
        /// </summary>
        private Point m_containerOffset = Point.Empty;


        /// <summary>
        /// dragComponents lists the components being dragged; their own snap lines are left out so
        /// an element never snaps to itself or its fellow selections.
        /// </summary>
        public SnapLineManager(IServiceProvider serviceProvider, UIElementDesigner dragComponentDesigner, IList dragComponents)
        {
            m_dragComponentDesigner = dragComponentDesigner;
            // Captured once, so later offsets are applied to the bounds at drag start, not to the
            // bounds after earlier moves.
            m_dragComponentBounds = dragComponentDesigner.BoundsInContainer;
            m_behaviorService = serviceProvider.GetService(typeof(BehaviorService)) as BehaviorService;
            m_host = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
            m_containerOffset = m_behaviorService.ControlToAdornerWindow(dragComponentDesigner.ElementContainer);

            m_snapLines = new List<SnapLineBounds>();

            ComponentCollection components = m_host.Container.Components;
            for (int i = 0; i < components.Count; i++)
            {
                IComponent comp = components[i];
                IDesigner designer = m_host.GetDesigner(comp);

                // A panel control designer is swapped for the designer of its Panel, so the panel
                // element supplies the lines and is recorded as their component.
                if (designer is UIElementPanelControlDesigner)
                {
                    comp = ((UIElementPanelControlDesigner)designer).Panel;
                    designer = m_host.GetDesigner(comp) as UIElementDesigner;
                }

                UIElementDesigner childDesigner = designer as UIElementDesigner;
                if (childDesigner != null && IsChildElement(childDesigner, dragComponents))
                {
                    Rectangle bounds = childDesigner.BoundsInContainer;
                    foreach (SnapLine snapLine in childDesigner.SnapLines)
                    {
                        m_snapLines.Add(new SnapLineBounds(snapLine, comp, bounds));
                    }
                }
            }
            // Ascending numeric Priority; ComputeSnapLines only replaces a candidate on a strictly
            // smaller distance, so at equal distance the earlier entry here wins.
            m_snapLines.Sort(delegate(SnapLineBounds s1, SnapLineBounds s2) { return (int)s1.SnapLine.Priority - (int)s2.SnapLine.Priority; });
        }

        /// <summary>
        /// Releases the pen and drops all references; the instance is not usable for snapping
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            m_host = null;
            m_behaviorService = null;
            m_dragComponentDesigner = null;

            if (m_linePen != null)
            {
                m_linePen.Dispose();
            }
            m_linePen = null;
            m_snapLines = null;
            m_lastLines = null;
        }

        /// <summary>
        /// Applies diff to bounds according to the alignment and the edges being moved. For edge
        /// alignments a left resize shifts X and shrinks Width by the same amount, so the right
        /// edge stays put: X=10, W=50, diff.X=4 gives X=14, W=46, right still 60. Center alignment
        /// resizes symmetrically through Inflate, so Inflate(-4,0) moves X by +4 and Width by -8. A
        /// plain move leaves center-aligned axes unchanged.
        /// </summary>
        private Rectangle ComputeBounds(ElementLayout layout, Rectangle bounds, Point diff, SelectionRules resizeRules)
        {
            bool bMove = (resizeRules & SelectionRules.Moveable) != 0;
            bool bLeftSizeable = (resizeRules & SelectionRules.LeftSizeable) != 0;
            bool bRightSizeable = (resizeRules & SelectionRules.RightSizeable) != 0;
            bool bTopSizeable = (resizeRules & SelectionRules.TopSizeable) != 0;
            bool bBottomSizeable = (resizeRules & SelectionRules.BottomSizeable) != 0;

            switch (layout.HorizontalAlignment)
            {
                case HAlignment.Left:
                case HAlignment.Right:
                case HAlignment.Stretch:
                    if (bMove || bLeftSizeable)
                    {
                        bounds.X += diff.X;
                    }

                    if (bLeftSizeable)
                    {
                        bounds.Width -= diff.X;
                    }

                    if (bRightSizeable)
                    {
                        bounds.Width += diff.X;
                    }
                    break;

                case HAlignment.Center:
                    if (bLeftSizeable)
                    {
                        bounds.Inflate(-diff.X, 0);
                    }

                    if (bRightSizeable)
                    {
                        bounds.Inflate(diff.X, 0);
                    }
                    break;
            }

            switch (layout.VerticalAlignment)
            {
                case VAlignment.Top:
                case VAlignment.Bottom:
                case VAlignment.Stretch:
                    if (bMove || bTopSizeable)
                    {
                        bounds.Y += diff.Y;
                    }

                    if (bTopSizeable)
                    {
                        bounds.Height -= diff.Y;
                    }

                    if (bBottomSizeable)
                    {
                        bounds.Height += diff.Y;
                    }
                    break;

                case VAlignment.Center:
                    if (bTopSizeable)
                    {
                        bounds.Inflate(0, -diff.Y);
                    }

                    if (bBottomSizeable)
                    {
                        bounds.Inflate(0, diff.Y);
                    }
                    break;
            }

            return bounds;
        }

        /// <summary>
        /// Finds, per axis, the snap line closest to an applicable edge of the moved bounds and
        /// subtracts that distance from diff. Example: a vertical line at x=100 and a moved left
        /// edge at 103 give distance 3, so diff.X drops by 3 and the left edge lands on 100.
        /// Vertical lines adjust X only and horizontal lines Y only.
        /// </summary>
        public Point ComputeSnapLines(SelectionRules resizeRules, Point diff)
        {
            Rectangle newBounds = ComputeBounds(m_dragComponentDesigner.ComponentLayout, m_dragComponentBounds, diff, resizeRules);
            bool bMove = (resizeRules & SelectionRules.Moveable) != 0;
            bool bLeftSizeable = (resizeRules & SelectionRules.LeftSizeable) != 0;
            bool bRightSizeable = (resizeRules & SelectionRules.RightSizeable) != 0;
            bool bTopSizeable = (resizeRules & SelectionRules.TopSizeable) != 0;
            bool bBottomSizeable = (resizeRules & SelectionRules.BottomSizeable) != 0;

            SnapLineBounds snapLineX = null, snapLineY = null;
            // Starting at the threshold rejects anything not strictly closer; the int.MaxValue
            // returned for inapplicable lines never wins.
            int dx = SnapLineSize, dy = SnapLineSize;

            foreach (SnapLineBounds snapLine in m_snapLines)
            {
                if (snapLine.SnapLine.IsVertical)
                {
                    int smallDistance = GetSmallerDistance(snapLine, newBounds, bMove, bLeftSizeable, bRightSizeable);

                    if (Math.Abs(smallDistance) < Math.Abs(dx))
                    {
                        dx = smallDistance;
                        snapLineX = snapLine;
                    }
                }
                else if (snapLine.SnapLine.IsHorizontal)
                {
                    int smallDistance = GetSmallerDistance(snapLine, newBounds, bMove, bTopSizeable, bBottomSizeable);

                    if (Math.Abs(smallDistance) < Math.Abs(dy))
                    {
                        dy = smallDistance;
                        snapLineY = snapLine;
                    }
                }
            }

            // The found line is tested rather than dx, because dx keeps the threshold value when
            // nothing snapped.
            if (snapLineX != null)
            {
                diff.X -= dx;
            }
            if (snapLineY != null)
            {
                diff.Y -= dy;
            }

            return diff;
        }

        /// <summary>
        /// Uses the designer's live bounds rather than ComputeBounds, and draws a guide only where
        /// a line sits at distance exactly 0 from either edge on its axis.
        /// </summary>
        public void DrawSnapLines(Graphics gr)
        {
            if (m_dragComponentDesigner == null)
            {
                return;
            }

            Rectangle bounds = m_dragComponentDesigner.BoundsInContainer;
            List<Line> lines = new List<Line>();

            foreach (SnapLineBounds snapLine in m_snapLines)
            {
                Line line = null;

                if (snapLine.SnapLine.IsVertical)
                {
                    if (GetSmallerDistance(snapLine, bounds, true, true, true) == 0)
                    {
                        // Padding lines become a short segment across the padding gap of the
                        // supplying element, placed at the middle of the dragged element; the Left
                        // or Right filter picks which side of the supplier the gap lies on.
                        if (IsSnapLinePadding(snapLine.SnapLine))
                        {
                            int y = bounds.Top + bounds.Height / 2;
                            if (snapLine.SnapLine.Filter.Contains("Left"))
                            {
                                int firstX = snapLine.Bounds.X;
                                int secondX = snapLine.Bounds.X + snapLine.SnapLine.Offset;
                                line = new Line(new Point(firstX, y), new Point(secondX, y));
                            }
                            else if (snapLine.SnapLine.Filter.Contains("Right"))
                            {
                                int firstX = snapLine.Bounds.X + snapLine.SnapLine.Offset;
                                int secondX = snapLine.Bounds.Right;
                                line = new Line(new Point(firstX, y), new Point(secondX, y));
                            }
                        }
                        else
                        {
                            int x = snapLine.Bounds.X + snapLine.SnapLine.Offset;
                            // The guide spans both elements: dragged top 50 and bottom 80 with the
                            // other element at 10 to 40 gives a line from y=10 to y=80.
                            int firstY = (bounds.Top < snapLine.Bounds.Top ? bounds.Top : snapLine.Bounds.Top);
                            int secondY = (bounds.Bottom < snapLine.Bounds.Bottom ? snapLine.Bounds.Bottom : bounds.Bottom);
                            line = new Line(new Point(x, firstY), new Point(x, secondY));
                        }
                    }
                }
                else if (snapLine.SnapLine.IsHorizontal)
                {
                    if (GetSmallerDistance(snapLine, bounds, true, true, true) == 0)
                    {
                        if (IsSnapLinePadding(snapLine.SnapLine))
                        {
                            // Same as the vertical case turned sideways: the padding segment sits
                            // at the horizontal middle of the dragged element.
                            int x = bounds.Left + bounds.Width / 2;
                            if (snapLine.SnapLine.Filter.Contains("Top"))
                            {
                                int firstY = snapLine.Bounds.Y;
                                int secondY = snapLine.Bounds.Y + snapLine.SnapLine.Offset;
                                line = new Line(new Point(x, firstY), new Point(x, secondY));
                            }
                            else if (snapLine.SnapLine.Filter.Contains("Bottom"))
                            {
                                int firstY = snapLine.Bounds.Y + snapLine.SnapLine.Offset;
                                int secondY = snapLine.Bounds.Bottom;
                                line = new Line(new Point(x, firstY), new Point(x, secondY));
                            }
                        }
                        else
                        {
                            int y = snapLine.Bounds.Y + snapLine.SnapLine.Offset;
                            int firstX = (bounds.Left < snapLine.Bounds.Left ? bounds.Left : snapLine.Bounds.Left);
                            int secondX = (bounds.Right < snapLine.Bounds.Right ? snapLine.Bounds.Right : bounds.Right);
                            line = new Line(new Point(firstX, y), new Point(secondX, y));
                        }
                    }
                }

                if (line != null)
                {
                    // Moves the segment from container coordinates into the adorner window, where
                    // gr draws.
                    line.Offset(m_containerOffset);
                    lines.Add(line);
                }
            }


            // The stale area is the union of last call's segments minus this call's segments, so
            // only guides that disappeared are repainted and the new ones are not erased.
            Region clippingRegion = null;
            try
            {
                if (m_lastLines != null)
                {
                    foreach (Line line in m_lastLines)
                    {
                        if (clippingRegion == null)
                            clippingRegion = new Region(line.ToRectangle());
                        else
                            clippingRegion.Union(line.ToRectangle());
                    }
                }

                foreach (Line line in lines)
                {
                    gr.DrawLine(m_linePen, line.P1, line.P2);

                    if (clippingRegion != null)
                    {
                        clippingRegion.Exclude(line.ToRectangle());
                    }
                }

                if (clippingRegion != null)
                {
                    m_behaviorService.Invalidate(clippingRegion);
                }
            }
            finally
            {
                // The region is disposed in finally so it is released even if drawing or
                // invalidation throws.
                if (clippingRegion != null)
                {
                    clippingRegion.Dispose();
                }
                clippingRegion = null;
            }

            // Stored so the next call can erase any of these that no longer apply.
            m_lastLines = lines;
        }

        /// <summary>
        /// Signed distance from an edge of bounds to the line location (supplier X or Y plus
        /// Offset); positive means the edge lies past the line. Start and end edges are tried as
        /// the flags allow and the smaller absolute value wins, the end edge on a tie. Left 20,
        /// Right 70 and a line at 68 give -48 and 2, so 2 is returned. For horizontal lines the two
        /// resize flags mean top and bottom. Returns int.MaxValue when no edge applies.
        /// </summary>
        private int GetSmallerDistance(SnapLineBounds snapLine, Rectangle bounds, bool bMove, bool bLeftResize, bool bRightResize)
        {
            int distance = int.MaxValue;
            int snapLoc = (snapLine.SnapLine.IsVertical ? snapLine.Bounds.X : snapLine.Bounds.Y) + snapLine.SnapLine.Offset;

            int borderStart = (snapLine.SnapLine.IsVertical ? bounds.Left : bounds.Top);
            int borderEnd = (snapLine.SnapLine.IsVertical ? bounds.Right : bounds.Bottom);

            // Padding lines count only when supplied by the dragged element's parent.
            if (!IsSnapLinePadding(snapLine.SnapLine) || IsSnapLineChild(snapLine))
            {
                if (bMove || bLeftResize)
                {
                    distance = borderStart - snapLoc;
                }

                if (bMove || bRightResize)
                {
                    int distanceResize = borderEnd - snapLoc;
                    distance = Math.Abs(distance) < Math.Abs(distanceResize) ? distance : distanceResize;
                }
            }

            return distance;
        }

        /// <summary>
        /// Decides whether an element may supply snap lines: it must share the dragged element's
        /// container and be neither the dragged component nor another dragged one. When both are
        /// templates, their nearest non-template ancestors must match. A dragged template otherwise
        /// takes lines only from its own parent. A non-template dragged element takes lines only
        /// from non-template elements accepted by IsParented.
        /// </summary>
        private bool IsChildElement(UIElementDesigner designer, IList dragComponents)
        {
            if (m_dragComponentDesigner != null && designer != null && dragComponents != null &&
                m_dragComponentDesigner.ElementContainer == designer.ElementContainer &&
                m_dragComponentDesigner.Component != designer.Component && !dragComponents.Contains(designer.Component))
            {
                if (m_dragComponentDesigner.IsTemplate)
                {
                    if (designer.IsTemplate)
                    {
                        UIElementDesigner elementTemplateParentStart = m_dragComponentDesigner;
                        while (elementTemplateParentStart != null && elementTemplateParentStart.IsTemplate)
                        {
                            elementTemplateParentStart = m_host.GetDesigner(elementTemplateParentStart.ParentElement) as UIElementDesigner;
                        }
                        UIElementDesigner elementTemplateParentEnd = designer;
                        while (elementTemplateParentEnd != null && elementTemplateParentEnd.IsTemplate)
                        {
                            elementTemplateParentEnd = m_host.GetDesigner(elementTemplateParentEnd.ParentElement) as UIElementDesigner;
                        }

                        return elementTemplateParentStart == elementTemplateParentEnd;
                    }
                    else
                    {
                        return m_dragComponentDesigner.ParentElement == designer.Component;
                    }
                }
                else
                {
                    return (!designer.IsTemplate && IsParented(m_dragComponentDesigner, designer));
                }
            }

            return false;
        }

        /// <summary>
        /// Walks up from designer. It returns true when an element on the chain is the dragged
        /// element's parent or shares its parent. It returns false when the walk reaches a child of
        /// the dragged element, and also when the chain ends.
        /// </summary>
        private bool IsParented(UIElementDesigner dragComponentDesigner, UIElementDesigner designer)
        {
            if (dragComponentDesigner == null || designer == null)
            {
                return false;
            }

            while (designer != null)
            {
                // Taken before the checks; it is null without a host or a ParentElement, which
                // ends the walk after this level.
                UIElementDesigner parentDesigner = (m_host != null && designer.ParentElement != null ?
                    m_host.GetDesigner(designer.ParentElement) as UIElementDesigner : null);

                if (dragComponentDesigner.ParentElement == designer.Component)
                {
                    return true;
                }
                else if (dragComponentDesigner.Component == designer.ParentElement)
                {
                    return false;
                }
                else if (dragComponentDesigner.ParentElement == designer.ParentElement)
                {
                    return true;
                }

                designer = parentDesigner;
            }

            return false;
        }

        /// <summary>
        /// A snap line counts as padding when its Filter starts with "Padding"; a null Filter does
        /// not count.
        /// </summary>
        private bool IsSnapLinePadding(SnapLine snapLine)
        {
            if (snapLine != null && snapLine.Filter != null && snapLine.Filter.StartsWith("Padding"))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// True when the line's supplying component is the dragged element's parent, so the
        /// parent's padding applies to its children.
        /// </summary>
        private bool IsSnapLineChild(SnapLineBounds snapLine)
        {
            if (m_dragComponentDesigner != null && m_dragComponentDesigner.ParentElement == snapLine.Component)
            {
                return true;
            }

            return false;
        }
    }
}

/*
 * Holds one pointer sample (a position, a tick-count timestamp and whether the button was down);
 * Empty is the origin with time zero and the button up.
 */
using System;

namespace Renvaren.UIElements.Internals
{
    internal struct TouchInfo
    {
        public static readonly TouchInfo Empty = new TouchInfo(0, 0);

        public int X;

        public int Y;

        public uint time;

        public bool bMouseDown;

        public TouchInfo(int x, int y)
        {
            this.X = x;
            this.Y = y;
            this.time = 0u;
            this.bMouseDown = false;
        }

        public void Set(int x, int y, bool mouseDown)
        {
            this.X = x;
            this.Y = y;
            // The timestamp is the current Environment.TickCount cast to uint; the other overload
            // stores a time supplied by the caller.
            this.time = (uint)Environment.TickCount;
            this.bMouseDown = mouseDown;
        }

        public void Set(int x, int y, uint t, bool mouseDown)
        {
            this.X = x;
            this.Y = y;
            this.time = t;
            this.bMouseDown = mouseDown;
        }
    }
}

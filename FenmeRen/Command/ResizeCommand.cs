/*
 * Records a drag of one handle of a shape: Execute moves the handle to the new point, and
 * UnExecute moves it back to the old one. MoveHandleTo places the edge absolutely, so the two
 * points are enough. The command is made before the box is normalized: a box dragged past its
 * opposite edge is flipped then, and UnExecute moves the handle that stands where the dragged one
 * ended.
 */
using System;
using System.Drawing;

namespace FenmeRen.Command
{
    public class ResizeCommand : ICommand
    {
        private readonly GraphicShape _resized;
        private readonly PointF _old;
        private readonly PointF _new;
        private readonly int _handle;
        private readonly PointF _end;

        public ResizeCommand(GraphicShape resized, PointF old, PointF newP, int handle)
        {
            _resized = resized;
            _old = old;
            _new = newP;
            _handle = handle;
            _end = resized.GetHandle(handle);
        }

        public void Execute()
        {
            _resized.MoveHandleTo(_new, _handle);
            _resized.Normalize();
        }

        public void UnExecute()
        {
            int handle = _handle;
            for (int h = 1; h <= _resized.HandleCount; h++)
                if (DistanceToEnd(_resized.GetHandle(h)) < DistanceToEnd(_resized.GetHandle(handle)))
                    handle = h;
            _resized.MoveHandleTo(_old, handle);
            _resized.Normalize();
        }

        private float DistanceToEnd(PointF point)
        {
            return Math.Abs(point.X - _end.X) + Math.Abs(point.Y - _end.Y);
        }
    }
}

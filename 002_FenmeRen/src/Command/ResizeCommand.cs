/*
 * Records a drag of one handle of a shape: Execute moves the handle to the new point, and
 * UnExecute moves it back to the old one. MoveHandleTo places the edge absolutely, so the two
 * points are enough.
 */
using System.Drawing;

namespace FenmeRen.Command
{
    public class ResizeCommand : ICommand
    {
        private readonly GraphicShape _resized;
        private readonly PointF _old;
        private readonly PointF _new;
        private readonly int _handle;

        public ResizeCommand(GraphicShape resized, PointF old, PointF newP, int handle)
        {
            _resized = resized;
            _old = old;
            _new = newP;
            _handle = handle;
        }

        public void Execute()
        {
            _resized.MoveHandleTo(_new, _handle);
            _resized.Normalize();
        }

        public void UnExecute()
        {
            _resized.MoveHandleTo(_old, _handle);
            _resized.Normalize();
        }
    }
}

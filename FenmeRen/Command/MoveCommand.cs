/*
 * Records a move of a group of items by one offset so it can be redone and undone: Execute shifts
 * every item by the offset, and UnExecute shifts them back by its negation. The item list is
 * copied, so later changes to the caller's list do not change which items move.
 */
using System.Drawing;
using System.Collections.Generic;

namespace FenmeRen.Command
{
    public class MoveCommand : ICommand
    {
        readonly List<GraphicShape> _graphicListMoved;
        PointF _deltaMoved;

        public MoveCommand(List<GraphicShape> itemsMoved, PointF delta)
        {
            _graphicListMoved = new List<GraphicShape>();
            _deltaMoved = new System.Drawing.PointF();
            _graphicListMoved.AddRange(itemsMoved);
            _deltaMoved = delta;
        }

        private MoveCommand()
        {
        }

        public void Execute()
        {
            for (int i = 0; i < _graphicListMoved.Count; i++)
            {
                _graphicListMoved[i].Move(_deltaMoved.X, _deltaMoved.Y);
            }
        }

        public void UnExecute()
        {
            for (int i = 0; i < _graphicListMoved.Count; i++)
            {
                _graphicListMoved[i].Move(-1f * _deltaMoved.X, -1f * _deltaMoved.Y);
            }
        }
    }
}

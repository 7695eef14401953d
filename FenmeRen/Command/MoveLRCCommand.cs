/*
 * Moves each item horizontally by its own amount, paired by index with the delta list, and undoes
 * by moving back the same amounts. Both lists are copied; delta needs at least as many entries as
 * there are items, or Execute throws ArgumentOutOfRangeException.
 */
using System.Collections.Generic;

namespace FenmeRen.Command
{
    public class MoveLRCCommand : ICommand
    {
        readonly List<GraphicShape> _graphicListMoved;
        List<float> _deltaMoved;

        public MoveLRCCommand(List<GraphicShape> itemsMoved, List<float> delta)
        {
            _graphicListMoved = new List<GraphicShape>();
            _deltaMoved = new List<float>();
            _graphicListMoved.AddRange(itemsMoved);
            _deltaMoved.AddRange(delta);
        }

        private MoveLRCCommand()
        {
        }

        public void Execute()
        {
            for (int i = 0; i < _graphicListMoved.Count; i++)
            {
                _graphicListMoved[i].Move(_deltaMoved[i], 0f);
            }
        }

        public void UnExecute()
        {
            for (int i = 0; i < _graphicListMoved.Count; i++)
            {
                _graphicListMoved[i].Move(-1f * _deltaMoved[i], 0f);
            }
        }
    }
}

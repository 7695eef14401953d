/*
 * Removes a set of items from a live item list and puts them back on undo. The constructor keeps
 * the caller's list itself but copies the items to cut. Undo appends them at the end, so they
 * return at the top of the list rather than at their old positions.
 */
using System.Collections.Generic;

namespace FenmeRen.Command
{
    public class CutCommand : ICommand
    {
        private readonly List<GraphicShape> _graphicsList;
        private readonly List<GraphicShape> _itemsToBeCut;

        public CutCommand(List<GraphicShape> graphicsList, List<GraphicShape> inMemory)
        {
            _graphicsList = graphicsList;
            _itemsToBeCut = new List<GraphicShape>();
            _itemsToBeCut.AddRange(inMemory);
        }

        public CutCommand()
        {
            
        }

        public void Execute()
        {
            // Walking from the end keeps RemoveAt from shifting items not yet checked.
            for (int i = _graphicsList.Count - 1; i >= 0; i--)
            {
                if (_itemsToBeCut.Contains(_graphicsList[i]))
                {
                    _graphicsList.RemoveAt(i);
                }
            }
        }

        public void UnExecute()
        {
            for (int i = 0; i < _itemsToBeCut.Count; i++)
            {
                _graphicsList.Add(_itemsToBeCut[i]);
            }
        }
    }
}

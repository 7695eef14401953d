/*
 * Records a shape added at the front of the list: UnExecute removes it, and Execute puts it back
 * at the front, where it was created.
 */
using System.Collections.Generic;

namespace FenmeRen.Command
{
    public class CreateCommand : ICommand
    {
        private readonly GraphicShape _created;
        private readonly List<GraphicShape> _graphicsList;

        public CreateCommand(GraphicShape created, List<GraphicShape> graphicsList)
        {
            _created = created;
            _graphicsList = graphicsList;
        }

        public void Execute()
        {
            _graphicsList.Insert(0, _created);
        }

        public void UnExecute()
        {
            _graphicsList.Remove(_created);
        }
    }
}

/*
 * Inserts the given shapes at the front of the shared shape list as one undoable step, offsetting
 * each by (10, 10) and selecting it. UnExecute removes the same objects by reference.
 */
using System.Collections.Generic;

namespace FenmeRen.Command
{
	public class PasteCommand : ICommand
	{
		private readonly List<GraphicShape> _graphicsList;
		private readonly List<GraphicShape> _toBePasted;
 
		private PasteCommand()
		{
			
		}

        public PasteCommand(List<GraphicShape> graphicsList, List<GraphicShape> toBePasted)
		{
			_graphicsList = graphicsList;
			_toBePasted = toBePasted;
			foreach (GraphicShape item in _toBePasted)
				item.Move(10, 10);
		}

		public void Execute()
		{
            // Walking backwards while inserting at 0 leaves the pasted shapes at the front in
            // their original order.
            for (int i = _toBePasted.Count - 1; i >= 0; i--)
            {
                GraphicShape item = _toBePasted[i];
				item.Selected = true;
				_graphicsList.Insert(0, item);
			}
		}

		public void UnExecute()
        {
			for (int i = _toBePasted.Count - 1; i >= 0; i--) {
				_graphicsList.Remove(_toBePasted[i]);
			}
        }
    }
}

/*
 * Removes the shapes selected at construction from the shared shape list, recording each one's
 * index so UnExecute can reinsert them at their old positions.
 */
using System.Collections.Generic;
using System.Collections;

namespace FenmeRen.Command
{
    public class DeleteCommand : ICommand
    {
        private readonly List<GraphicShape> _graphicsList;
        private readonly ArrayList _graphicsListDeleted;
        private readonly List<GraphicShape> _selected;

        public DeleteCommand(List<GraphicShape> graphicsList)
        {
            _graphicsList =graphicsList;
            _graphicsListDeleted=new ArrayList();
            // The selection is captured here, so Execute removes these shapes even if the
            // selection changes later.
            _selected = graphicsList.FindAll(item => item.Selected);
        }
        private DeleteCommand()
        {
        }

        public void Execute()
        {
            // Walking backwards keeps lower indices valid after each RemoveAt; records end up
            // highest index first.
            for (int i = _graphicsList.Count - 1; i >= 0; i--)
            {
                if(_selected.Contains(_graphicsList[i]))
                {
                    State st;
                    st.Obj = _graphicsList[i];
                    st.Zorder = i;
                    _graphicsListDeleted.Add(st);
                    _graphicsList.RemoveAt(i);    
                }
            }
        }
        public void UnExecute()
        {
            // Reinserting from the lowest recorded index upward restores positions, e.g. deleting
            // 1 and 3 reinserts 1, then 3.
            for (int i =( _graphicsListDeleted.Count-1); i >=0; i--)
            {
                var state = ((State)_graphicsListDeleted[i]);
                try
                {
                    _graphicsList.Insert(state.Zorder, state.Obj);    
                }
                catch
                {
                }
            }
            _graphicsListDeleted.Clear();
        }
    }


}

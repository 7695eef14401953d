/*
 * Moves a chosen set of shapes to the end of a shared shape list, keeping their relative order,
 * and puts each one back at its recorded index on undo. Execute fills _zOrderBackup, and UnExecute
 * replays it in reverse and then clears it, so each undo pairs with the Execute before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace FenmeRen.Command
{
    /// <summary>
    /// SendToBackCommand.
    /// </summary>
    public class SendToBackCommand : ICommand
    {

        #region Members

        /// <summary>
        /// The caller's list, held by reference and reordered in place.
        /// </summary>
        private System.Collections.Generic.List<GraphicShape> _graphicsList;

        private List<GraphicShape> _objectsSentToBack;

        /// <summary>
        /// State entries, each a shape with its index before the move, kept in the order Execute
        /// removed them (highest index first).
        /// </summary>
        private ArrayList _zOrderBackup;
        #endregion

        private SendToBackCommand()
        {
        }

        /// <summary>
        /// SendToBackCommand. Constructor.
        /// </summary>
        public SendToBackCommand(System.Collections.Generic.List<GraphicShape> graphicsList, System.Collections.Generic.List<GraphicShape> shapesToSendToBack)
        {
            _objectsSentToBack = shapesToSendToBack;
            _graphicsList = graphicsList;
            _zOrderBackup = new ArrayList();
        }

        #region ICommand Members

        /// <summary>
        /// Execute.
        /// </summary>
        public void Execute()
        {
            int i;

            List<GraphicShape> tempList = new List<GraphicShape>();


            // Walks backward so that RemoveAt does not shift the indices still to be visited.
            // Example: [A,B,C,D] with B and D chosen records (D,3) and then (B,1), leaves [A,C],
            // and builds tempList [D,B].
            for (i = _graphicsList.Count - 1; i >= 0; i--)
            {
                if (_objectsSentToBack.Contains(_graphicsList[i]))
                {
                    State s;
                    s.Obj = _graphicsList[i];
                    s.Zorder = i;
                    _zOrderBackup.Add(s);
                    tempList.Add(_graphicsList[i]);
                    _graphicsList.RemoveAt(i);
                }
            }


            // tempList is in reverse list order, so adding it backward gives [A,C,B,D], with the
            // moved shapes in their original relative order.
            for (i = tempList.Count - 1; i >= 0; i--)
            {
                _graphicsList.Add(tempList[i]);
            }
        }

        /// <summary>
        /// UnExecute.
        /// </summary>
        public void UnExecute()
        {
            int i;
            // Restores in reverse removal order (lowest index first) so each Insert lands at the
            // index recorded for it.
            for (i = _zOrderBackup.Count - 1; i >= 0; i--)
            {
                State s = (State)_zOrderBackup[i];
                // Removing the shape first keeps it from appearing twice; Insert then puts it back
                // at its old index.
                _graphicsList.Remove(s.Obj);
                _graphicsList.Insert(s.Zorder, s.Obj);
            }
            _zOrderBackup.Clear();
        }

        #endregion
    }
}

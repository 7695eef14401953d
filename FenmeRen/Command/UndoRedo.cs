/*
 * Undo and redo stacks of edits. Every caller has already made its edit when it records it, so
 * AddCommand only pushes it, and a new edit empties the redo stack.
 */
using System.Collections.Generic;

namespace FenmeRen.Command
{
    public class UndoRedo
    {
        private readonly Stack<ICommand> _undoStack = new Stack<ICommand>();
        private readonly Stack<ICommand> _redoStack = new Stack<ICommand>();

        public void AddCommand(ICommand command)
        {
            _undoStack.Push(command);
            _redoStack.Clear();
        }

        public void Undo()
        {
            if (_undoStack.Count == 0) return;
            ICommand command = _undoStack.Pop();
            command.UnExecute();
            _redoStack.Push(command);
        }

        public void Redo()
        {
            if (_redoStack.Count == 0) return;
            ICommand command = _redoStack.Pop();
            command.Execute();
            _undoStack.Push(command);
        }

        public int GetUndoCount()
        {
            return _undoStack.Count;
        }

        public int GetRedoCount()
        {
            return _redoStack.Count;
        }
    }
}

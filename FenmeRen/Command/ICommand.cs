/*
 * Execute/UnExecute contract for undoable edits, plus a shape–z-order pair.
 */
namespace FenmeRen.Command
{
    public interface ICommand
    {
        void Execute();

        void UnExecute();
    }
    internal struct State
    {
        public GraphicShape Obj;
        public int Zorder;
    }
}

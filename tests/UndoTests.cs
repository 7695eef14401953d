/*
 * Checks the label's undo and redo for each kind of recorded edit, without a printer or temp
 * folder. NewLabel builds three unselected shapes, and Snapshot writes the type, position and size
 * of each in label order. AssertUndoRedo compares snapshots around the edit, one undo and one
 * redo. For a property changed in a PropertyGrid, the grid's item tree is flattened to find the
 * Width item that PropertyChanged records.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    public class UndoTests
    {
        private static QLabel NewLabel()
        {
            var label = new QLabel();
            label.Add(new QRectangle(10, 10));
            label.Add(new Ellipse(50, 20, 40, 30));
            label.Add(new RoundRect(120, 40, 60, 20));
            label.UnselectAll();
            return label;
        }

        private static string Snapshot(QLabel label)
        {
            // Every shape is cast to QRectangle for Width and Height, so a label holding any other
            // kind of shape makes this throw.
            return string.Join(";", label.qlabel.Select(s =>
                s.GetType().Name + "@" + s.X + "," + s.Y + " " + ((QRectangle)s).Width + "x" + ((QRectangle)s).Height));
        }

        /// <summary>
        /// Makes the edit, then checks that undo gives back the label before it and redo the label
        /// after it, with the selection changed in between as a user may.
        /// </summary>
        private static void AssertUndoRedo(QLabel label, Action edit)
        {
            string before = Snapshot(label);
            edit();
            string after = Snapshot(label);
            // An edit that changed nothing would make the undo and redo checks prove nothing, so
            // the snapshots must differ first.
            Assert.NotEqual(before, after);
            label.qUndo();
            Assert.Equal(before, Snapshot(label));
            label.SelectAll();
            label.qRedo();
            Assert.Equal(after, Snapshot(label));
            // After one redo nothing is left to redo, which shows the edit was recorded as a
            // single step.
            Assert.Equal(0, label.qRedoCount());
        }

        [Fact]
        public void EachRecordedEditIsUndoneAndRedone()
        {
            var label = new QLabel();
            // On an empty label, adding the first shape must be recorded as an edit too.
            AssertUndoRedo(label, () => label.Add(new QRectangle(10, 10)));

            label = NewLabel();
            AssertUndoRedo(label, () => { label[2].Selected = true; label.CutSelection(); });

            label = NewLabel();
            AssertUndoRedo(label, () => { label[1].Selected = true; label.CopySelection(); label.PasteSelection(); });

            label = NewLabel();
            AssertUndoRedo(label, () => { label[1].Selected = true; label.DeleteSelection(); });

            label = NewLabel();
            AssertUndoRedo(label, () =>
            {
                // The shapes are moved first, and the label is then given the same list and offset
                // (5, 7); the undo check depends on this pair alone.
                var moved = new List<GraphicShape> { label[0], label[2] };
                moved.ForEach(s => s.Move(5, 7));
                label.Move(moved, new PointF(5, 7));
            });

            label = NewLabel();
            AssertUndoRedo(label, () => { label.SelectAll(); label.MoveSelectionToCenter(400); });

            label = NewLabel();
            AssertUndoRedo(label, () => { label[0].Selected = label[1].Selected = true; label.MoveSelectionToBack(); });

            label = NewLabel();
            AssertUndoRedo(label, () =>
            {
                GraphicShape shape = label[1];
                // Handle 5 is dragged by (30, 12) and the shape normalized; ResizeCommand gets the
                // handle's old and new point.
                PointF old = shape.GetHandle(5);
                var now = new PointF(old.X + 30, old.Y + 12);
                shape.MoveHandleTo(now, 5);
                shape.Normalize();
                label.ResizeCommand(shape, old, now, 5);
            });
        }

        [Fact]
        public void PropertyChangedThroughTheGridIsUndoneAndRedone()
        {
            var label = NewLabel();
            label[1].Selected = true;
            using (var grid = new PropertyGrid())
            {
                grid.SelectedObject = label[1];
                GridItem root = grid.SelectedGridItem;
                // SelectedGridItem may be any item, so the walk climbs to the root and Flatten
                // then searches every item below it.
                while (root.Parent != null)
                    root = root.Parent;
                GridItem width = Flatten(root).First(item => item.PropertyDescriptor != null && item.PropertyDescriptor.Name == "Width");
                AssertUndoRedo(label, () =>
                {
                    // The old value is taken before Width is set on the shape itself, and
                    // PropertyChanged gets the grid item together with that old value.
                    object old = width.Value;
                    ((Ellipse)label[1]).Width = 77f;
                    label.PropertyChanged(width, old);
                });
            }
        }

        private static IEnumerable<GridItem> Flatten(GridItem item)
        {
            yield return item;
            foreach (GridItem child in item.GridItems)
                foreach (GridItem inner in Flatten(child))
                    yield return inner;
        }
    }
}

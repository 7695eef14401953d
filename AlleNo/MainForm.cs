/*
 * The main window: a canvas the size of the label, a property grid and the menus that drive the
 * FenmeRen SDK. The label itself, undo, printing and files all live in the SDK; this window only
 * turns mouse, keys and menu clicks into its calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using FenmeRen;
using Microsoft.VisualBasic;

[assembly: InternalsVisibleTo("AlleNo.Tests")]

namespace AlleNo
{
    /// <summary>
    /// The canvas handlers run a small drag state machine (drag, start, last) that moves shapes
    /// live while the button is down and passes the whole gesture to the label once on mouse up.
    /// The grid edits whatever ShowSelection or ShowInGrid last put in it, and gridShowsShapes
    /// tells GridValueChanged which of the two it was.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// None is plain hovering, with cursor feedback only; Move drags every selected shape;
        /// Handle drags one handle of resized; Band is a selection rectangle running from start to
        /// last.
        /// </summary>
        private enum Drag { None, Move, Handle, Band }

        /// <summary>
        /// File dialog filters, as description|pattern pairs; AskFile assigns one to each dialog it
        /// shows.
        /// </summary>
        private const string Labels = "Labels (*.xml)|*.xml|All files|*.*";
        private const string Commands = "Command files (*.txt;*.prn)|*.txt;*.prn|All files|*.*";
        private const string Images = "Images|*.bmp;*.png;*.jpg;*.gif|All files|*.*";

        /// <summary>
        /// A PictureBox (double-buffered) that takes the focus, so that keys leave the grid when it
        /// is clicked.
        /// </summary>
        private class Canvas : PictureBox
        {
            public Canvas()
            {
                // A PictureBox cannot take the focus by default. With this style and TabStop,
                // Focus() can move the focus off the grid, and ProcessCmdKey only handles
                // shortcuts while the grid does not contain the focus.
                SetStyle(ControlStyles.Selectable, true);
                TabStop = true;
            }
        }

        /// <summary>
        /// The job being shown and edited; Label and every SDK call go through it. Assign it
        /// through UseJob only, so that the static PrintJob fields follow it.
        /// </summary>
        internal PrintJob job;
        internal readonly PictureBox canvas = new Canvas();
        internal readonly PropertyGrid grid = new PropertyGrid();
        internal readonly MenuStrip menu = new MenuStrip();
        /// <summary>Shows a message; tests replace it to collect messages instead.</summary>
        internal Action<string> Say = text => MessageBox.Show(text, "AlleNo");

        /// <summary>
        /// Shortcut key to menu action, filled by Item and read by HandleKey. A second Item with
        /// the same key replaces the first one's action.
        /// </summary>
        private readonly Dictionary<Keys, Action> keys = new Dictionary<Keys, Action>();
        /// <summary>
        /// True while the grid shows the selected shapes rather than a data source, a job or its
        /// setup. Only a shape edit is passed to Label.PropertyChanged.
        /// </summary>
        private bool gridShowsShapes;
        /// <summary>
        /// The value the grid's selected row had before an edit; GridValueChanged uses it when the
        /// event's old value cannot be trusted.
        /// </summary>
        private object selectedValue;
        private Drag drag;
        /// <summary>
        /// Canvas pixels: start is where the button went down, and last is the latest mouse
        /// position. Moves apply the step from last, and mouse up uses the total from start.
        /// </summary>
        private Point start, last;
        /// <summary>
        /// The shape whose handle is dragged, the handle's number (always above 0), and where that
        /// handle stood when the drag began.
        /// </summary>
        private GraphicShape resized;
        private int handle;
        private PointF handleStart;
        /// <summary>
        /// Where the Insert menu places new shapes; a click on an empty part of the canvas sets it.
        /// </summary>
        private PointF insertAt = new PointF(10, 10);

        /// <summary>
        /// Docking is laid out from the last added control back, so the menu takes the top first,
        /// the grid the right edge, and the scroll panel fills what is left. UseJob comes last
        /// because job stays null until then, and ShowSelection and Label read it.
        /// </summary>
        public MainForm()
        {
            Text = "AlleNo";
            ClientSize = new Size(1000, 700);
            canvas.Location = new Point(10, 10);
            canvas.BackColor = Color.White;
            canvas.Paint += (s, e) => PaintLabel(e.Graphics);
            canvas.MouseDown += CanvasMouseDown;
            canvas.MouseMove += CanvasMouseMove;
            canvas.MouseUp += CanvasMouseUp;
            var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
            scroll.Controls.Add(canvas);
            grid.Dock = DockStyle.Right;
            grid.Width = 320;
            grid.PropertyValueChanged += GridValueChanged;
            grid.SelectedGridItemChanged += (s, e) => KeepSelectedValue();
            BuildMenus();
            Controls.Add(scroll);
            Controls.Add(grid);
            Controls.Add(menu);
            MainMenuStrip = menu;
            ActiveControl = canvas;
            UseJob(new PrintJob());
        }

        private void BuildMenus()
        {
            ToolStripMenuItem m = AddMenu("&File");
            Item(m, "&New", NewLabel, Keys.Control | Keys.N);
            Item(m, "&Open...", () => AskFile(new OpenFileDialog(), Labels, OpenFile), Keys.Control | Keys.O);
            // SaveFile returns a bool, so it is wrapped in a lambda to fit Action<string>.
            Item(m, "&Save...", () => AskFile(new SaveFileDialog(), Labels, file => SaveFile(file)), Keys.Control | Keys.S);
            Item(m, "&Import command file...", () => AskFile(new OpenFileDialog(), Commands, ImportCommands));
            Item(m, "&Export command file...", () => AskFile(new SaveFileDialog(), Commands, ExportCommands));
            Item(m, "E&xit", Close);

            m = AddMenu("&Edit");
            Item(m, "&Undo", () => Done(Label.qUndo), Keys.Control | Keys.Z);
            Item(m, "&Redo", () => Done(Label.qRedo), Keys.Control | Keys.Y);
            Item(m, "Cu&t", () => Done(Label.CutSelection), Keys.Control | Keys.X);
            Item(m, "&Copy", () => Label.CopySelection(), Keys.Control | Keys.C);
            Item(m, "&Paste", () => Done(Label.PasteSelection), Keys.Control | Keys.V);
            Item(m, "&Delete", () => Done(() => Label.DeleteSelection()), Keys.Delete);
            Item(m, "Select &all", () => Done(Label.SelectAll), Keys.Control | Keys.A);

            m = AddMenu("&Insert");
            Item(m, "&Text", () => Insert(new Text(insertAt.X, insertAt.Y)));
            Item(m, "&Windows-font text", () => Insert(new WindowText(insertAt.X, insertAt.Y)));
            Item(m, "&Barcode", () => Insert(new BarCode(insertAt.X, insertAt.Y)));
            Item(m, "&GS1 DataBar", () => Insert(new GS1DataBar(insertAt.X, insertAt.Y)));
            Item(m, "&QR Code", () => Insert(new QRCode(insertAt.X, insertAt.Y)));
            Item(m, "&Data Matrix", () => Insert(new DataMatrix(insertAt.X, insertAt.Y)));
            Item(m, "&PDF417", () => Insert(new Pdf417(insertAt.X, insertAt.Y)));
            Item(m, "&MicroPDF417", () => Insert(new MicroPdf417(insertAt.X, insertAt.Y)));
            Item(m, "A&ztec", () => Insert(new Aztec(insertAt.X, insertAt.Y)));
            Item(m, "Ma&xiCode", () => Insert(new MaxiCode(insertAt.X, insertAt.Y)));
            Item(m, "&Image...", () => AskFile(new OpenFileDialog(), Images, InsertImage));
            Item(m, "&Line", () => Insert(new Line(insertAt.X, insertAt.Y, 100, 4)));
            Item(m, "&Oblique line", () => Insert(new ObliqueLine(insertAt.X, insertAt.Y, 100, 60)));
            Item(m, "&Rectangle", () => Insert(new QRectangle(insertAt.X, insertAt.Y)));
            Item(m, "&Ellipse", () => Insert(new Ellipse(insertAt.X, insertAt.Y, 100, 60)));
            Item(m, "Rou&nded rectangle", () => Insert(new RoundRect(insertAt.X, insertAt.Y, 100, 60)));

            m = AddMenu("&Arrange");
            Item(m, "Bring to &front", () => Done(() => Label.MoveSelectionToFront()));
            Item(m, "Send to &back", () => Done(() => Label.MoveSelectionToBack()));
            Item(m, "Align &left", () => Done(() => Label.MoveSelectionToLeft()));
            // Centring and right alignment need the label's width in dots, taken from the current
            // job's setup.
            Item(m, "Align &centre", () => Done(() => Label.MoveSelectionToCenter(job.Setup._WidthInPixel)));
            Item(m, "Align &right", () => Done(() => Label.MoveSelectionToRight(job.Setup._WidthInPixel)));

            m = AddMenu("&Data");
            Item(m, "Data &source", () => ShowInGrid(Label));
            Item(m, "&Load data source", LoadData);

            m = AddMenu("&Printer");
            Item(m, "Printer &settings", () => ShowInGrid(job));
            Item(m, "&Label setup", () => ShowInGrid(job.Setup));
            Item(m, "La&yout", () => ShowInGrid(job.Setup.Layout));
            Item(m, "&Print", Print, Keys.Control | Keys.P);
            Item(m, "Print &records...", () =>
                Ask("Records: A for all, F for the first, or a list such as 0,2-5", "A", PrintRecords));
            Item(m, "Re&call format...", () => Ask("Name of the format stored in the printer", "", RecallFormat));
            Item(m, "Send &command...", () => Ask("Command to send", "", SendCommand));
            // Two questions in a row: the image is downloaded only if a file is chosen and a
            // non-empty name is given.
            Item(m, "Download &image...", () => AskFile(new OpenFileDialog(), Images, file =>
                Ask("Name to store the image under", "LOGO", id => DownloadImage(file, id))));
            Item(m, "Download &text as image...", AskDownloadText);
        }

        private ToolStripMenuItem AddMenu(string text)
        {
            var m = new ToolStripMenuItem(text);
            menu.Items.Add(m);
            return m;
        }

        /// <summary>
        /// Adds a menu item. Its key is handled in ProcessCmdKey, not as a menu shortcut, so that
        /// the same keys still edit text inside the property grid.
        /// </summary>
        private void Item(ToolStripMenuItem m, string text, Action click, Keys key = Keys.None)
        {
            // The menu click and the key in the keys map call the same action.
            var item = new ToolStripMenuItem(text, null, (s, e) => click());
            if (key != Keys.None)
            {
                keys[key] = click;
                // Only the display text is set, not ShortcutKeys, so the menu never takes the key
                // itself. For example, Keys.Control | Keys.Z is shown as its converted text.
                item.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(key);
            }
            m.DropDownItems.Add(item);
        }

        /// <summary>Finds a menu item by the menu's and the item's text, without the ampersands.</summary>
        internal ToolStripMenuItem MenuItem(string menuText, string itemText)
        {
            // The ampersands are removed on both levels, so "&Edit"/"&Undo" is found as
            // "Edit"/"Undo". The first match wins. The cast holds because Item adds only
            // ToolStripMenuItem entries.
            foreach (ToolStripMenuItem m in menu.Items)
                if (m.Text.Replace("&", "") == menuText)
                    foreach (ToolStripItem item in m.DropDownItems)
                        if (item.Text.Replace("&", "") == itemText)
                            return (ToolStripMenuItem)item;
            return null;
        }

        /// <summary>
        /// It reads job each time, so it always follows the current job after UseJob.
        /// </summary>
        internal QLabel Label
        {
            get { return job.Label; }
        }

        /// <summary>
        /// Makes the job the one shown and edited, and the one the shapes' preview reads.
        /// </summary>
        internal void UseJob(PrintJob printJob)
        {
            job = printJob;
            // Static, shared state: the shapes draw their preview from these two fields. Call
            // UseJob again whenever the label or its DPI may have changed.
            PrintJob.gQLabel = job.Label;
            PrintJob.Dpi = job.Setup.Dpi;
            ShowSelection();
            UpdateCanvas();
        }

        private void UpdateCanvas()
        {
            // A setup with a zero or negative size still gives a 1 by 1 canvas.
            canvas.Size = new Size(Math.Max(job.Setup._WidthInPixel, 1), Math.Max(job.Setup._HeightInPixel, 1));
            canvas.Invalidate();
        }

        /// <summary>
        /// Repaints after an edit, shows the selection that follows from it in the grid and gives
        /// the keys back to the canvas.
        /// </summary>
        private void Done(Action edit)
        {
            // The edit runs first. The grid then shows the selection that results from it, the
            // canvas repaints, and the focus goes back to the canvas so the next keys reach
            // HandleKey.
            edit();
            ShowSelection();
            canvas.Invalidate();
            canvas.Focus();
        }

        private void ShowSelection()
        {
            // The flag is set before SelectedObjects, whose change moves the grid's selected row.
            // An empty selection leaves the grid empty.
            gridShowsShapes = true;
            grid.SelectedObjects = Label.GetAllSelected().ToArray();
            KeepSelectedValue();
        }

        private void ShowInGrid(object item)
        {
            // Objects shown this way are edited directly; GridValueChanged records no undo step
            // for them.
            gridShowsShapes = false;
            grid.SelectedObject = item;
        }

        /// <summary>
        /// Keeps the value of the grid's selected row: Mono's PropertyGrid reports the new value as
        /// the old one, so the undo record takes the value kept from before the edit instead.
        /// </summary>
        private void KeepSelectedValue()
        {
            // Runs whenever the grid's selected row changes and after each edit, so it holds the
            // value from before the next edit.
            selectedValue = grid.SelectedGridItem == null ? null : grid.SelectedGridItem.Value;
        }

        internal void GridValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // If the event reports the new value as the old one, the kept value is used. For
            // example, X changed from 10 to 25 with OldValue 25 gives oldValue 10. The static
            // Equals also handles null values.
            object oldValue = Equals(e.OldValue, e.ChangedItem.Value) ? selectedValue : e.OldValue;
            if (gridShowsShapes)
                Label.PropertyChanged(e.ChangedItem, oldValue);
            // The new value becomes the baseline for a further edit of the same row.
            KeepSelectedValue();
            // A grid edit may change the job's setup, so the DPI and the canvas size are refreshed
            // after every edit, whatever is shown.
            PrintJob.Dpi = job.Setup.Dpi;
            UpdateCanvas();
        }

        private void Check(bool ok, string what)
        {
            if (!ok)
                Say(what + " failed.");
        }

        private void Ask(string prompt, string answer, Action<string> then)
        {
            // Interaction.InputBox returns an empty string on Cancel, so cancelling and entering
            // nothing both skip then.
            answer = Interaction.InputBox(prompt, "AlleNo", answer);
            if (answer != "")
                then(answer);
        }

        private void AskFile(FileDialog dialog, string filter, Action<string> then)
        {
            // The dialog is disposed after then has run; FileName is read before that.
            using (dialog)
            {
                dialog.Filter = filter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    then(dialog.FileName);
            }
        }

        #region Canvas

        internal void PaintLabel(Graphics g)
        {
            g.Clear(Color.White);
            Label.Draw(g);
            // During a band drag the dashed rectangle is drawn over the label, at the normalised
            // Band rectangle.
            if (drag == Drag.Band)
                using (var pen = new Pen(Color.Blue) { DashStyle = DashStyle.Dash })
                    g.DrawRectangle(pen, Band());
        }

        private Rectangle Band()
        {
            // Normalises a drag in any direction. Start (50,40) and last (20,70) give left 20, top
            // 40, right 50 and bottom 70.
            return Rectangle.FromLTRB(Math.Min(start.X, last.X), Math.Min(start.Y, last.Y),
                                      Math.Max(start.X, last.X), Math.Max(start.Y, last.Y));
        }

        /// <summary>The topmost shape under the point: index 0 is drawn on top.</summary>
        private GraphicShape ShapeAt(Point p)
        {
            // Index 0 is drawn on top, so scanning upward returns the topmost shape hit. A HitTest
            // result of 0 or more counts as a hit.
            for (int i = 0; i < Label.Count; i++)
                if (Label[i].HitTest(p) >= 0)
                    return Label[i];
            return null;
        }

        internal void CanvasMouseDown(object sender, MouseEventArgs e)
        {
            canvas.Focus();
            start = last = e.Location;
            // Handles of selected shapes are checked before any body. A handle lying over another
            // shape still starts a resize, and a result above 0 names the handle.
            foreach (GraphicShape shape in Label.GetAllSelected())
            {
                int h = shape.HitTest(e.Location);
                if (h > 0)
                {
                    resized = shape;
                    handle = h;
                    handleStart = shape.GetHandle(h);
                    drag = Drag.Handle;
                    return;
                }
            }
            GraphicShape hit = ShapeAt(e.Location);
            // With Ctrl held, the click adds to the selection instead of replacing it.
            bool add = (ModifierKeys & Keys.Control) != 0;
            if (hit == null)
            {
                if (!add)
                    Label.UnselectAll();
                insertAt = e.Location;
                drag = Drag.Band;
            }
            else
            {
                // Clicking an already selected shape without Ctrl keeps the whole selection, so
                // several shapes can be dragged together.
                if (!add && !hit.Selected)
                    Label.UnselectAll();
                hit.Selected = true;
                drag = Drag.Move;
            }
            // An empty edit, run only to refresh the grid, repaint and take the focus.
            Done(() => { });
        }

        internal void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            switch (drag)
            {
                // With no button down the move only sets the cursor; the early return also leaves
                // last unchanged.
                case Drag.None:
                    canvas.Cursor = CursorAt(e.Location);
                    return;
                case Drag.Move:
                    // Each event moves by the step since the previous one, and the steps add up to
                    // the total from start. Start (10,10), then (13,10) and (15,12), gives steps
                    // (3,0) and (2,2), for a total of (5,2).
                    foreach (GraphicShape shape in Label.GetAllSelected())
                        shape.Move(e.X - last.X, e.Y - last.Y);
                    break;
                case Drag.Handle:
                    // The handle is placed at the absolute mouse position, not moved by a step.
                    resized.MoveHandleTo(e.Location, handle);
                    break;
            }
            // Updated in the Band case too, so the rectangle follows the mouse.
            last = e.Location;
            canvas.Invalidate();
        }

        private Cursor CursorAt(Point p)
        {
            foreach (GraphicShape shape in Label.GetAllSelected())
            {
                int h = shape.HitTest(p);
                if (h > 0)
                    return shape.GetHandleCursor(h);
            }
            return ShapeAt(p) == null ? Cursors.Default : Cursors.SizeAll;
        }

        internal void CanvasMouseUp(object sender, MouseEventArgs e)
        {
            // Applies the final mouse position before the gesture is passed to the label.
            CanvasMouseMove(sender, e);
            switch (drag)
            {
                case Drag.Move:
                    // A click without movement passes no move, resize or rectangle selection to
                    // the label.
                    if (last != start)
                        Label.Move(Label.GetAllSelected(), new PointF(last.X - start.X, last.Y - start.Y));
                    break;
                case Drag.Handle:
                    if (last != start)
                        Label.ResizeCommand(resized, handleStart, last, handle);
                    resized.Normalize();
                    break;
                case Drag.Band:
                    if (last != start)
                        Label.SelectInRectangle(Band());
                    break;
            }
            // Reset before Done so the repaint no longer draws the band.
            drag = Drag.None;
            Done(() => { });
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // While the grid contains the focus, every key goes on to the grid, so Ctrl+C or
            // Delete edit its text instead of the label.
            if (!grid.ContainsFocus && HandleKey(keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>Arrow keys nudge the selection by one dot; other keys are the menus' shortcuts.</summary>
        internal bool HandleKey(Keys key)
        {
            Action action;
            switch (key)
            {
                // Arrow moves are edits and go through Done. Menu shortcuts run their own action,
                // which calls Done itself where needed.
                case Keys.Left: action = () => Label.MoveSelectionOffset(-1, 0); break;
                case Keys.Right: action = () => Label.MoveSelectionOffset(1, 0); break;
                case Keys.Up: action = () => Label.MoveSelectionOffset(0, -1); break;
                case Keys.Down: action = () => Label.MoveSelectionOffset(0, 1); break;
                default:
                    if (!keys.TryGetValue(key, out action))
                        return false;
                    action();
                    return true;
            }
            Done(action);
            return true;
        }

        #endregion

        #region Commands

        internal void Insert(GraphicShape shape)
        {
            // The label's selection is cleared and only the new shape is selected, so the grid
            // shows the new shape alone after Done.
            Label.UnselectAll();
            shape.Selected = true;
            Done(() => Label.Add(shape));
        }

        internal void InsertImage(string fileName)
        {
            var image = new FenmeRen.Image(insertAt.X, insertAt.Y);
            image.FileName = fileName;
            // A new image keeps its first 100 x 100 box when the file is loaded; give it the
            // file's own size.
            image.BoundRect = new RectangleF(image.X, image.Y, image.Size.Width, image.Size.Height);
            Insert(image);
        }

        internal void NewLabel()
        {
            UseJob(new PrintJob());
        }

        internal void OpenFile(string fileName)
        {
            // A load that returns null keeps the current job.
            PrintJob loaded = QLabelTools.XMLLoad(fileName);
            if (loaded != null)
                UseJob(loaded);
        }

        internal bool SaveFile(string fileName)
        {
            return QLabelTools.XMLSave(job, fileName);
        }

        /// <summary>
        /// Replaces the label with the shapes and setup read from a printer command file.
        /// </summary>
        internal void ImportCommands(string fileName)
        {
            // PrintFile names the file that ReadCommandFile reads. On success, UseJob with the
            // same job refreshes the static label, the DPI and the canvas size from what was read.
            job.PrintFile = fileName;
            if (job.ReadCommandFile())
                UseJob(job);
        }

        internal void ExportCommands(string fileName)
        {
            // PrintFile also names the file that WriteCommandFile writes.
            job.PrintFile = fileName;
            job.WriteCommandFile();
        }

        internal void LoadData()
        {
            if (!Label.LoadOleDb())
            {
                Say("Loading the data source failed.");
                return;
            }
            // Starts the preview at the first record.
            Label.RowIndex = 0;
            canvas.Invalidate();
        }

        internal void Print()
        {
            Check(job.Print(), "Printing");
        }

        internal void PrintRecords(string records)
        {
            // Record printing needs loaded data; without it, nothing is sent.
            if (Label.DataSource == null)
                Say("Load a data source first.");
            else
                Check(job.Print(records), "Printing");
        }

        internal void RecallFormat(string name)
        {
            Check(job.RecallFormat(name, null, 1, null), "Recalling the format");
        }

        internal void SendCommand(string command)
        {
            Check(QLabelTools.SendCommand(job, command), "Sending the command");
        }

        internal void DownloadImage(string fileName, string id)
        {
            Check(QLabelTools.DownLoadImage(job, fileName, 0, id), "Downloading the image");
        }

        private void AskDownloadText()
        {
            // Three steps: the text, a font, then a name. Cancelling any of them ends the chain.
            // The inner Ask runs before the using disposes the FontDialog, so dialog.Font is still
            // readable.
            Ask("Text to download as an image", "", text =>
            {
                using (var dialog = new FontDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        Ask("Name to store the image under", "TEXT", id => DownloadText(text, dialog.Font, id));
            });
        }

        internal void DownloadText(string text, Font font, string id)
        {
            // In batch mode the image takes the measured size of the text; the first size only
            // has to be a valid one.
            var draw = new StringDraw
            {
                String = text, StringColor = Color.Black, BackColor = Color.White, ImageWidth = 1, ImageHeight = 1
            };
            Bitmap image = draw.CreateStringImage(font, false, false, true, true);
            Check(QLabelTools.DownLoadBitmap(job, image, id), "Downloading the text");
        }

        #endregion
    }
}

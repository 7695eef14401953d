/*
 * Holds one label design: a list of shapes in stacking order, serial and variable counter formats,
 * date and time formats, and the settings for loading a record table from Access, Excel, dBase,
 * text, SQL Server or XML. Editing methods select, reorder, align and move shapes. Cut, paste,
 * delete, move, resize, property and alignment changes are recorded as commands in an undo/redo
 * history. Add(string) and Add(string, string) rebuild a design from saved command lines. Output
 * goes to a Graphics, to the commands list, or straight to the printer through PrintJob, in EZPL
 * or EPL. Record printing picks rows with runlen_decode, calls UpdateVariableFormatAll to prompt
 * for variables before labels, and calls UpdateSerialFormatAll after them to step counters with
 * digit-by-digit text arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using FenmeRen.Command;

namespace FenmeRen
{
    /// <summary>
    /// XmlSerializer writes qlabel through its base type GraphicShape, so each subtype that can sit
    /// in the list is named here for the serializer to write and read it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof (Line))]
    [XmlInclude(typeof (GS1DataBar))]
    [XmlInclude(typeof (Image))]
    [XmlInclude(typeof(Pdf417))]
    [XmlInclude(typeof(MaxiCode))]
    [XmlInclude(typeof(QRCode))]
    [XmlInclude(typeof (DataMatrix))]
    [XmlInclude(typeof (MicroPdf417))]
    [XmlInclude(typeof(Aztec))]
    [XmlInclude(typeof(Graphic))]
    [XmlInclude(typeof(GraphicShape))]
    [XmlInclude(typeof(ObliqueLine))]
    [XmlInclude(typeof(Ellipse))]
    [XmlInclude(typeof(RoundRect))]
    [XmlInclude(typeof(QRectangle))]
    [XmlInclude(typeof(Text))]
    [XmlInclude(typeof(WindowText))]
    [XmlInclude(typeof(BarCode))]
    public class QLabel
    {
        /// <summary>
        /// Every recorded edit is added to this history, and qUndo and qRedo replay it. Cut, paste,
        /// delete and send-to-back call Execute before adding their command. Move, ResizeCommand,
        /// PropertyChanged and the three alignment methods call no Execute here, so the shapes have
        /// already been changed when the command is added.
        /// </summary>
        private readonly UndoRedo _undoRedo;
        /// <summary>
        /// Set by CutSelection, and cleared by CopySelection when it finds a selected shape. When
        /// it is set, PasteSelection empties the clipboard after pasting, so cut shapes paste once
        /// and copied shapes can be pasted again.
        /// </summary>
        private bool _isCut;
        /// <summary>
        /// Current record row, changed only through RowIndex, which also updates the static
        /// sRowIndex and DataRow.
        /// </summary>
        private int rowIndex;
        /// <summary>
        /// Index 0 is drawn and emitted last by the back-to-front loops, so it lies on top. New
        /// shapes are inserted at 0.
        /// </summary>
        [XmlArrayItem("GraphicShape", typeof(GraphicShape))]
        [XmlArray("qlabel")]
        public List<GraphicShape> qlabel { get; set; }

        /// <summary>
        /// Output lines built by GetCommand and its helpers. Each builder clears the list first.
        /// </summary>
        internal List<String> commands;
        /// <summary>
        /// Raw lines whose name starts with 'V#', kept by Add(string). ParseVariableOp applies
        /// their V#SET entries to VariableFormat, and the EZPL builder writes them out unchanged.
        /// </summary>
        [XmlArrayItem("VariableOp", typeof(string))]
        [XmlArray("VariableOpFormat")]
        public List<String> VariableOpFormat { get; set; }
        /// <summary>
        /// Receives the text, bar code, MaxiCode and two-dimensional code shapes created by
        /// Add(string) and Add(string, string). Lines, rectangles, images and shapes added through
        /// Add(GraphicShape) go only into qlabel.
        /// </summary>
        internal List<Graphic> GraphicRef;

        /// <summary>
        /// Counter formats indexed by the number after 'C' in a command, null where unused. Each is
        /// stored like '0001,+1,prompt' and is stepped in place by UpdateSerialFormatAll.
        /// </summary>
        public string[] SerialFormat = new string[MaxSerial];
        /// <summary>
        /// Variable formats indexed by the number after 'V', null where unused. Each is stored as
        /// 'field,prompt,align,value,mode', the order UpdateVariableFormat reads.
        /// </summary>
        public string[] VariableFormat = new string[MaxVariable];
        /// <summary>
        /// Row chosen by the last successful RowIndex set on any QLabel. It is static, so every
        /// label shares it.
        /// </summary>
        [XmlIgnore]
        public static DataRow DataRow = null;
        /// <summary>
        /// Static copy of the last valid RowIndex set on any QLabel.
        /// </summary>
        [XmlIgnore]
        public static int sRowIndex = 0;
        /// <summary>
        /// Static copy of the last table assigned to any QLabel's DataSource, including null.
        /// RowIndex checks its bounds against this table.
        /// </summary>
        [XmlIgnore]
        public static DataTable sDataSource = null;
        [XmlIgnore]
        public DataTable DataSource
        {
            // Every load also publishes its table as the static source that RowIndex and the
            // DataField drop-down read.
            get { return dataSource; }
            set { dataSource = value; sDataSource = value; }
        }
        private DataTable dataSource = null;
        internal static int openid = 0;
        /// <summary>
        /// Written after 'D' in EZPL and 'TD' in EPL. The command builders skip it when it is null,
        /// and the methods that send straight to the printer also skip it when it is empty.
        /// </summary>
        public string DateFormat { get; set; }



        /// <summary>
        /// Written after 'T' in EZPL and 'TT' in EPL, with the same null and empty rules as
        /// DateFormat.
        /// </summary>
        public string TimeFormat { get; set; }

        /// <summary>
        /// Picks the loader that LoadOleDb and InitQlabel call.
        /// </summary>
        public DataBaseType DataBaseFormat { get; set; }

        /// <summary>
        /// The data file path. For SQL Server it is the database name, because LoadOleDbSql places
        /// it after 'Database='.
        /// </summary>
        public string DataBaseFilePath { get; set; }

        /// <summary>
        /// Query text for the OLE DB and SQL loaders, or the table name for LoadXml.
        /// </summary>
        public string DataBaseSelection { get; set; }
        /// <summary>
        /// Used only in the Access and SQL Server connection strings, as is Password.
        /// </summary>
        public string UserID { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Placed after 'Address=' in the SQL Server connection string.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// When true, the SQL Server connection uses SSPI Windows authentication instead of UserID
        /// and Password.
        /// </summary>
        public bool IntegratedSecurity { get; set; }

        /// <summary>
        /// Returns whether the table for the current DataBaseFormat loaded. None returns false and
        /// leaves DataSource as it was. Most loaders assign a new empty table before connecting, so
        /// after a failed load DataSource is that empty table, not the previous one.
        /// </summary>
        public bool LoadOleDb()
        {
            switch (DataBaseFormat)
            {
                case DataBaseType.None:
                    return false;
                case DataBaseType.Access:
                    return LoadOleDbAccess(DataBaseFilePath, DataBaseSelection);
                case DataBaseType.dBase_file:
                    // The dBase and text drivers take a folder as the data source, so only the
                    // directory of the path is passed, here and in InitQlabel.
                    return LoadOleDbDbf(Path.GetDirectoryName(DataBaseFilePath), DataBaseSelection);
                case DataBaseType.Excel:
                    return LoadOleDbXls(DataBaseFilePath, DataBaseSelection);
                case DataBaseType.ExcelXlsx:
                    return LoadOleDbXlsx(DataBaseFilePath, DataBaseSelection);
                case DataBaseType.Oracle:
                    return LoadOleDbAccess(DataBaseFilePath, DataBaseSelection);
                case DataBaseType.Sql_server:
                    return LoadOleDbSql(DataBaseFilePath, DataBaseSelection);
                case DataBaseType.Text_CommaDelimited:
                    return LoadOleDbText(Path.GetDirectoryName(DataBaseFilePath), DataBaseSelection);
                case DataBaseType.Xml_file:
                    return LoadXml(DataBaseFilePath, DataBaseSelection);
            }
            return false;
        }


        /// <summary>
        /// Opens a Jet 4.0 OLE DB connection to the file with the stored user and password, runs
        /// SQLCommand, and loads the reader into a new table named myDBase. Any exception returns
        /// false.
        /// </summary>
        internal bool LoadOleDbAccess(string DbName, string SQLCommand)
        {
            // The new table is assigned before connecting, so the setter publishes it to
            // sDataSource even when the load then fails.
            DataSource = new DataTable("myDBase");
            try
            {
                string mysqlstring = "Provider= Microsoft.JET.OLEDB.4.0;Password=" +
                                     Password + ";User ID=" + UserID + ";Data Source=" + DbName;
                // The using blocks close the reader, command and connection on every path,
                // including when Load throws.
                using (OleDbConnection conn = new OleDbConnection(mysqlstring))
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(SQLCommand, conn))
                    {
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            //Table name="myDBase"
                            DataSource.Load(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts a table the caller built. Null returns false and keeps the current source.
        /// Otherwise the table is also published to sDataSource.
        /// </summary>
        public bool LoadDataTable(DataTable db)
        {
            if (db == null)
                return false;
            DataSource = db;
            return true;
        }

        /// <summary>
        /// Same pattern for .xls workbooks through Jet with Excel 8.0 properties. HDR=YES makes the
        /// first sheet row the column names, and IMEX=1 asks the driver to read mixed-type columns
        /// as text.
        /// </summary>
        internal bool LoadOleDbXls(string DbName, string SQLCommand)
        {
            DataSource = new DataTable("myDBase");
            try
            {
                using (OleDbConnection conn = new OleDbConnection("Provider= Microsoft.JET.OLEDB.4.0; Data Source=" + DbName + ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1;MAXSCANROWS=15;READONLY=FALSE\""))
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(SQLCommand, conn))
                    {
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            //Table name="myDBase"
                            DataSource.Load(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the TABLE_NAME values from the Jet schema table of the workbook, in the order the
        /// driver returns them. Any failure returns null.
        /// </summary>
        internal string[] GetXlsSheetNames(string excelFile)
        {
            // excelFile: excel檔案路徑
            OleDbConnection thisConnection = null;
            DataTable dtSheetNames = null;
            try
            {
                String conn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + excelFile + ";Extended Properties=Excel 8.0;";
                 thisConnection = new OleDbConnection(conn);
                thisConnection.Open();

                // 得到此excel的所有工作表名稱----------------
               dtSheetNames = thisConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
               if (dtSheetNames == null)
                    return null;
                string[] strSheetNames = new string[dtSheetNames.Rows.Count];
                int i = 0;
                foreach (DataRow dr in dtSheetNames.Rows)
                {
                    strSheetNames[i] = dr["TABLE_NAME"].ToString();
                    i++;
                }

                return strSheetNames;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // This finally block runs on every path, including the early null return, so the
                // connection is closed and the schema table disposed each time.
                if (thisConnection != null)
                {
                    thisConnection.Close();
                    thisConnection.Dispose();
                }
                if (dtSheetNames != null)
                {
                    dtSheetNames.Dispose();
                } 
            }
        }



        /// <summary>
        /// Reads .xlsx workbooks through the ACE 12.0 provider with Excel 12.0 properties.
        /// Otherwise it follows LoadOleDbXls, with the same HDR and IMEX meaning.
        /// </summary>
        internal bool LoadOleDbXlsx(string DbName, string SQLCommand)
        {
            DataSource = new DataTable("myDBase");
            try
            {
                using (
                    OleDbConnection
                        conn =
                            new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0; Data Source=" + DbName +
                                                ";Extended Properties=\"Excel 12.0;HDR=YES;IMEX=1;MAXSCANROWS=15;READONLY=True\""))
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(SQLCommand, conn))
                    {
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            //Table name="myDBase"
                            DataSource.Load(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Builds a table of string columns whose names are the cells of the first input row, then
        /// copies every later row in cell by cell. Example: input rows [Name, Qty] and [Pen, 3]
        /// give columns Name and Qty with one row Pen, 3. An empty input gives a table with no
        /// columns. Two equal header cells make Columns.Add throw a duplicate-name error.
        /// </summary>
        internal DataTable create(DataTable table)
        {
            int rindex = 0;
            int cindex;
            DataTable newtable = new DataTable();
            foreach (DataRow trow in table.Rows)
            {
                if (rindex == 0)
                {
                    foreach (Object columntitle in trow.ItemArray)
                    {
                        // Each header cell becomes a column name through ToString, whatever its
                        // type.
                        newtable.Columns.Add(columntitle.ToString(), typeof (string));
                    }
                }
                else
                {
                    DataRow newrow = newtable.NewRow();
                    cindex = 0;
                    foreach (Object cell in trow.ItemArray)
                    {
                        newrow[cindex] = cell;
                        cindex++;
                    }
                    newtable.Rows.Add(newrow);
                }
                rindex++;
            }
            return newtable;
        }

        /// <summary>
        /// With the Jet text driver, the directory is the database and each file in it is a table.
        /// FMT=Delimited(,) splits fields on commas, and HDR=YES takes column names from the first
        /// line.
        /// </summary>
        internal bool LoadOleDbText(string Directory, string SQLCommand)
        {
            DataSource = new DataTable("myDBase");
            try
            {
                using (OleDbConnection conn = new OleDbConnection("Provider= Microsoft.JET.OLEDB.4.0; Data Source=" + Directory + ";Extended Properties=\"text;HDR=YES;FMT=Delimited(,)\""))
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(SQLCommand, conn))
                    {
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            //Table name="myDBase"
                            DataSource.Load(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern with the Jet dBase IV driver: the folder is the database and its files are
        /// tables. Any exception returns false.
        /// </summary>
        internal bool LoadOleDbDbf(string Directory, string SQLCommand)
        {
            DataSource = new DataTable("myDBase");
            try
            {
                var mysqlstring = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + Directory +
                                  ";Extended Properties=dBase IV";
                OleDbConnection myconnectDBase = new OleDbConnection(mysqlstring);
                myconnectDBase.Open();
                OleDbCommand mycmd = new OleDbCommand(SQLCommand, myconnectDBase);
                //Table Name="myDBase"
                DataSource.Load(mycmd.ExecuteReader());
                myconnectDBase.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole XML file into a DataSet and keeps the table named TableName. A missing
        /// table sets DataSource, and so sDataSource, to null and returns false. A read error
        /// returns false and leaves the empty myDBase table.
        /// </summary>
        internal bool LoadXml(string FilePath, string TableName)
        {
            DataSource = new DataTable("myDBase");
            DataSet dset = new DataSet();
            try
            {
                dset.ReadXml(FilePath);
                DataSource = dset.Tables[TableName];
                if (DataSource == null)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Connects with SqlClient to ServerName and the database named by DataBaseFilePath. It
        /// uses Windows authentication when IntegratedSecurity is set, and the stored user and
        /// password otherwise. It then fills a new myDBase table from SQLCommand through a
        /// SqlDataAdapter.
        /// </summary>
        internal bool LoadOleDbSql(string ConnectString, string SQLCommand)
        {
            SqlConnection myconnectDBaseSql = new SqlConnection();
            if (IntegratedSecurity)
            {
                myconnectDBaseSql.ConnectionString = "Address=" + ServerName + ";Database=" +
                                                     DataBaseFilePath +
                                                     ";Integrated Security=SSPI;";
            }
            else
            {
                myconnectDBaseSql.ConnectionString = "Address=" + ServerName + ";Database=" +
                                                     DataBaseFilePath +
                                                     ";Password=" + Password + ";User ID=" + UserID + ";";
            }
            // DataSource is replaced only after Open succeeds, so a failed connection keeps the
            // previous table. Any failure writes a console message and returns false.
            try
            {
                myconnectDBaseSql.Open();
                var myAdapterSql = new SqlDataAdapter(SQLCommand, myconnectDBaseSql);
                DataSource = new DataTable("myDBase");
                myAdapterSql.Fill(DataSource);
                myAdapterSql.Dispose();
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to connect to data source");
                myconnectDBaseSql.Close();
                myconnectDBaseSql.Dispose();
                return false;
            }
            finally
            {
                Console.WriteLine("\n請按任意鍵結束...");
                // Runs after both success and failure, so the connection is closed and disposed
                // before the method returns.
                myconnectDBaseSql.Close();
                myconnectDBaseSql.Dispose();
            }
            return true;
        }

        /// <summary>
        ///   Draw all graphicshapes, with trackers around the selected ones
        /// </summary>
        public void Draw(Graphics g)
        {
            // Walking from the last index down to 0 paints index 0 last, so the front of the list
            // ends up on top. Each selected shape gets its tracker right after it is drawn, so a
            // shape above it can cover the tracker.
            int sum = qlabel.Count;
            for (int j = sum - 1; j >= 0; j--)
            {
                GraphicShape item = qlabel[j];
                item.Draw(g);
                if (item.Selected)
                    item.DrawTracker(g);
            }
        }

        /// <summary>
        /// Same back-to-front pass as Draw, without trackers. GetNormalImage uses it to render each
        /// layout position into the bitmap.
        /// </summary>
        internal void DrawBMP(Graphics g)
        {
            int sum = qlabel.Count;
            for (int j = sum - 1; j >= 0; j--)
            {
                GraphicShape item = qlabel[j];
                item.Draw(g);
            }
        }

        /// <summary>
        /// Fills the shared clipboard with the selected shapes, from the highest index down. It
        /// then runs a CutCommand over qlabel with that list and records it for undo. The clipboard
        /// is static, so shapes cut from one label can be pasted into another.
        /// </summary>
        public void CutSelection()
        {
            int sum = qlabel.Count;
            _inMemoryList.Clear();
            for (int i = sum - 1; i >= 0; i--)
            {
                if (qlabel[i].Selected)
                    _inMemoryList.Add(qlabel[i]);
            }
            _isCut = true;
            var cutCommand = new CutCommand(qlabel, _inMemoryList);
            cutCommand.Execute();
            _undoRedo.AddCommand(cutCommand);
        }

        /// <summary>
        /// Fills the shared clipboard with the selected shapes, highest index first, and returns
        /// whether any were found. No undo entry is made. With nothing selected, the clipboard ends
        /// up empty and _isCut keeps its old value.
        /// </summary>
        public bool CopySelection()
        {
            bool copied = false;
            int sum = qlabel.Count;
            _inMemoryList.Clear();
            for (int i = sum - 1; i >= 0; i--)
            {
                if (qlabel[i].Selected)
                {
                    _inMemoryList.Add(qlabel[i]);
                    copied = true;
                    _isCut = false;
                }
            }
            return copied;
        }

        /// <summary>
        /// Clears the selection, then runs a PasteCommand with clones of the clipboard entries and
        /// records it for undo. Nothing is pasted when the clipboard is empty.
        /// </summary>
        public void PasteSelection()
        {
            int count = _inMemoryList.Count;
            UnselectAll();
            if (count > 0)
            {
                var pasteList = new List<GraphicShape>();
                for (int i = count - 1; i >= 0; i--)
                {
                    // Reading the clipboard backwards puts pasteList in the shapes' original
                    // ascending qlabel order. Only clones are handed to the command, so the
                    // clipboard entries themselves never enter the list.
                    var item = (GraphicShape) _inMemoryList[i].Clone();
                    pasteList.Add(item);
                }
                var pasteCommand = new PasteCommand(qlabel, pasteList);
                pasteCommand.Execute();
                _undoRedo.AddCommand(pasteCommand);
                // After a cut, the clipboard is emptied, so a second paste does nothing.
                if (_isCut)
                    _inMemoryList.Clear();
            }
        }

        /// <summary>
        /// Runs a DeleteCommand over the whole list only when something is selected, and records it
        /// for undo. Returns true whether or not anything was deleted.
        /// </summary>
        public bool DeleteSelection()
        {
            if (IsAnythingSelected())
            {
                var deleteCommand = new DeleteCommand(qlabel);
                deleteCommand.Execute();
                _undoRedo.AddCommand(deleteCommand);
            }
            return true;
        }

        public bool IsAnythingSelected()
        {
            foreach (GraphicShape item in qlabel)
            {
                if (item.Selected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Records a drag of movedItemsList by delta that has already happened. No Execute is
        /// called here.
        /// </summary>
        public void Move(List<GraphicShape> movedItemsList, PointF delta)
        {
            var moveCommand = new MoveCommand(movedItemsList, delta);
            _undoRedo.AddCommand(moveCommand);
        }

        public List<GraphicShape> GetAllSelected()
        {
            var selected = new List<GraphicShape>();
            foreach (GraphicShape item in qlabel)
            {
                if (item.Selected)
                    selected.Add(item);
            }
            return selected;
        }

        public bool AreItemsInMemory()
        {
            return _inMemoryList.Count > 0;
        }

        /// <summary>
        /// Records a property-grid edit for every selected shape, passing the old value to the
        /// command. Like Move, it only records and does not apply anything.
        /// </summary>
        public void PropertyChanged(GridItem itemChanged, object oldVal)
        {
            int sum = qlabel.Count;
            var selected = new List<GraphicShape>();
            for (int i = sum - 1; i >= 0; i--)
            {
                if (qlabel[i].Selected)
                    selected.Add(qlabel[i]);
            }
            var propertyChangeCommand = new PropertyChangeCommand(selected, itemChanged, oldVal);
            _undoRedo.AddCommand(propertyChangeCommand);
        }

        public int SelectionCount
        {
            get
            {
                int count = 0;
                foreach (GraphicShape item in qlabel)
                {
                    if (item.Selected)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Replaces the selection rather than extending it: every shape whose IntersectsWith
        /// reports overlap with the rectangle becomes selected.
        /// </summary>
        public void SelectInRectangle(RectangleF rectangle)
        {
            UnselectAll();
            foreach (GraphicShape item in qlabel)
            {
                if (item.IntersectsWith(rectangle))
                    item.Selected = true;
            }
        }

        /// <summary>
        /// Searches in list order, so it returns the topmost selected shape, or null when none is
        /// selected.
        /// </summary>
        public GraphicShape GetFirstSelected()
        {
            foreach (GraphicShape item in qlabel)
            {
                if (item.Selected)
                    return item;
            }
            return null;
        }

        public void UnselectAll()
        {
            foreach (GraphicShape item in qlabel)
                item.Selected = false;
        }

        public void SelectAll()
        {
            foreach (GraphicShape item in qlabel)
                item.Selected = true;
        }

        /// <summary>
        /// Removes selected shapes while scanning from the end, which keeps the unvisited indices
        /// valid. It then inserts each at 0 in removal order, so their order among themselves is
        /// kept. Example: [a, b*, c, d*] removes d then b, and the inserts give [b, d, a, c]. Not
        /// recorded for undo; returns whether anything moved.
        /// </summary>
        public bool MoveSelectionToFront()
        {
            var moved = new List<GraphicShape>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (qlabel[i].Selected)
                {
                    moved.Add(qlabel[i]);
                    qlabel.RemoveAt(i);
                }
            }
            n = moved.Count;
            for (int i = 0; i < n; i++)
                qlabel.Insert(0, moved[i]);
            return n > 0;
        }

        /// <summary>
        ///   Move all xor lines to the front of the list
        /// </summary>
        public bool MoveXorToFront()
        {
            // Reorders like MoveSelectionToFront, but picks Line shapes whose Operation is 'e'.
            // GetNormalCommandEPL, GetNormalCommandEZPL, GetNormalImage and every Print method
            // call this first, so these lines are emitted after all other shapes. The reorder
            // stays in qlabel and is not recorded for undo.
            var moved = new List<GraphicShape>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (qlabel[i] is Line && (qlabel[i] as Line).Operation == 'e')
                {
                    moved.Add(qlabel[i]);
                    qlabel.RemoveAt(i);
                }
            }
            n = moved.Count;
            for (int i = 0; i < n; i++)
                qlabel.Insert(0, moved[i]);
            return n > 0;
        }

        /// <summary>
        /// Nudges each selected shape by (x, y). Graphic shapes move through a new BoundRect.
        /// Others move through X and Y, and an ObliqueLine is then invalidated. Returns whether
        /// anything was selected; no undo entry is made.
        /// </summary>
        public bool MoveSelectionOffset(int x, int y)
        {
            var moved = new List<GraphicShape>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (!qlabel[i].Selected) continue;
                moved.Add(qlabel[i]);
                if (qlabel[i] is Graphic)
                {
                    var graphic = qlabel[i] as Graphic;
                    graphic.BoundRect = new RectangleF(graphic.BoundRect.X + x, graphic.BoundRect.Y + y,
                                                       graphic.BoundRect.Width, graphic.BoundRect.Height);
                }
                else
                {
                    qlabel[i].X += x;
                    qlabel[i].Y += y;
                    if (qlabel[i] is ObliqueLine)
                        (qlabel[i] as ObliqueLine).Invalidate();
                }
            }
            return moved.Count > 0;
        }

        /// <summary>
        /// Puts each selected shape at x = 0 and records the per-shape X change in a
        /// MoveLRCCommand, where offsets[k] belongs to moved[k]. An ObliqueLine with negative Width
        /// runs left from X, so X becomes -Width to put its left end at 0. Example: Width -40 gives
        /// X 40.
        /// </summary>
        public bool MoveSelectionToLeft()
        {
            var moved = new List<GraphicShape>();
            var offsets = new List<float>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (!qlabel[i].Selected) continue;
                moved.Add(qlabel[i]);
                float oldX = qlabel[i].X;
                if (qlabel[i] is Graphic)
                {
                    var graphic = qlabel[i] as Graphic;
                    graphic.BoundRect = new RectangleF(0f, graphic.BoundRect.Y,
                                                       graphic.BoundRect.Width, graphic.BoundRect.Height);
                    qlabel[i].X = 0f;
                }
                else if (qlabel[i] is ObliqueLine)
                {
                    var line = qlabel[i] as ObliqueLine;
                    if (line.Width < 0f)
                        qlabel[i].X = 0f - line.Width;
                    else
                        qlabel[i].X = 0f;
                    line.Invalidate();
                }
                else
                {
                    qlabel[i].X = 0f;
                }
                // New X minus old X. Example: a shape moved from X 25 to 0 records -25.
                offsets.Add(qlabel[i].X - oldX);
            }
            var moveCommand = new MoveLRCCommand(moved, offsets);
            _undoRedo.AddCommand(moveCommand);
            return moved.Count > 0;
        }

        /// <summary>
        /// Puts the right edge of each selected shape at width with X = width - Width. Example:
        /// width 400 and a rectangle 120 wide gives X 280. An ObliqueLine with positive Width ends
        /// at X + Width and gets the same formula. With zero or negative Width its right end is X
        /// itself, so X = width. Shapes of other types keep their X and record an offset of 0.
        /// </summary>
        public bool MoveSelectionToRight(int width)
        {
            var moved = new List<GraphicShape>();
            var offsets = new List<float>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (!qlabel[i].Selected) continue;
                moved.Add(qlabel[i]);
                float oldX = qlabel[i].X;
                if (qlabel[i] is Graphic)
                {
                    var graphic = qlabel[i] as Graphic;
                    var rect = new RectangleF(width - graphic.BoundRect.Width, graphic.BoundRect.Y,
                                              graphic.BoundRect.Width, graphic.BoundRect.Height);
                    graphic.BoundRect = rect;
                    qlabel[i].X = rect.X;
                }
                else if (qlabel[i] is Line)
                {
                    qlabel[i].X = width - (qlabel[i] as Line).Width;
                }
                else if (qlabel[i] is QRectangle)
                {
                    qlabel[i].X = width - (qlabel[i] as QRectangle).Width;
                }
                else if (qlabel[i] is ObliqueLine)
                {
                    var line = qlabel[i] as ObliqueLine;
                    if (line.Width > 0f)
                        qlabel[i].X = width - line.Width;
                    else
                        qlabel[i].X = width;
                    line.Invalidate();
                }
                else if (qlabel[i] is RoundRect)
                {
                    qlabel[i].X = width - (qlabel[i] as RoundRect).Width;
                }
                else if (qlabel[i] is Ellipse)
                {
                    qlabel[i].X = width - (qlabel[i] as Ellipse).Width;
                }
                offsets.Add(qlabel[i].X - oldX);
            }
            var moveCommand = new MoveLRCCommand(moved, offsets);
            _undoRedo.AddCommand(moveCommand);
            return moved.Count > 0;
        }

        /// <summary>
        /// Centres each selected shape with X = (width - Width) / 2. Example: width 400 and Width
        /// 120 gives X 140. For an ObliqueLine with Width -40 the same formula gives X 220, so the
        /// line spans 180 to 220, centred on 200. Shapes of other types keep their X and record 0.
        /// </summary>
        public bool MoveSelectionToCenter(int width)
        {
            var moved = new List<GraphicShape>();
            var offsets = new List<float>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (!qlabel[i].Selected) continue;
                moved.Add(qlabel[i]);
                float oldX = qlabel[i].X;
                if (qlabel[i] is Graphic)
                {
                    var graphic = qlabel[i] as Graphic;
                    var rect = new RectangleF((width - graphic.BoundRect.Width) / 2f, graphic.BoundRect.Y,
                                              graphic.BoundRect.Width, graphic.BoundRect.Height);
                    graphic.BoundRect = rect;
                    qlabel[i].X = rect.X;
                }
                else if (qlabel[i] is Line)
                {
                    qlabel[i].X = (width - (qlabel[i] as Line).Width) / 2f;
                }
                else if (qlabel[i] is QRectangle)
                {
                    qlabel[i].X = (width - (qlabel[i] as QRectangle).Width) / 2f;
                }
                else if (qlabel[i] is ObliqueLine)
                {
                    var line = qlabel[i] as ObliqueLine;
                    qlabel[i].X = (width - line.Width) / 2f;
                    line.Invalidate();
                }
                else if (qlabel[i] is RoundRect)
                {
                    qlabel[i].X = (width - (qlabel[i] as RoundRect).Width) / 2f;
                }
                else if (qlabel[i] is Ellipse)
                {
                    qlabel[i].X = (width - (qlabel[i] as Ellipse).Width) / 2f;
                }
                offsets.Add(qlabel[i].X - oldX);
            }
            var moveCommand = new MoveLRCCommand(moved, offsets);
            _undoRedo.AddCommand(moveCommand);
            return moved.Count > 0;
        }

        public bool MoveSelectionToBack()
        {
            // The selected shapes are gathered from the highest index down before being handed to
            // the command. Returns whether any were selected.
            var moved = new List<GraphicShape>();
            int n = qlabel.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                if (qlabel[i].Selected)
                    moved.Add(qlabel[i]);
            }
            n = moved.Count;
            // The command puts the selected items at the end in their original order, so they
            // are painted first and end up underneath, and the label's undo puts them back.
            var sendToBackCommand = new SendToBackCommand(qlabel, moved);
            sendToBackCommand.Execute();
            _undoRedo.AddCommand(sendToBackCommand);
            return n > 0;
        }

        /// <summary>
        /// Passes both scales to every shape's own Resize. Not recorded for undo.
        /// </summary>
        public void Resize(SizeF newscale, SizeF oldscale)
        {
            foreach (GraphicShape item in qlabel)
                item.Resize(newscale, oldscale);
        }

        /// <summary>
        /// Records a handle drag of obj from old to newP; like Move, it only records.
        /// </summary>
        public void ResizeCommand(GraphicShape obj, PointF old, PointF newP, int handle)
        {
            var resizeCommand = new FenmeRen.Command.ResizeCommand(obj, old, newP, handle);
            _undoRedo.AddCommand(resizeCommand);
        }

        public void qUndo()
        {
            _undoRedo.Undo();
        }

        public void qRedo()
        {
            _undoRedo.Redo();
        }

        public int qUndoCount()
        {
            return _undoRedo.GetUndoCount();
        }

        public int qRedoCount()
        {
            return _undoRedo.GetRedoCount();
        }

        /// <summary>
        /// Returns the index-th selected shape, counting from 0 in list order, or null when fewer
        /// are selected. GetSelectedObject below works the same way.
        /// </summary>
        public GraphicShape qGetSelectedObject(int index)
        {
            int selectedIndex = -1;
            foreach (GraphicShape item in qlabel)
            {
                if (item.Selected)
                {
                    selectedIndex++;
                    if (selectedIndex == index)
                        return item;
                }
            }
            return null;
        }

        public GraphicShape GetSelectedObject(int index)
        {
            int selectedIndex = -1;
            foreach (GraphicShape item in qlabel)
            {
                if (item.Selected)
                {
                    selectedIndex++;
                    if (selectedIndex == index)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Values outside 0 to Rows.Count - 1 are ignored and keep the current row. The bounds come
        /// from the static sDataSource, which is the table loaded last by any QLabel. With no
        /// table, the null access throws and the empty catch keeps the old value, so the
        /// constructor's RowIndex = 0 does nothing while DataSource is null.
        /// </summary>
        public int RowIndex
        {
            get { return rowIndex; }
            set
            {
                try
                {
                    if (value < sDataSource.Rows.Count && value >= 0)
                    {
                        rowIndex = value;
                        sRowIndex = value;
                        DataRow = sDataSource.Rows[rowIndex];
                    }
                }
                catch
                {
                }
            }
        }

        public int Count
        {
            get { return qlabel.Count; }
        }

        /// <summary>
        /// SerialFormat and VariableFormat are sized from these when an instance is created, and
        /// the loops below use them as bounds, so they must not grow after a QLabel exists.
        /// </summary>
        public static int MaxVariableOp= 40;
        public static int MaxField= 50;
        public static int MaxSerial= 50;
        public static int MaxVariable= 30;


        // The constructor
        public QLabel()
        {
           // The list starts with room for 50 shapes. Setting DataSource to null below also clears
           // the static sDataSource shared by all labels.
           qlabel = new List<GraphicShape>(50);
            VariableOpFormat = new List<string>(MaxVariableOp);
            commands = new List<string>(80);
            GraphicRef = new List<Graphic>();
            _undoRedo = new UndoRedo();
            DataSource = null;
            RowIndex = 0;
            // Default formats, replaced when Add(string) reads a D or T line.
            DateFormat = "y2-me-dd";
            TimeFormat = "h:m:s";
            for (int i = 0; i < MaxSerial; i++)
                SerialFormat[i] = null;
            for (int i = 0; i < MaxVariable; i++)
                VariableFormat[i] = null;
            DataBaseFormat = DataBaseType.None;
            DataBaseFilePath = "";
            DataBaseSelection = "";
            Password = "";
            UserID = "";
            IntegratedSecurity = false;
        }

        /// <summary>
        /// Clipboard for cut, copy and paste, shared by every label because it is static. It holds
        /// the original shapes; only PasteSelection clones them.
        /// </summary>
        internal static readonly List<GraphicShape> _inMemoryList = new List<GraphicShape>(50);


        /// <summary>
        /// Reloads the table from the stored settings and ignores the result. Unlike LoadOleDb,
        /// Oracle and None load nothing here. Both settings only have to be non-null, so empty
        /// strings still reach a loader and fail there.
        /// </summary>
        internal void InitQlabel()
        {
            if ((DataBaseFilePath != null) & (DataBaseSelection != null))
                switch (DataBaseFormat)
                {
                    case DataBaseType.Access:
                        LoadOleDbAccess(DataBaseFilePath, DataBaseSelection);
                        break;
                    case DataBaseType.dBase_file:
                        LoadOleDbDbf(Path.GetDirectoryName(DataBaseFilePath), DataBaseSelection);
                        break;
                    case DataBaseType.Excel:
                        LoadOleDbXls(DataBaseFilePath, DataBaseSelection);
                        break;
                    case DataBaseType.ExcelXlsx:
                        LoadOleDbXlsx(DataBaseFilePath, DataBaseSelection);
                        break;
                    case DataBaseType.Oracle:
                        break;
                    case DataBaseType.Sql_server:
                        LoadOleDbSql(DataBaseFilePath, DataBaseSelection);
                        break;
                    case DataBaseType.Text_CommaDelimited:
                        LoadOleDbText(Path.GetDirectoryName(DataBaseFilePath), DataBaseSelection);
                        break;
                    case DataBaseType.Xml_file:
                        LoadXml(DataBaseFilePath, DataBaseSelection);
                        break;
                }
        }

        /// <summary>
        /// Builds the record-free command list for the current printer language.
        /// </summary>
        internal void GetCommand()
        {
            commands.Clear();
            GetNormalCommand();
        }

        /// <summary>
        /// Takes the record path only when a table is loaded, and passes records to GetDBaseCommand
        /// unchanged.
        /// </summary>
        internal void GetCommand(string records)
        {
            commands.Clear();
            if (DataSource == null)
                GetNormalCommand();
            else
                GetDBaseCommand(records);
        }
        /// <summary>
        /// Any printer language other than EZPL gets EPL output.
        /// </summary>
        internal void GetNormalCommand()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                GetNormalCommandEZPL();
            else
                GetNormalCommandEPL();
        }
        /// <summary>
        /// input format: "tw,Variable01,jl"
        /// output format: "tw,L,"Variable01""
        /// </summary>
        internal string Convert2EPLVariable(string value)
        {
            // Turns a stored variable like "tw,Variable01,jl" into the EPL form
            // "tw,L,\"Variable01\"". The alignment is taken only from the second character of the
            // third field ('l' or 'r', anything else is C). A mode (the last of five or more
            // fields) of "1" puts '-' before the prompt. Fewer than two fields returns null.
            if (value == null) return null;
            string[] vfields = value.Split(',');
            if (vfields.Length < 2) return null;
            string Field = vfields[0];
            string FieldStr;
            string S_L_R;
            string fMax;
            FieldStr = vfields[1];
            if (vfields.Length == 2)
            {
                S_L_R = "L";
                fMax = "0";
            }
            else if (vfields.Length == 3)
            {
                // Reading vfields[2][1] requires the alignment field to have at least two
                // characters, as in 'jl' or 'jr'.
                if (vfields[2][1] == 'l')
                    S_L_R = "L";
                else if (vfields[2][1] == 'r')
                    S_L_R = "R";
                else
                    S_L_R = "C";
                fMax = "0";
            }
            else
            {
                if (vfields[2][1] == 'l')
                    S_L_R = "L";
                else if (vfields[2][1] == 'r')
                    S_L_R = "R";
                else
                    S_L_R = "C";
                fMax = vfields.Length > 4 ? vfields[vfields.Length - 1] : "0";
            }
            if (fMax == "1")
                FieldStr = "\"-" + FieldStr + "\"";
            else
                FieldStr = "\"" + FieldStr + "\"";
            // Example: 'tw,Variable01,jr,abc,1' has five fields, so S_L_R is R and fMax is '1',
            // giving 'tw,R,"-Variable01"'.
            return Field + "," + S_L_R + "," + FieldStr;
        }
        /// <summary>
        /// input format: "0001,+1,prompt"
        /// output format: "4,R,+1,"prompt""
        /// </summary>
        internal string Convert2EPLSerial(string value)
        {
            // Converts a stored serial to EPL counter form: the character count of the start
            // field, always R, the step field as stored, then the quoted third field as the
            // prompt, or 0 with only two fields. A prefix letter counts toward the length.
            // Example: 'A00FF,+1' gives '5,R,+1,0'.
            if (value == null) return null;
            string[] vfields = value.Split(',');
            if (vfields.Length < 2) return null;
            int  digitNumber=vfields[0].Length;
            string Field = digitNumber.ToString();
            string S_R;
            S_R = vfields[1];
            string Align;
            string Start;
            if (vfields.Length == 2)
            {
                Align = "R";
                Start = "0";
            }
            else
            {
                Align = "R";
                Start = '\"' + vfields[2] + '\"';
            }
            return Field + "," + Align + "," + S_R + "," + Start;
        }

        /// <summary>
        /// Builds the EPL definitions followed by the shapes. ParseVariableOp first rewrites
        /// VariableFormat with the V#SET modes. Then come the variables V00 to V29, the counters,
        /// TD and TT, and each shape's MyToString from the end of the list to the front. No N or P1
        /// line is added here.
        /// </summary>
        internal void GetNormalCommandEPL()
        {
            commands.Clear();
            ParseVariableOp();
            for (int i = 0; i < MaxVariable; i++)
            {
                if (string.IsNullOrEmpty(VariableFormat[i])) continue;
                if (i <= 9)
                    commands.Add("V0" + i + "," + Convert2EPLVariable(VariableFormat[i])); //extra zero need to format
                else
                    commands.Add("V" + i + "," + Convert2EPLVariable(VariableFormat[i]));
            }
            for (int i = 0; i < MaxSerial; i++)
            {
                if (string.IsNullOrEmpty(SerialFormat[i])) continue;
                // Counter numbers are not zero-padded the way variables are, so index 3 gives C3
                // and 12 gives C12.
                commands.Add("C" + i + "," + Convert2EPLSerial(SerialFormat[i]));
            }
            if (DateFormat != null)
            {
                // EPL names the date and time formats TD and TT where EZPL uses D and T.
                commands.Add("TD" + DateFormat);
            }
            if (TimeFormat != null)
            {
                commands.Add("TT" + TimeFormat);
            }
            MoveXorToFront();
            int sum = qlabel.Count;
            for (int j = sum - 1; j >= 0; j--)
            {
                GraphicShape item = qlabel[j];
                commands.Add(item.MyToString());
            }
        }
        /// <summary>
        /// Builds one EZPL form: '^L' opens it, then the D and T formats, counters, variables, the
        /// raw V# lines and the shapes back to front, and 'E' closes it. Counters and variables are
        /// written as stored, without the EPL conversion.
        /// </summary>
        internal void GetNormalCommandEZPL()
        {
            commands.Clear();
            commands.Add("^L");
            if (DateFormat != null)
                commands.Add("D" + DateFormat);
            if (TimeFormat != null)
                commands.Add("T" + TimeFormat);
            for (int i = 0; i < MaxSerial; i++)
            {
                if (!string.IsNullOrEmpty(SerialFormat[i]))
                    commands.Add("C" + i + "," + SerialFormat[i]);
            }
            for (int i = 0; i < MaxVariable; i++)
            {
                if (string.IsNullOrEmpty(VariableFormat[i])) continue;
                if (i <= 9)
                    commands.Add("V0" + i + "," + VariableFormat[i]);
                else
                    commands.Add("V" + i + "," + VariableFormat[i]);
            }
		   foreach (string x in VariableOpFormat)
                commands.Add(x);
            MoveXorToFront();
            int sum = qlabel.Count;
            for (int j = sum - 1; j >= 0; j--)
            {
                GraphicShape item = qlabel[j];
                commands.Add(item.MyToString());
            }
            commands.Add("E");

        }

        /// <summary>
        /// Builds EZPL forms from the loaded table, whatever the printer language. The first
        /// character of the trimmed records picks the mode. 'A' writes one form per row, so 'All'
        /// lands here. 'F' writes one form from row 0, which requires at least one row. A digit
        /// starts a row list for runlen_decode. Any other first character, such as in 'None',
        /// leaves commands empty. Shapes are written from index 0 here, and variables are not
        /// written.
        /// </summary>
        internal void GetDBaseCommand(string records)
        {
            records = records.Trim();
            commands.Clear();
            switch (records[0])
            {
                case 'A':
                    foreach (DataRow crow in DataSource.Rows)
                    {
                        commands.Add("^L");
                        if (DateFormat != null)
                            commands.Add("D" + DateFormat);
                        if (TimeFormat != null)
                            commands.Add("T" + TimeFormat);
                        for (int i = 0; i < MaxSerial; i++)
                        {
                            if (SerialFormat[i] != null)
                                commands.Add("C" + i + "," + SerialFormat[i]);
                        }
                        foreach (GraphicShape item in qlabel)
                        {
                            commands.Add(item.ToStringDBase(crow));
                        }
                        commands.Add("E");
                    }
                    break;
                case 'F':
                    commands.Add("^L");
                    if (DateFormat != null)
                        commands.Add("D" + DateFormat);
                    if (TimeFormat != null)
                        commands.Add("T" + TimeFormat);
                    for (int i = 0; i < MaxSerial; i++)
                    {
                        if (SerialFormat[i] != null)
                            commands.Add("C" + i + "," + SerialFormat[i]);
                    }
                    foreach (GraphicShape item in qlabel)
                    {
                        commands.Add(item.ToStringDBase(DataSource.Rows[0]));
                    }
                    commands.Add("E");
                    break;
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '0':
                    // The table has one entry per row, so rowPosition always stays in bounds. A null
                    // table can only come from an empty records string, and that would already have
                    // failed at records[0].
                    int[] runtable = runlen_decode(records, DataSource.Rows.Count);
                    int rowPosition = 0;
                    foreach (DataRow crow in DataSource.Rows)
                    {
                        if (runtable[rowPosition] == 1)
                        {
                            commands.Add("^L");
                            if (DateFormat != null)
                                commands.Add("D" + DateFormat);
                            if (TimeFormat != null)
                                commands.Add("T" + TimeFormat);
                            for (int i = 0; i < MaxSerial; i++)
                            {
                                if (SerialFormat[i] != null)
                                    commands.Add("C" + i + "," + SerialFormat[i]);
                            }
                            foreach (GraphicShape item in qlabel)
                            {
                                commands.Add(item.ToStringDBase(crow));
                            }
                            commands.Add("E");
                        }
                        rowPosition++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends one EZPL form straight to the printer, one CRLF-terminated line at a time.
        /// Counters and variables are sent as stored, and nothing is stepped or prompted
        /// afterwards.
        /// </summary>
        internal void PrintNormalCommand()
        {
            MoveXorToFront();
            PrintJob.SendStringToPrinter("^L\r\n");
            if (!string.IsNullOrEmpty(DateFormat))
            {
                PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
            }
            if (!string.IsNullOrEmpty(TimeFormat))
            {
                PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
            }
            for (int i = 0; i < MaxSerial; i++)
            {
                if (!string.IsNullOrEmpty(SerialFormat[i]))
                    PrintJob.SendStringToPrinter("C" + i + "," + SerialFormat[i] + "\r\n");
            }
            for (int i = 0; i < MaxVariable; i++)
            {
                if (string.IsNullOrEmpty(VariableFormat[i])) continue;
                if (i <= 9)
                    PrintJob.SendStringToPrinter("V0" + i + "," + VariableFormat[i] + "\r\n");
                else
                    PrintJob.SendStringToPrinter("V" + i + "," + VariableFormat[i] + "\r\n");
            }
            int sum = qlabel.Count;
            for (int j = sum - 1; j >= 0; j--)
            {
                GraphicShape item = qlabel[j];
                item.PrintMyToString();
            }
            PrintJob.SendStringToPrinter("E\r\n");
        }

        /// <summary>
        /// Get normal image from the current labelform
        /// </summary>

        internal Bitmap GetNormalImage(Layout lo, Setup st)
        {
            // get image
            var myImage = new Bitmap(st._WidthInPixel, st._HeightInPixel, PixelFormat.Format24bppRgb);
            // Renders the layout into a white 24-bit bitmap sized from the Setup. Each of the
            // HorAcross × VerAcross positions is drawn with DrawBMP after translating the origin
            // to lo[i]. Save and Restore undo each translation, so offsets don't add up.
            Graphics g = Graphics.FromImage(myImage);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.White);
            lo.owner = st;
            int number = lo.Number;
            int total = lo.HorAcross*lo.VerAcross;
            MoveXorToFront();
            // With lo.Number 1, all positions show one label, so variables are prompted once
            // before the loop and counters step once after it. Above 1, each position is its own
            // label and gets a prompt before and a step after it. Example: a 2×2 layout with
            // Number 4 prompts four times and advances each counter four steps. Rendering the
            // image therefore advances SerialFormat just as printing does.
            if (number == 1)
                UpdateVariableFormatAll();
            for (int i = 0; i < total; i++)
            {
                if (number > 1)
                    UpdateVariableFormatAll();
                GraphicsState s = g.Save();
                g.TranslateTransform(lo[i].X, lo[i].Y);
                DrawBMP(g);
                g.Restore(s);
                if (number > 1)
                    UpdateSerialFormatAll(1);
            }
            if (number == 1)
                UpdateSerialFormatAll(1);
            return myImage;
        }
        internal void PrintNormalCommand(Layout lo, Setup st)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                PrintNormalCommandEZPL(lo, st);
            else
                PrintNormalCommandEPL(lo, st);
        }
        /// <summary>
        /// Sends one EPL form. N clears the image buffer, and TD and TT set the date and time
        /// formats. Every shape is then sent at each layout position's offset, with the same
        /// prompting and stepping rule as GetNormalImage. 'P1,' plus st.Copy prints it. Variables
        /// and counters are not declared in this output.
        /// </summary>
        internal void PrintNormalCommandEPL(Layout lo, Setup st)
        {
            lo.owner = st;
            int number = lo.Number;
            int total = lo.HorAcross * lo.VerAcross;
            MoveXorToFront();
            PrintJob.SendStringToPrinter("\r\nN\r\n");
            if (!string.IsNullOrEmpty(DateFormat))
            {
                PrintJob.SendStringToPrinter("TD" + DateFormat + "\r\n");
            }
            if (!string.IsNullOrEmpty(TimeFormat))
            {
                PrintJob.SendStringToPrinter("TT" + TimeFormat + "\r\n");
            }

            int sum = qlabel.Count;
            if (number == 1)
                UpdateVariableFormatAll();

            for (int i = 0; i < total; i++)
            {
                if (number > 1)
                    UpdateVariableFormatAll();
                for (int j = sum - 1; j >= 0; j--)
                {
                    GraphicShape item = qlabel[j];
                    item.PrintMyToString(lo[i].X, lo[i].Y);
                }
                if (number > 1)
                    UpdateSerialFormatAll(1);
            }
            if (number == 1)
                UpdateSerialFormatAll(1);
            PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
        }
        /// <summary>
        /// EZPL counterpart: '^L' opens the form, then D, T and the stored counters and variables
        /// are sent, then the shapes at each position, and 'E' ends it. The V and C lines go out
        /// before UpdateVariableFormatAll runs, so they carry the values held before this call's
        /// prompts.
        /// </summary>
        internal void PrintNormalCommandEZPL(Layout lo, Setup st)
        {
            lo.owner = st;
            int number = lo.Number;
            int total = lo.HorAcross * lo.VerAcross;
            MoveXorToFront();
            PrintJob.SendStringToPrinter("^L\r\n");
            if (!string.IsNullOrEmpty(DateFormat))
            {
                PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
            }
            if (!string.IsNullOrEmpty(TimeFormat))
            {
                PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
            }
            for (int i = 0; i < MaxSerial; i++)
            {
                if (!string.IsNullOrEmpty(SerialFormat[i]))
                    PrintJob.SendStringToPrinter("C" + i + "," + SerialFormat[i] + "\r\n");
            }
            for (int i = 0; i < MaxVariable; i++)
            {
                if (string.IsNullOrEmpty(VariableFormat[i])) continue;
                if (i <= 9)
                    PrintJob.SendStringToPrinter("V0" + i + "," + VariableFormat[i] + "\r\n");
                else
                    PrintJob.SendStringToPrinter("V" + i + "," + VariableFormat[i] + "\r\n");
            }
            int sum = qlabel.Count;
            if (number == 1)
                UpdateVariableFormatAll();

            for (int i = 0; i < total; i++)
            {
                if (number > 1)
                    UpdateVariableFormatAll();
                for (int j = sum - 1; j >= 0; j--)
                {
                    GraphicShape item = qlabel[j];
                    item.PrintMyToString(lo[i].X, lo[i].Y);
                }
                if (number > 1)
                    UpdateSerialFormatAll(1);
            }
            if (number == 1)
                UpdateSerialFormatAll(1);
            PrintJob.SendStringToPrinter("E\r\n");
        }

        internal void PrintDBaseCommand(string records, Layout lo, Setup st)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                PrintDBaseCommandEZPL(records, lo, st);
            else
                PrintDBaseCommandEPL(records, lo, st);
        }
        /// <summary>
        /// Prints record labels in EPL with the same 'A', 'F' and digit modes as GetDBaseCommand.
        /// With lo.Number above 1, each printed row takes the next layout slot. With Number 1, each
        /// row fills every slot of its own form, and that form is sent st.Number times. Each
        /// printed form or slot prompts once for variables and steps counters once.
        /// </summary>
        internal void PrintDBaseCommandEPL(string records, Layout lo, Setup st)
        {
            lo.owner = st;
            int number = lo.Number;
            int total = lo.HorAcross * lo.VerAcross;
            MoveXorToFront();
            int sum = qlabel.Count;
            int count = DataSource.Rows.Count;
            GraphicShape item;
            int slot = 0;
            records = records.Trim();
            switch (records[0])
            {
                case 'A':
                    foreach (DataRow crow in DataSource.Rows)
                    {
                        // When several labels share a form (number > 1), rows fill the layout
                        // slots one at a time. slot counts the slots filled so far, and a form is
                        // closed with "P1,copies" once all `number` slots are full.
                        if (number > 1)
                        {
                            if (slot == 0)
                            {
                                PrintJob.SendStringToPrinter("\r\nN\r\n"); //each stacking forms start with"N"
                                if (!string.IsNullOrEmpty(DateFormat))
                                {
                                    PrintJob.SendStringToPrinter("TD" + DateFormat + "\r\n");
                                }
                                if (!string.IsNullOrEmpty(TimeFormat))
                                {
                                    PrintJob.SendStringToPrinter("TT" + TimeFormat + "\r\n");
                                }
                            }
                            UpdateVariableFormatAll();
                            for (int j = sum - 1; j >= 0; j--)
                            {
                                item = qlabel[j];
                                item.PrintToStringDBase(crow, lo[slot].X, lo[slot].Y);
                            }
                            slot++;
                            UpdateSerialFormatAll(1);
                            if (slot == number)
                            {
                                PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                                slot = 0;
                            }

                        }
                        else
                        {
                            // A row can override st.Copy and st.Number through its fields. The
                            // values are stored in st, so they carry on to later rows whose flags
                            // are off, and remain after the call.
                            if (st.bCopyDataBase)
                                st.Copy = GetDbaseCopy(crow, st.CopyField);
                            if (st.bNumberDataBase)
                                st.Number = GetDbaseNumber(crow, st.NumberField);
                            // Each repeat is a full form, so counters advance once per form, not
                            // once per slot.
                            for (int k = 0; k < st.Number; k++)
                            {
                                PrintJob.SendStringToPrinter("\r\nN\r\n");
                                if (!string.IsNullOrEmpty(DateFormat))
                                {
                                    PrintJob.SendStringToPrinter("TD" + DateFormat + "\r\n");
                                }
                                if (!string.IsNullOrEmpty(TimeFormat))
                                {
                                    PrintJob.SendStringToPrinter("TT" + TimeFormat + "\r\n");
                                }
                                UpdateVariableFormatAll();
                                for (int i = 0; i < total; i++)
                                {
                                    for (int j = sum - 1; j >= 0; j--)
                                    {
                                        item = qlabel[j];
                                        item.PrintToStringDBase(crow, lo[i].X, lo[i].Y);
                                    }
                                }
                                UpdateSerialFormatAll(1);
                                // This loop already repeats the form st.Number times, so each
                                // pass prints it once.
                                PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                            
                            }
                        }
                    }
                    
                        // This closes a form that was left partly filled by the last rows, with
                        // "P1" as for full forms.
                        if (number > 1)
                        {
                            if (slot > 0)
                            {
                                PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                            }
                        }
                    break;
                // Prints one form from row 0 with the same Number rule as PrintNormalCommandEPL.
                // st.Number and the row-based copy fields are not used here.
                case 'F':
                    PrintJob.SendStringToPrinter("\r\nN\r\n");
                    if (!string.IsNullOrEmpty(DateFormat))
                    {
                        PrintJob.SendStringToPrinter("TD" + DateFormat + "\r\n");
                    }
                    if (!string.IsNullOrEmpty(TimeFormat))
                    {
                        PrintJob.SendStringToPrinter("TT" + TimeFormat + "\r\n");
                    }
                    if (number == 1)
                        UpdateVariableFormatAll();
                    for (int i = 0; i < total; i++)
                    {
                        if (number > 1)
                            UpdateVariableFormatAll();
                        for (int j = sum - 1; j >= 0; j--)
                        {
                            item = qlabel[j];
                            item.PrintToStringDBase(DataSource.Rows[0], lo[i].X, lo[i].Y);
                        }
                        if (number > 1)
                            UpdateSerialFormatAll(1);
                    }
                    if (number == 1)
                        UpdateSerialFormatAll(1);
                    PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                    break;
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '0':
                    // Only rows flagged 1 use up a slot. rowPosition moves on with every row whether
                    // or not the row is printed, so the table stays lined up with the rows.
                    int[] runtable = runlen_decode(records, DataSource.Rows.Count);
                    int rowPosition = 0;
                    foreach (DataRow crow in DataSource.Rows)
                    {
                        // A row marked 0 takes no slot and causes no prompt or counter step.
                        if (runtable[rowPosition] == 1)
                        {
                            if (number > 1)
                            {
                                if (slot == 0)
                                {
                                    PrintJob.SendStringToPrinter("\r\nN\r\n");
                                    if (!string.IsNullOrEmpty(DateFormat))
                                    {
                                        PrintJob.SendStringToPrinter("TD" + DateFormat + "\r\n");
                                    }
                                    if (!string.IsNullOrEmpty(TimeFormat))
                                    {
                                        PrintJob.SendStringToPrinter("TT" + TimeFormat + "\r\n");
                                    }
                                }
                                UpdateVariableFormatAll();
                                for (int j = sum - 1; j >= 0; j--)
                                {
                                    item = qlabel[j];
                                    item.PrintToStringDBase(crow, lo[slot].X, lo[slot].Y);
                                }
                                slot++;
                                UpdateSerialFormatAll(1);
                                if (slot == number)
                                {
                                    PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                                    slot = 0;
                                }

                            }
                            else
                            {
                                if (st.bCopyDataBase)
                                    st.Copy = GetDbaseCopy(crow, st.CopyField);
                                if (st.bNumberDataBase)
                                    st.Number = GetDbaseNumber(crow, st.NumberField);
                                for (var u = 0; u < st.Number; u++)
                                {
                                    PrintJob.SendStringToPrinter("\r\nN\r\n");
                                    if (!string.IsNullOrEmpty(DateFormat))
                                    {
                                        PrintJob.SendStringToPrinter("TD" + DateFormat + "\r\n");
                                    }
                                    if (!string.IsNullOrEmpty(TimeFormat))
                                    {
                                        PrintJob.SendStringToPrinter("TT" + TimeFormat + "\r\n");
                                    }

                                    UpdateVariableFormatAll();
                                    for (int i = 0; i < total; i++)
                                    {
                                        for (int j = sum - 1; j >= 0; j--)
                                        {
                                            item = qlabel[j];
                                            item.PrintToStringDBase(crow, lo[i].X, lo[i].Y);
                                        }
                                    }
                                    UpdateSerialFormatAll(1);
                                    PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                                }
                            }
                        }
                        rowPosition++;
                    }
                    if (number > 1)
                    {
                        if (slot > 0)
                        {
                            PrintJob.SendStringToPrinter("P1," + st.Copy + "\r\n");
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// EZPL counterpart of PrintDBaseCommandEPL, with the same slot and repeat logic. Forms
        /// open with '^L' and close with 'E', and counters and variables are never declared in this
        /// output.
        /// </summary>
        internal void PrintDBaseCommandEZPL(string records, Layout lo, Setup st)
        {
            lo.owner = st;
            int number = lo.Number;
            int total = lo.HorAcross * lo.VerAcross;
            MoveXorToFront();
            int sum = qlabel.Count;
            int count = DataSource.Rows.Count;
            GraphicShape item;
            int slot = 0;
            records = records.Trim();
            switch (records[0])
            {
                case 'A':
                    foreach (DataRow crow in DataSource.Rows)
                    {
                        if (number > 1)
                        {
                            if (slot == 0)
                            {
                                PrintJob.SendStringToPrinter("^L\r\n");
                                if (!string.IsNullOrEmpty(DateFormat))
                                {
                                    PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
                                }
                                if (!string.IsNullOrEmpty(TimeFormat))
                                {
                                    PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
                                }
                            }
                            UpdateVariableFormatAll();
                            for (int j = sum - 1; j >= 0; j--)
                            {
                                item = qlabel[j];
                                item.PrintToStringDBase(crow, lo[slot].X, lo[slot].Y);
                            }

                            slot++;
                            UpdateSerialFormatAll(1);
                            if (slot == number)
                            {
                                // A full set of number slots ends its form here. A partly filled
                                // last form is ended after the loop.
                                PrintJob.SendStringToPrinter("E\r\n");
                                slot = 0;
                            }
                        }
                        else
                        {
                            // Here the row's copy count is sent to the printer as a '^C' line
                            // before the forms, rather than stored in st.Copy as in the EPL
                            // version.
                            if (st.bCopyDataBase)
                                SendDbaseCopy(crow, st.CopyField);
                            if (st.bNumberDataBase)
                                st.Number = GetDbaseNumber(crow, st.NumberField);
                            for (var l = 0; l < st.Number; l++)
                            {
                                PrintJob.SendStringToPrinter("^L\r\n");
                                if (!string.IsNullOrEmpty(DateFormat))
                                {
                                    PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
                                }
                                if (!string.IsNullOrEmpty(TimeFormat))
                                {
                                    PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
                                }
                                UpdateVariableFormatAll();
                                for (int i = 0; i < total; i++)
                                {
                                    for (int j = sum - 1; j >= 0; j--)
                                    {
                                        item = qlabel[j];
                                        item.PrintToStringDBase(crow, lo[i].X, lo[i].Y);
                                    }
                                }
                                UpdateSerialFormatAll(1);
                                PrintJob.SendStringToPrinter("E\r\n");
                            }
                        }
                    }
                    if (number > 1)
                    {
                        if (slot > 0)
                            PrintJob.SendStringToPrinter("E\r\n");
                    }
                    break;
                case 'F':
                    PrintJob.SendStringToPrinter("^L\r\n");
                    if (!string.IsNullOrEmpty(DateFormat))
                    {
                        PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
                    }
                    if (!string.IsNullOrEmpty(TimeFormat))
                    {
                        PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
                    }
                    if (number == 1)
                        UpdateVariableFormatAll();
                    for (int i = 0; i < total; i++)
                    {
                        if (number > 1)
                            UpdateVariableFormatAll();
                        for (int j = sum - 1; j >= 0; j--)
                        {
                            item = qlabel[j];
                            item.PrintToStringDBase(DataSource.Rows[0], lo[i].X, lo[i].Y);
                        }
                        if (number > 1)
                            UpdateSerialFormatAll(1);
                    }
                    if (number == 1)
                        UpdateSerialFormatAll(1);
                    PrintJob.SendStringToPrinter("E\r\n");
                    break;
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '0':
                    int[] runtable = runlen_decode(records, DataSource.Rows.Count);
                    int rowPosition = 0;
                    foreach (DataRow crow in DataSource.Rows)
                    {
                        if (runtable[rowPosition] == 1)
                        {
                            if (number > 1)
                            {
                                if (slot == 0)
                                {
                                    PrintJob.SendStringToPrinter("^L\r\n");
                                    if (!string.IsNullOrEmpty(DateFormat))
                                    {
                                        PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
                                    }
                                    if (!string.IsNullOrEmpty(TimeFormat))
                                    {
                                        PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
                                    }
                                }
                                UpdateVariableFormatAll();
                                for (int j = sum - 1; j >= 0; j--)
                                {
                                    item = qlabel[j];
                                    item.PrintToStringDBase(crow, lo[slot].X, lo[slot].Y);
                                }

                                slot++;
                                UpdateSerialFormatAll(1);
                                if (slot == number)
                                {
                                    PrintJob.SendStringToPrinter("E\r\n");
                                    slot = 0;
                                }
                            }
                            else
                            {
                                if (st.bCopyDataBase)
                                    SendDbaseCopy(crow, st.CopyField);
                                if (st.bNumberDataBase)
                                    st.Number = GetDbaseNumber(crow, st.NumberField);
                                for (var l = 0; l < st.Number; l++)
                                {
                                    PrintJob.SendStringToPrinter("^L\r\n");
                                    if (!string.IsNullOrEmpty(DateFormat))
                                    {
                                        PrintJob.SendStringToPrinter("D" + DateFormat + "\r\n");
                                    }
                                    if (!string.IsNullOrEmpty(TimeFormat))
                                    {
                                        PrintJob.SendStringToPrinter("T" + TimeFormat + "\r\n");
                                    }
                                    UpdateVariableFormatAll();
                                    for (int i = 0; i < total; i++)
                                    {
                                        for (int j = sum - 1; j >= 0; j--)
                                        {
                                            item = qlabel[j];
                                            item.PrintToStringDBase(crow, lo[i].X, lo[i].Y);
                                        }
                                    }
                                        UpdateSerialFormatAll(1);
                                    PrintJob.SendStringToPrinter("E\r\n");
                                }
                            }
                        }
                        rowPosition++;
                    }
                    if (number > 1)
                    {
                        if (slot > 0)
                            PrintJob.SendStringToPrinter("E\r\n");
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the column whose index is the number written after the first two characters of
        /// field, and sends '^C' plus that cell's text. An empty cell sends nothing, and any parse
        /// or lookup failure is swallowed.
        /// </summary>
        internal static void SendDbaseCopy(DataRow crow, string field)
        {
            try
            {
                int i = Int16.Parse(field.Substring(2));
                string value = crow[i].ToString();
                if (string.IsNullOrEmpty(value))
                    return ;
                PrintJob.SendStringToPrinter("^C" + value + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the same column lookup and returns the cell read as decimal by ConvertHD2Int; an
        /// empty cell or any failure gives 1. The read is lenient: letters count as digit values 10
        /// to 35, and other characters reset the total. So ' 12' gives 12 and '1.5' gives 5.
        /// </summary>
        internal static int GetDbaseCopy(DataRow crow, string field)
        {
            try
            {
                int i = Int16.Parse(field.Substring(2));
                string value = crow[i].ToString();
                if (string.IsNullOrEmpty(value))
                    return 1;
                return (ConvertHD2Int(value, 10));
            }
            catch
            {
                return 1;
            }
        }
        /// <summary>
        /// Same as GetDbaseCopy, used for st.Number. A cell of 0 gives 0, so that row's repeat loop
        /// prints no form.
        /// </summary>
        internal static int GetDbaseNumber(DataRow crow, string field)
        {
            try
            {
                int i = Int16.Parse(field.Substring(2));
                string value = crow[i].ToString();
                if (string.IsNullOrEmpty(value))
                    return 1;
                return (ConvertHD2Int(value, 10));
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        ///   decode a comma-seperated string to 1-0 table ex: str="3,11-20,21-30", count=100, 
        ///   decoded to table[3]=1,table[11--20]=1,table[21-30]=1
        /// </summary>
        /// <param name="rl"></param>
        /// <param name="cnt"></param>
        /// <returns></returns>
        internal static int[] runlen_decode(string rl, int cnt)
        {
            // Null or empty input returns null. Otherwise cnt slots start at 0, and 'None' or
            // 'All' set no slot or every slot. Other input is split on commas into single 0-based
            // indices or 'first-last' ranges, and a last past the end is clamped to cnt - 1.
            // Example with cnt 10: '1,3-5,8-20' marks 1, 3, 4, 5, 8 and 9. A start at or past cnt,
            // or a part with two dashes, returns what was marked so far. A part that isn't a
            // number throws from Convert.ToInt32.
            if (rl == null || rl == "")
                return null;
            int[] table = new int[cnt];
            int i = 0;
            for (i = 0; i < cnt; i++)
                table[i] = 0;
            if (rl == "None")
                return table;
            if (rl == "All")
            {
                for (i = 0; i < cnt; i++)
                    table[i] = 1;
                return table;
            }
            string[] cstr = rl.Split(',');
            foreach (string sstr in cstr)
            {
                string[] ssstr = sstr.Split('-');
                int first = Convert.ToInt32(ssstr[0]);
                int last = first;
                if (first >= cnt)
                    return table;
                if (ssstr.Length > 2)
                    return table;
                if (ssstr.Length == 2)
                {
                    last = Convert.ToInt32(ssstr[1]);
                }
                if (last >= cnt)
                    last = cnt - 1;
                for (int j = first; j <= last; j++)
                {
                    table[j] = 1;
                }
            }
            return table;
        }

        //clear all the graphics 
        public bool Clear()
        {
            // Empties the shapes and the V# lines but keeps the formats, the table and the undo
            // history. Returns true only when there were shapes to remove.
            if (VariableOpFormat.Count > 0)
                VariableOpFormat.Clear();
            if (qlabel.Count > 0)
            {
                qlabel.Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Out-of-range indices return null instead of throwing.
        /// </summary>
        public GraphicShape this [int index]
        {
            get
            {
                if (index < 0 || index >= qlabel.Count)
                    return null;
                return qlabel[index];
            }
        }

        /// <summary>
        ///   Add a graphicshape to this labelform
        /// </summary>
        public void Add(GraphicShape obj)
        {
            // New shapes go on top at index 0 and are recorded with a CreateCommand. Unlike shapes
            // parsed by Add(string), they are not put into GraphicRef.
            qlabel.Insert(0, obj);
            var createCommand = new CreateCommand(obj, qlabel);
            _undoRedo.AddCommand(createCommand);
        }

        /// <summary>
        ///   Convert a command to a graphicshape and store it in the list
        /// </summary>
        public void Add(string command)
        {
            // The first character of the line picks what it holds, so the line must not be empty.
            // Shape lines insert at 0, so replaying a saved file in order leaves its last shape on
            // top. C, D, T and numbered V lines set formats, and V# lines are kept for
            // ParseVariableOp. S and U lines and unknown letters are ignored. Nothing here is
            // recorded for undo.
            string szField;
            GraphicShape gshape = null;
            string[] cfields = command.Split(',');
            switch (command[0])
            {
                case 'A':
                    gshape = new Text(command);
                    qlabel.Insert(0, gshape);
                     GraphicRef.Add((Graphic)gshape);
                    break;
                case 'B':
                    if(command[1]=='5')
                      gshape = new GS1DataBar(command);
                    else
                        gshape = new BarCode(command);
                    qlabel.Insert(0, gshape);
                    GraphicRef.Add((Graphic)gshape);
                    break;
                case 'C':
                    szField = cfields[0].Substring(1);
                    int index = Convert.ToInt32(szField);
                    // Indices 0 to 9 take up "Cn," (3 characters) and 10 and up take "Cnn," (4),
                    // so the remainder is the format itself.
                    if (index >= MaxSerial)
                        break;
                    // Example: 'C3,0001,+1,prompt' stores '0001,+1,prompt' in SerialFormat[3].
                    if (index < 10)
                        SerialFormat[index] = command.Substring(3);
                    else
                        SerialFormat[index] = command.Substring(4);
                    break;
                case 'D':
                    DateFormat = command.Substring(1);
                    break;
                case 'L':
                    gshape = new Line(command);
                    qlabel.Insert(0, gshape);
                    break;
                case 'M':
                    gshape = new MaxiCode(command);
                    qlabel.Insert(0, gshape);
                    GraphicRef.Add((Graphic)gshape);
                    break;
                case 'R':
                    gshape = new QRectangle(command);
                    qlabel.Insert(0, gshape);
                    break;
                case 'S':
                case 'U':
                    break;
                case 'T':
                    TimeFormat = command.Substring(1);
                    break;

                case 'V':
                    // A digit after V marks a numbered variable, '#' an operation line, and
                    // anything else a text shape. Numbered variables always skip four characters,
                    // which fits the two-digit 'Vnn,' form the builders write. Example:
                    // 'V03,tw,Variable03,jl' stores 'tw,Variable03,jl'.
                    if (char.IsDigit(cfields[0][1]))
                    {
                        szField = cfields[0].Substring(1);
                        int Vindex = Convert.ToInt32(szField);
                        if (Vindex >= MaxVariable)
                            break;
                        VariableFormat[Vindex] = command.Substring(4);
                    }
                    else if(cfields[0][1] == '#')
                    {
                        VariableOpFormat.Add(command);
                    }
                    else 
                    {
                        gshape = new Text(command);
                         qlabel.Insert(0, gshape);
                         GraphicRef.Add((Graphic) gshape);
                    }
                    break;
                case 'Y':
                    gshape = new Image(command);
                    qlabel.Insert(0, gshape);
                    break;
            }
        }

        /// <summary>
        /// Creates the two-dimensional code shapes whose data comes as a separate string. 'PM'
        /// makes MicroPdf417, any other 'P' Pdf417, 'W' QRCode, 'X' DataMatrix and 'Z' Aztec. Each
        /// goes on top and into GraphicRef; other first letters are ignored, and nothing is
        /// recorded for undo.
        /// </summary>
        public void Add(string command, string data)
        {
            Graphic gshape = null;
            QRCode QRshape = null;
            DataMatrix DMshape = null;
            switch (command[0])
            {
                case 'P':
                    if (command[1] == 'M')
                    { 
                        gshape = new MicroPdf417(command);
                        gshape.Data = data;
                        qlabel.Insert(0, gshape);
                         GraphicRef.Add(gshape);
                    }
                    else 
                    {
                        gshape = new Pdf417(command);
                        gshape.Data = data;
                        qlabel.Insert(0, gshape);
                         GraphicRef.Add(gshape);
                    }
                    break;
                case 'W':
                    QRshape = new QRCode(command);
                    QRshape.Data = data;
                    qlabel.Insert(0, QRshape);
                    GraphicRef.Add(QRshape);
                    break;
                case 'X':
                    DMshape = new DataMatrix(command);
                    DMshape.Data = data;
                    qlabel.Insert(0, DMshape);
                    GraphicRef.Add(DMshape);
                    break;
                case 'Z':
                    gshape=new Aztec(command);
                    gshape.Data = data;
                    qlabel.Insert(0, gshape);
                    GraphicRef.Add(gshape);
                    break;
            }
        }

        /// <summary>
        /// convert variable format eg. format="tw,Variable02,jl,value,mode"
        ///                       mode "0": prompt for the value every time
        ///                       mode "1": prompt once, then the mode becomes "2"
        ///                       mode "2": keep the value without prompting
        /// </summary>

        internal static string UpdateVariableFormat(string f)
        {
            // Missing fields default to alignment 'jl', an empty value and mode '0'. With six or
            // more fields, everything between the alignment and the last field is joined back with
            // commas as the value. Example: 'tw,V1,jl,a,b,1' gives value 'a,b' and mode '1'.
            string szAlign;
            string szValue;
            string szMode;
            string[] vfields = f.Split(',');
            if (vfields.Length < 2) return null;
            string Field = vfields[0];
            string FieldStr = vfields[1];
            if (vfields.Length == 2)
            {
                szAlign = "jl";
                szValue = "";
                szMode = "0";
            }
            else if (vfields.Length == 3)
            {
                szAlign = vfields[2];
                szValue = "";
                szMode = "0";
            }
            else if (vfields.Length == 4)
            {
                szAlign = vfields[2];
                szValue = vfields[3];
                szMode = "0";
            }
            else if (vfields.Length == 5)
            {
                szAlign = vfields[2];
                szValue = vfields[3];
                szMode = vfields[4];
            }
            else
            {
                szAlign = vfields[2];
                szValue = vfields[3];
                for (int i = 4; i < vfields.Length - 1; i++)
                {
                    szValue += "," + vfields[i];
                }
                szMode = vfields[vfields.Length - 1];
            }
            // Cancelling the box keeps the previous value. OK with an empty box stores a single
            // space. Any mode other than 0 or 1 skips the prompt and is kept unchanged.
            if (szMode == "0")
            {
                var result = InputBox.Show(FieldStr, "Variable", szValue);

                if (result.ReturnCode == DialogResult.OK)
                {
                    if (string.IsNullOrEmpty(result.Text))
                        szValue = " ";
                    else
                        szValue = result.Text;
                }
            }
            else if (szMode == "1")
            {
                var result = InputBox.Show(FieldStr, "Variable", szValue);

                if (result.ReturnCode == DialogResult.OK)
                {
                    if (string.IsNullOrEmpty(result.Text))
                        szValue = " ";
                    else
                        szValue = result.Text;
                }
                szMode = "2";
            }

            // The result always has five fields, so a two-field input comes back as
            // 'field,prompt,jl,value,mode'.
            return Field + "," + FieldStr + "," + szAlign + "," + szValue + "," + szMode;


        }



        /// <summary>
        ///   Step a serial format by n increments.
        ///   eg: format="0001,+1,prompt", n=1 gives "0002,+1,prompt"
        ///   a leading 'A' marks a hexadecimal serial, a leading 'C' a base 36 serial
        /// </summary>
        internal static string UpdateSerialFormat(string f, int n)
        {
            // Steps the counter in the first field by the second field's step times n, in the
            // counter's radix, keeping its width. Example: '0099,+1,prompt' with n 1 gives
            // '0100,+1,prompt'. The hex counter 'A00FF,+1' gives 'A0100,+1,prompt', with the
            // missing third field filled in as 'prompt'. A '-' sign subtracts instead. A first
            // character other than a digit, space, A or C returns null, and UpdateSerialFormatAll
            // stores that null.
            char ch;
            bool bFiller = false;
            char sign;
            int stepValue;
            string step = "";
            string ssnumber;
            int radix;
            string[] cfields = f.Split(',');
            if (cfields.Length < 2) return null;
            ch = cfields[0][0];
            if (ch >= '0' && ch <= '9')
            {
                // decimal serial
                ssnumber = cfields[0];
                radix = 10;
                bFiller = false;
            }
            else if (ch == ' ')
            {
                // decimal serial with leading spaces instead of zeros
                ssnumber = cfields[0];
                radix = 10;
                bFiller = true;
            }
            else if (ch == 'A' || ch == 'a')
            {
                ssnumber = cfields[0].Substring(1);
                radix = 16;
                bFiller = ssnumber[0] == ' ';
            }
            else if (ch == 'C' || ch == 'c')
            {
                ssnumber = cfields[0].Substring(1);
                radix = 36;
                bFiller = ssnumber[0] == ' ';
            }
            else
            {
                return null;
            }
            sign = cfields[1][0];
            string svalue = cfields[1].Substring(1);
            string prompt;
            if (cfields.Length < 3)
                prompt = "prompt";
            else
                prompt = cfields[2];
            // The step is read in the counter's own radix, so '+A' on a hex counter steps by 10.
            // The product is turned back into digits for the digit-by-digit add.
            stepValue = ConvertHD2Int(svalue, radix) * n;
            step = ConvertInt2HD(stepValue, radix);
            if (sign == '+')
                ssnumber = HexDecimalAdd(ssnumber, step, radix);
            else
                ssnumber = HexDecimalSub(ssnumber, step, radix);
            // Padding spaces count as zeros in the digit arithmetic, so the sum has leading zeros
            // that LeadingSpace turns back into spaces. Example: '  42' plus 1 gives '0043' and
            // then '  43'.
            if (bFiller)
                ssnumber = LeadingSpace(ssnumber);
            if (radix == 10)
                return ssnumber + "," + cfields[1] + "," + prompt;
            else
                return ch + ssnumber + "," + cfields[1] + "," + prompt;
        }

        internal static string LeadingSpace(string ser)
        {
            int i = 0;
            string nser = "";
            // The last digit is always kept, so "0042" becomes "  42" and "0000" becomes "   0".
            while (i < ser.Length - 1 && ser[i] == '0')
            {
                nser += ' ';
                i++;
            }
            nser += ser.Substring(i);
            return nser;
        }

        /// <summary>
        ///   Step all serial formats of the current label form by n increments
        /// </summary>
        internal void UpdateSerialFormatAll(int n)
        {
            // Each non-null counter is replaced in place. The print and image methods call this
            // once per printed label or form.
            for (int i = 0; i < MaxSerial; i++)
            {
                if (SerialFormat[i] != null)
                    SerialFormat[i] = UpdateSerialFormat(SerialFormat[i], n);
            }
        }
        /// <summary>
        ///   Updates all variable formats of the current label form,
        ///   prompting for their values where needed.
        ///   this function should be called before printing starts.
        /// </summary>
        internal void UpdateVariableFormatAll()
        {
            // Each non-null variable in mode 0 or 1 opens a blocking input box, so printing waits
            // for the user here.
            for (int i = 0; i < MaxVariable; i++)
            {
                if (VariableFormat[i] != null)
                    VariableFormat[i] = UpdateVariableFormat(VariableFormat[i]);
            }
        }

        /// <summary>
        /// input format:tw,Variable01,jl,userinput,1
        /// output format:tw,Variable01,jl,newvalue,modeflag
        /// </summary>
        internal string ModifyVariable(string format, string value, int PromptMode)
        {
            // Rebuilds a variable as "field,prompt,align,value,mode", the order UpdateVariableFormat
            // reads. A null value gives "0". Any fields after the alignment are dropped.
            if (format == null) return null;
            string[] vfields = format.Split(',');
            string pt = "0";
            if (vfields.Length < 2) return null;
            string Field = vfields[0];
            string FieldStr = vfields[1];
            string S_L_R;
            if (vfields.Length == 2)
            {
                S_L_R = "jl";
                if (value != null)
                    pt = value;
            }
            else if (vfields.Length == 3)
            {
                S_L_R = vfields[2];
                if (value != null)
                    pt = value;
            }
            else
            {
                S_L_R = vfields[2];
                if (value != null)
                    pt = value;
            }
            // Example: ('tw,V1,jr,old,0', 'new', 2) gives 'tw,V1,jr,new,2'. ParseVariableOp passes
            // a null value, so applying a V#SET also resets the stored value to '0'.
            return Field + "," + FieldStr + "," + S_L_R + "," + pt + "," + PromptMode;
        }

        /// <summary>
        /// Applies each stored 'V#SET,type,Vn' line to VariableFormat[n]: PROMPTONCE sets mode 1,
        /// UNPROMPT mode 2, and any other type mode 0. The index is read after the first character
        /// of the third field, so 'V#SET,UNPROMPT,V05' targets 5. A null format stays null. A line
        /// with fewer than three fields stops all later lines, and other operation codes are
        /// ignored.
        /// </summary>
        internal void ParseVariableOp()
        {
            if (VariableOpFormat.Count <= 0) return;
            foreach (string operand in VariableOpFormat) 
            {
                string[] vfields = operand.Split(',');
                if (vfields.Length < 3) return;
                string opCode = vfields[0];
                switch(opCode)
                {
                    case "V#SET":
                        string type = vfields[1];
                        int argIndex = Convert.ToInt32(vfields[2].Substring(1));
                        if (argIndex >= 0 && argIndex < MaxVariable) 
                        {
                            int mode;
                            if (type == "PROMPTONCE")
                                mode = 1;
                            else if (type == "UNPROMPT")
                                mode = 2;
                            else
                                mode = 0;
                            VariableFormat[argIndex] = ModifyVariable(VariableFormat[argIndex], null, mode); 
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        internal static string Reverse(string str)
        {
            int n = str.Length;
            var reversedChars = new char[n];
            for (int i = 0; i < n; i++)
                reversedChars[i] = str[n - 1 - i];
            return new string(reversedChars);
        }

        /// <summary>
        /// Turns a digit string into digit values, least significant first, so index 0 holds the
        /// last character. Digits map to 0-9, letters of either case to 10-35, and any other
        /// character, such as a padding space, to 0. Example: '1F' gives [15, 1].
        /// </summary>
        internal static int[] ReverseHD2Int(string str)
        {
            int n = str.Length;
            var tmpInt = new int [n];
            char ch;
            for (int i = 0; i < n; i++)
            {
                ch = str[n - 1 - i];
                if (ch >= '0'&&ch<='9')
                    tmpInt[i] = ch - '0';
                else if (ch >= 'A'&&ch<='Z')
                    tmpInt[i] = ch - 'A' + 10;
                else if (ch >= 'a'&&ch<='z')
                    tmpInt[i] = ch - 'a' + 10;
                else
                    tmpInt[i] = 0;
            }
            return tmpInt;
        }

        /// <summary>
        /// Reads most significant digit first, with total = total × radix + digit. Letters are
        /// accepted even above the radix, so 'Z' adds 35 in radix 10. Any other character resets
        /// the total, so only the part after the last such character counts. Empty input gives 0.
        /// </summary>
        internal static int ConvertHD2Int(string str, int radix)
        {
            int n = str.Length;
            char ch;
            var tmpInt = 0;
            for (int i = 0; i < n; i++)
            {
                ch = str[i];
                if (ch >= '0' && ch <= '9')
                    tmpInt = (tmpInt * radix + ch - '0');
                else if (ch >= 'A' && ch <= 'Z')
                    tmpInt = (tmpInt * radix + ch - 'A' + 10);
                else if (ch >= 'a' && ch <= 'z')
                    tmpInt = (tmpInt * radix + ch - 'a' + 10);
                else
                    tmpInt = 0;
            }
            return tmpInt;
        }

        /// <summary>
        /// Builds digits least significant first by remainder and division, then reverses them,
        /// using uppercase letters for values 10 and up. Example: 255 in radix 16 gives 'FF', and 0
        /// gives '0'. The loop allows at most 20 digits, more than any int needs in radix 10 or
        /// above.
        /// </summary>
        internal static string ConvertInt2HD(int q, int radix)
        {
            string digits = "";
            int x = 0;
            int t = q;
            for (int i = 0; i < 20; i++)
            {
                x = t % radix;
                if (t >= radix)
                {
                    t /= radix;
                    if (x <= 9)
                        digits += (char)(x + '0');
                    else
                        digits += (char)(x - 10 + 'A');
                }
                else
                {
                    if (t <= 9)
                        digits += (char)(t + '0');
                    else
                        digits += (char)(t - 10 + 'A');
                    break;
                }
            }
            return Reverse(digits);
        }

        /// <summary>
        /// Adds s1 to d1 digit by digit from the right with carry. The result has exactly d1's
        /// length: digits of s1 past that length are ignored and a final carry is dropped, so '99'
        /// plus '1' gives '00'. Output letters are uppercase, and padding spaces in d1 come back as
        /// '0'.
        /// </summary>
        internal  static string HexDecimalAdd(string d1, string s1, int radix)
        {
            int c = 0;
            int tmp;
            string digits = "";
            var nl = new int[d1.Length];
            var L1 = ReverseHD2Int(d1);
            var L2 = ReverseHD2Int(s1);
            for (int i = 0; i < L1.Length; i++)
            {
                if (i >= L2.Length)
                    tmp = 0;
                else
                    tmp = L2[i];
                nl[i] = L1[i] + tmp + c;
                if (nl[i] >= radix)
                {
                    c = 1;
                    nl[i] = nl[i] % radix;
                    if (nl[i] <= 9)
                        digits += (char)(nl[i] + '0');
                    else
                        digits += (char)(nl[i] - 10 + 'A');
                }
                else
                {
                    c = 0;
                    if (nl[i] <= 9)
                        digits += (char)(nl[i] + '0');
                    else
                        digits += (char)(nl[i] - 10 + 'A');
                }
            }
            return Reverse(digits);

        }

        /// <summary>
        /// Subtracts digit by digit with borrow, keeping d1's length. A result below zero wraps
        /// around, so '000' minus '1' gives '999' in radix 10 and 'FFF' in radix 16.
        /// </summary>
        internal  static string HexDecimalSub(string d1, string s1, int radix)
        {
            int c = 0;
            int tmp;
            string digits = "";
            var nl = new int[d1.Length];
            var L1 = ReverseHD2Int(d1);
            var L2 = ReverseHD2Int(s1);
            for (int i = 0; i < L1.Length; i++)
            {
                if (i >= L2.Length)
                    tmp = 0;
                else
                    tmp = L2[i];
                nl[i] = L1[i] - tmp - c;
                if (nl[i] < 0)
                {
                    c = 1;
                    nl[i] = nl[i] + radix;
                    if (nl[i] <= 9)
                        digits += (char)(nl[i] + '0');
                    else
                        digits += (char)(nl[i] - 10 + 'A');
                }
                else
                {
                    c = 0;
                    if (nl[i] <= 9)
                        digits += (char)(nl[i] + '0');
                    else
                        digits += (char)(nl[i] - 10 + 'A');
                }
            }
            return Reverse(digits);
        }

        /// <summary>
        /// Turns digit values stored least significant first back into a string, most significant
        /// first, so [15, 1] gives '1F'. A negative value returns null.
        /// </summary>
        internal static string ReverseInt2HD(int[] arr)
        {
            int n = arr.Length;
            string digits = "";
            for (int i = 0; i < n; i++)
                if (arr[n - 1 - i] >= 0 && arr[n - 1 - i] <= 9)
                    digits += (char)(arr[n - 1 - i] + '0');
                else if (arr[n - 1 - i] >= 10)
                    digits += (char)(arr[n - 1 - i] - 10 + 'A');
                else return null;

            return digits;
        }
        /// <summary>
        /// Takes the value first, then the format. It sets the value and resets the mode to 0, so
        /// UpdateVariableFormat prompts for it every time. Fields after the alignment are dropped.
        /// Example: ('abc', 'tw,V1,jr,old,2') gives 'tw,V1,jr,abc,0'.
        /// </summary>
        public static String ModifyVariable(string value, string format)
        {
            if (format == null) return null;
            string[] vfields = format.Split(',');
            string pt;
            if (vfields.Length < 2) return null;
            string Field = vfields[0];
            string FieldStr = vfields[1];
            string S_L_R;
            if (vfields.Length == 2)
            {
                S_L_R = "jl";
                pt = value;
            }
            else if (vfields.Length == 3)
            {
                S_L_R = vfields[2];
                pt = value;
            }
            else
            {
                S_L_R = vfields[2];
                pt = value;
            }
            return Field + "," + FieldStr + "," + S_L_R + "," + pt + ",0";
        }

        /// <summary>
        /// input format: "tw,Variable11,jl,value,0"
        /// output format:"value"
        /// </summary>
        public static string GetVariable(string format)
        {
            // Returns the fourth field. A format with only a field, prompt and alignment gives
            // '0', and fewer than two fields gives null. A value stored with commas comes back cut
            // at its first comma, so 'tw,V1,jl,a,b,1' gives 'a'.
            if (format == null) return null;
            string[] vfields = format.Split(',');
            if (vfields.Length < 2) return null;
            if (vfields.Length <= 3) return "0";
            return vfields[3];
        }

        /// <summary>
        /// Names the three counter radixes that UpdateSerialFormat handles: decimal, hexadecimal
        /// with an 'A' prefix and base 36 with a 'C' prefix.
        /// </summary>
        internal enum Radix
        {
            S10 = 0,
            S16 = 1,
            S36 = 2
        }

    }
}

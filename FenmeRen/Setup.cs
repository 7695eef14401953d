using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace FenmeRen
{
    /// <summary>
    /// Stores configuration settings associated with the Layout class. i.e Label Type, Length, Text Speed...
    /// </summary>
    [XmlInclude(typeof(Layout))]
    [Serializable]
    public class Setup
    {
        /// <summary>
        /// Gets and sets configuration settings associated with a Layout object.
        /// </summary>
        public Layout Layout { get; set; }

        /// <summary>
        /// Gets and sets the description of the label design.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets and sets the unit used on the label design.
        /// </summary>
        public Unit UnitType { get; set; }
        /// <summary>
        /// Gets and sets the dpi of the printer in pixels.
        /// </summary>
        public float Dpi { get; set; }
        /// <summary>
        /// Gets and sets the label length of the label design in pixels.
        /// </summary>
        [XmlAttribute]
        public int LabelLength { get; set; }
        /// <summary>
        /// Gets and sets the label width of the label design in pixels.
        /// </summary>
        [XmlAttribute]
        public int LabelWidth { get; set; }
        /// <summary>
        /// Gets and sets the left margin of the labels in pixels.
        /// </summary>
        [XmlAttribute]
        public int LeftMargin { get; set; }
        /// <summary>
        /// Gets and sets the top margin of the labels in pixels
        /// </summary>
        [XmlAttribute]
        public int TopMargin { get; set; }
        /// <summary>
        /// Supported values are: 0-Continuous (with Gap length setting) 1-Continuous (no gap/line) 2-Black mark 3-Die cut.
        /// </summary>
        [XmlAttribute]
        public int LabelType { get; set; }
        /// <summary>
        /// Gets and sets the gap in pixels between the labels.
        /// </summary>
        [XmlAttribute]
        public int GapLength { get; set; }
        /// <summary>
        /// Gets and sets the feed length in pixels between the labels. This property applys when LabelType is set as Continuous (no gap / line).
        /// </summary>
        [XmlAttribute]
        public int FeedLength { get; set; }

        /// <summary>
        /// Gets and sets the positive or negative behaviour for Zero Point.
        /// </summary>
        [XmlAttribute]
        public char ZSign { get; set; }

        /// <summary>
        /// Gets and sets the size in pixels from the top of the black mark on the label to the edge that line up with printhead line.
        /// This property applys when LabelType is set as Black Mark.
        /// </summary>
        [XmlAttribute]
        public int BlackMark { get; set; }
        /// <summary>
        /// Adjusts the vertical start of print position in pixels without altering the height of the designed label. Unit: pixels.
        /// </summary>
        [XmlAttribute]
        public int Position { get; set; }
        /// <summary>
        /// Gets and sets the print speed.
        /// </summary>
        [XmlAttribute]
        public int Speed { get; set; }
        /// <summary>
        /// Gets and sets the number of copies printed when formatted.
        /// </summary>
        [XmlAttribute]
        public int Copy { get; set; }

        /// <summary>
        /// Gets and sets the value that synchroniz the number of label printed at once.
        /// </summary>
        [XmlAttribute]
        public bool bCopyDataBase { get; set; }
        /// <summary>
        /// Gets and sets the field in the database that the value of copy will sync with.
        /// </summary>
        [XmlAttribute]
        public string CopyField { get; set; }
        
        

        /// <summary>
        /// Gets and sets the Strip. Supported values are: 0-No Strip 1-Strip.
        /// </summary>
        [XmlAttribute]
        public int Stripper { get; set; }
        /// <summary>
        /// Gets and sets the labels per cut. This property applies for continuous feed roll and when you are using a cutter. In other words, if LabelsPerCut = 5, The cutter commands the printer to stop every 5 labels. Supported values for EPL printer: 0 – 9999, Supported values for EZPL printer: 0 – 999.The default value is 0 (UNLIMITED).
        /// </summary>
        [XmlAttribute]
        public int LabelsPerCut { get; set; }

        /// <summary>
        /// Gets and sets the label rotateion. Any value greater than 50 is used as rotate label 180 degrees.
        /// </summary>
        [XmlAttribute]
        public int Rotate180 { get; set; }
        /// <summary>
        /// Gets and sets value that printer wait for before sending info to form feed. Supported values is 12 - 999.
        /// </summary>
        [XmlAttribute]
        public int Stop { get; set; }

        /// <summary>
        /// Gets and sets the darkness of the label design. Supported values: Rh printheads 0-15 (dark), Rf printheads 0-30 (dark).
        /// </summary>
        [XmlAttribute]
        public int Darkness { get; set; }
        /// <summary>
        /// Gets and sets the number of labels the printer will print when formatted. This number is multiplied by the copies number. Supported values are: 1 - 9999.
        /// </summary>
        [XmlAttribute]
        public int Number { get; set; }

        /// <summary>
        /// Gets and sets the value that synchroniz the number of label printed at once.
        /// </summary>
        [XmlAttribute]
        public bool bNumberDataBase { get; set; }
        /// <summary>
        /// Gets and sets the field in the database that the value of copy will sync with.
        /// </summary>
        [XmlAttribute]
        public string NumberField { get; set; }
        /// <summary>
        /// Gets and sets the print mode. Supported values are: 0-Thermal Transfer 1-Direct Print.
        /// </summary>
        [XmlAttribute]
        public int PrintMode { get; set; }
        /// <summary>
        /// Gets the label height of the label design in pixels.
        /// </summary>
        public int _HeightInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * LabelLength), 0); } }
        /// <summary>
        ///  Gets the label width of the label design in pixels.
        /// </summary>
        public int _WidthInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * LabelWidth), 0); } }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so a product of 2.5 becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        internal int _PositionInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * Position), 0); } }
        internal int _GapLengthInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * GapLength), 0); } }
        internal int _FeedLengthInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * FeedLength), 0); } }
        internal int _BlackMarkInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * BlackMark), 0); } }
        /// <summary>
        /// Gets the vertical gap setting of the label design in pixels.
        /// </summary>
        public int _VerGapInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * Layout.VerGap), 0); } }
        /// <summary>
        /// Gets the horizontal gap setting of the label design in pixels.
        /// </summary>
        public int _HorGapInPixel { get { return (int)Math.Round((GraphicShape.ConvertFactor(UnitType, Dpi) * Layout.HorGap), 0); } }

        /// <summary>
        /// Filled only by the GetCommand methods, and holds one printer command per entry.
        /// </summary>
        internal List<string> commands;

        /// <summary>
        /// Initializes the Setup
        /// </summary>
        public Setup()
        {
            commands = new List<string>();
            Description = "New label";
            LabelType = 1;
            LabelLength = 50;
            LabelWidth = 50;
            UnitType = Unit.Mm;
            Dpi = 200f;
            GapLength = 3;
            FeedLength = 10;
            Darkness = 5;
            PrintMode = 1;
            Speed = 20;
            Number = 1;
            Copy = 1;
            LabelsPerCut = 0;
            Stop = 12;
            BlackMark = 0;
            Position = 0;
            Stripper = 0;
            ZSign = '+';
            Rotate180 = 300;
            LeftMargin = 0;
            TopMargin = 0;
            // Layout is given this Setup instance, after all the defaults above have been set.
            Layout = new Layout(this);
            bCopyDataBase = false;
            CopyField = "None";
            bNumberDataBase = false;
            NumberField = "None";

        }

        /// <summary>
        /// Everything except EZPL, including any other language value, falls through to the EPL
        /// builder. The choice comes from the shared PrintJob.printerLanguage, not from this
        /// instance.
        /// </summary>
        internal void GetCommand()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                GetCommandEZPL();
            else GetCommandEPL();
        }

        /// <summary>
        /// EPL sizes go out in dots, converted from the design unit with the _…InPixel properties.
        /// EZPL further down sends the raw design values instead.
        /// </summary>
        internal void GetCommandEPL()
        {
            string sizeCommand = null;            
            // The list is rebuilt from scratch on each call, so earlier output never carries over.
            commands.Clear();
            switch (LabelType)
            {
                case 0:
                     // Vertical size
                    sizeCommand = "Q" + _HeightInPixel + "," + _GapLengthInPixel;
                    break;
                // For continuous stock with no gap, the feed length takes the place of the label
                // height, and the gap field is 0.
                case 1:
                     // Vertical size
                    sizeCommand = "Q" + _FeedLengthInPixel + ",0";
                    break;
                // Black mark form: height, mark size, then the zero-point sign placed directly in
                // front of the position, e.g. "Q400,24,+0".
                case 2:
                     // Vertical size
                    sizeCommand = "Q" + _HeightInPixel + "," + _BlackMarkInPixel + "," + ZSign + _PositionInPixel;
                    break;
                // This leaves sizeCommand as null, and that null is still added to the list below.
                case 3:
                    break;
            }
            commands.Add(sizeCommand);
            commands.Add("q" + _WidthInPixel);                  // Horizontal size (width)
            commands.Add("D" + Darkness.ToString());            // Heat
            commands.Add("S" + Speed.ToString());               // Print speed setting

            // "O" with no option letters comes first; each option that applies is then sent as its
            // own "O…" line.
            commands.Add("O");         // EPL mode
            if (PrintMode != 0) commands.Add("OD");                 // DT mode
            if (Stripper == 1) commands.Add("OP");      // Strip
            // Cutting every N labels and the "f" stop value are only sent when a cut count is set.
            // "fB" below is sent every time.
            if (LabelsPerCut != 0)
            {

                commands.Add("OC" + LabelsPerCut);
                commands.Add("f" + Stop.ToString());
            }

            // The reference point line is only sent when a margin is set, so at the 0/0 default it
            // is left out.
            if (TopMargin != 0 || LeftMargin != 0) commands.Add("R" + LeftMargin + "," + TopMargin);

            commands.Add("fB" + Stop.ToString());

            // Rotate180 acts only as a threshold here: anything above 50 (the default is 300)
            // turns the label 180 degrees.
            if (Rotate180 > 50) commands.Add("ZB");                          // Rotation 180
            else commands.Add("ZT");                                    // No rotation
        }

        /// <summary>
        /// These commands take LabelLength, GapLength and the other sizes as stored, with no unit
        /// conversion. Add reads the same formats back in.
        /// </summary>
        internal void GetCommandEZPL()
        {
            string sizeCommand = null;

            commands.Clear();
            switch (LabelType)
            {
                case 0:
                    sizeCommand = "^Q" + LabelLength + "," + GapLength;  // Vertical size
                    break;
                case 1:
                    sizeCommand = "^Q" + LabelLength + ",0," + FeedLength;   //Vertical size
                    break;
                case 2:
                    // EZPL puts the sign after the position ("…,0+"), while EPL puts it before.
                    sizeCommand = "^Q" + LabelLength + "," + BlackMark + "," + Position + ZSign;  //Vertical size
                    break;
                case 3:
                    break;
                // A LabelType outside 0–3 returns after Clear, so the list is left empty.
                default:
                    return;
            }
            commands.Add(sizeCommand);

            commands.Add("^W" + LabelWidth);                        //Horizontal size (width)
            commands.Add("^H" + Darkness);                             // Heat
            commands.Add("^P" + Number);                            // Print count
            commands.Add("^S" + Speed);                             // Speed
            // Modes
            if (PrintMode == 0) commands.Add("^AT");
            else commands.Add("^AD");
            commands.Add("^C" + Copy);                              // Copy
            commands.Add("^R" + LeftMargin);                        // Leftmargin
            // Positive or zero values get an explicit '+'. A negative value already has its '-',
            // so 5 gives "~Q+5" and -5 gives "~Q-5".
            if (TopMargin >= 0) commands.Add("~Q+" + TopMargin);                     // Topmargin
            else commands.Add("~Q" + TopMargin);
            commands.Add("^O" + Stripper);                          // Strip

            commands.Add("^D" + LabelsPerCut);                  // Cut
            commands.Add("^E" + Stop);                              // Timeout for Strip
            // The raw value is sent, unlike EPL, which reduces it to ZB or ZT.
            commands.Add("~R" + Rotate180);                         // Rotation
        }

        /// <summary>        
        /// Add a fomatted command to setup.
        /// </summary>
        /// <param name="command">Command to add in program language.</param>
        /// <returns>Whether or not the command was added</returns>
        public bool Add(string command)
        {
            string[] fields;

            // A null command throws here, because this check sits outside the try block. Strings
            // shorter than two characters are rejected without being parsed.
            if (command.Length < 2)
            {
                return false;
            }
            // A failed conversion or an index past the end of the string (e.g. "^A" alone) lands
            // in the catch block, which shows a message box and returns false. Fields assigned
            // before the failure stay changed.
            try
            {
                if (command[0] == '^')
                {
                    switch (command[1])
                    {
                        case 'A':
                            // Any letter other than T, and anything after it, counts as direct
                            // print mode.
                            if (command[2] == 'T') PrintMode = 0;
                            else PrintMode = 1;
                            // Every handled '^' command ends at case 'F', which returns true.
                            goto case 'F';
                        case 'E':
                            Stop = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'H':
                            Darkness = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'P':
                            Number = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'Q':
                            // The number of comma-separated fields decides the label type: two
                            // fields mean gap stock (type 0). Three fields mean feed or black
                            // mark, told apart by their last character.
                            fields = command.Split(',');
                            if (fields.Length == 2)
                            {
                                // LabelType is set before the numbers are parsed, so a bad number
                                // still leaves the type changed.
                                LabelType = 0;
                                LabelLength = Convert.ToInt32(fields[0].Substring(2));
                                GapLength = Convert.ToInt32(fields[1]);
                                goto case 'F';
                            }
                            if (fields.Length == 3)
                            {
                                LabelLength = Convert.ToInt32(fields[0].Substring(2));
                                // A trailing digit means the EZPL continuous form "^Q50,0,10". A
                                // trailing non-digit is taken as the zero-point sign of the
                                // black-mark form.
                                char lastChar = fields[2][fields[2].Length - 1];
                                if (char.IsDigit(lastChar))
                                {
                                    LabelType = 1;
                                    FeedLength = Convert.ToInt32(fields[2]);
                                }
                                else
                                {
                                    LabelType = 2;
                                    BlackMark = Convert.ToInt32(fields[1]);
                                    Position = Convert.ToInt32(fields[2].Substring(0, fields[2].Length - 1));
                                    ZSign = lastChar;
                                }
                                goto case 'F';
                            }
                            // Any other field count is rejected.
                            return false;
                        case 'S':
                            Speed = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'C':
                            Copy = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'R':
                            LeftMargin = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'O':
                            Stripper = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'D':
                            LabelsPerCut = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        case 'W':
                            LabelWidth = Convert.ToInt32(command.Substring(2));
                            goto case 'F';
                        // ^F, ^K and ^L are accepted as valid but change no setting.
                        case 'F':
                        case 'K':
                        case 'L':
                            return true;
                        default:
                            return false;
                    }
                }
                else if (command[0] == '~')
                    switch (command[1])
                    {
                        // A signed value such as "+5" or "-5" parses directly, matching what
                        // GetCommandEZPL writes.
                        case 'Q':
                            TopMargin = Convert.ToInt32(command.Substring(2));
                            break;

                        case 'R':
                            Rotate180 = Convert.ToInt32(command.Substring(2));
                            break;

                        // Unknown '~' commands are rejected. Recognised ones break out to the
                        // final return true.
                        default:
                            return false;
                    }
                else
                    return false;
            }
            catch
            {
                MessageBox.Show("Unable to convert setup command!" + command);
                return false;
            }
            return true;
        }
    }
}

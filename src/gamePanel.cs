/*
 * Runs the whole game in one form: a 10 ms timer drives input, gravity, line clearing, recording
 * and demo replay, and the paint handlers draw whatever the shared game map holds. Key presses are
 * only stored by the key handler and consumed on the next tick. Outside replay, each tick is in
 * one of three phases: the piece falls, full lines are found and flashed one at a time, or a new
 * piece is spawned from the preview. Start resets the map and begins a game, and Load Demo
 * replaces the frame list and replays it by tick number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace tetris.v4
{
    public class gamePanel : System.Windows.Forms.Form
    {
        private IContainer components;
        private Panel controlPanel;
        private Panel score;
        private Panel nextPiece;
        private PanelDoubledBuffered piecesPanel;
        private Button cmdStart;
        private Panel panelLogo;
        private Timer timer1;
        private Panel panelGameArea;
        private Button cmdLoadDemo;

        /// <summary>
        /// The single game state read by every paint handler and changed by the timer, the buttons
        /// and the controller; demo replay overwrites its fields frame by frame.
        /// </summary>
        private Memory tetrisGameMap = new Memory();
        private Controller controller = new Controller();

        /// <summary>
        /// True when no line check is pending; a piece end sets it false, and the scan sets it back
        /// once a pass from the bottom finds no full line, which lets the next tick spawn a new
        /// piece.
        /// </summary>
        private bool checkLinesEnded = true;

        /// <summary>
        /// Time of the last successful downward step; both the fall interval and the delay before a
        /// landed piece is ended are measured from it.
        /// </summary>
        private DateTime lastMove = DateTime.Now;
        /// <summary>
        /// Time of the last flash colour change; each flash stage waits at least 80 ms after it.
        /// </summary>
        private DateTime lastFlash = DateTime.Now;

        //Piece size in pixel
        private int currPieceSize = 0;

        //Last key pressed
        private string currkey = null;

        //Piece relased by the player
        private bool isRelasedPiece = false;

        //Last move has arrived to the bottom
        private bool isArrived = false;

        //piece end, controlling lines
        private bool checkingLines = false;

        //total line done
        private int totalLineDone = 0;

        //is flashing and which line is flashing
        private int lineToFlash = 0;
        /// <summary>
        /// While true, the line phase advances the flash of lineToFlash instead of scanning for
        /// another full line.
        /// </summary>
        private bool isFlashing = false;
        /// <summary>
        /// Flash stage from 0 to 4: stages 0 to 3 alternate the two flash colours and stage 4
        /// removes the line.
        /// </summary>
        private int currFlashStatus = 0;

        /// <summary>
        /// Counts timer ticks since Start or Load Demo; recorded frames are keyed by it and replay
        /// looks frames up by it.
        /// </summary>
        public int currTick = 0;

        /// <summary>
        /// Frames of the current game while recording, or the frames loaded for replay.
        /// </summary>
        public List<Recorder> recordGame = new List<Recorder>();
        /// <summary>
        /// While set, each tick only copies a recorded frame into the map; input, gravity and line
        /// checks are skipped.
        /// </summary>
        private bool isDemoMode = false;
        /// <summary>
        /// Set when a new piece cannot be placed; the tick then returns without turning the timer
        /// back on.
        /// </summary>
        private bool isGameOver = false;
        /// <summary>
        /// A frame is appended on each tick only while this is true.
        /// </summary>
        private bool record = false;

        /// <summary>
        /// The map is reset before the form is shown because the paint handlers read its arrays
        /// even before a game starts. The 10 ms interval only sets how often input and timing are
        /// checked; fall speed comes from comparing elapsed wall-clock time with the level
        /// interval.
        /// </summary>
        public gamePanel()
        {
            InitializeComponent();

            controller.resetMemoryArrays(this.tetrisGameMap);

            timer1.Interval = 10;
        }

        /// <summary>
        /// Runs the resize logic once at load so the board panel is sized and currPieceSize is set
        /// before the first paint; until then the cell size is 0.
        /// </summary>
        private void gamePanel_Load(object sender, EventArgs e)
        {
            gamePanel_Resize(null, null);
        }

        /// <summary>
        /// Next piece plane
        /// </summary>
        private void nextPiece_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            Brush brushText = new SolidBrush(Color.Black);

            string testo = "NEXT:";

            Font currFont = new Font("Verdana", 12);

            g.DrawString(testo, currFont, brushText, 45, 10);

            Brush currBrush = new SolidBrush(tetrisGameMap.pieceType2Color(tetrisGameMap.nextType));
            Pen currPen = new Pen(Color.Black);
            currPen.Width = 2;

            // Each set cell of the preview grid becomes a 20-pixel square offset by 50 pixels;
            // cell (1, 2) is drawn at (70, 90).
            for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
            {
                for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                {
                    if (tetrisGameMap.next[x, y])
                    {
                        int cooordinateX = x * 20 + 50;
                        int cooordinateY = y * 20 + 50;

                        g.FillRectangle(currBrush, cooordinateX, cooordinateY, 20, 20);
                        g.DrawRectangle(currPen, cooordinateX, cooordinateY, 20, 20);
                    }
                }
            }
        }

        /// <summary>
        /// Score panel
        /// </summary>
        private void score_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            Brush brushText = new SolidBrush(Color.Black);

            string currLine = string.Format("Lines: {0}", tetrisGameMap.currLines);
            string currScore = string.Format("Score: {0}", tetrisGameMap.currScore);
            // The shown level is LEVEL_OFFSET minus currLevel, so each decrement of currLevel
            // raises the displayed number by one.
            string currLevel = string.Format("Level: {0}", Memory.LEVEL_OFFSET - tetrisGameMap.currLevel);

            Font currFont = new Font("Courier new", 15);
            g.DrawString(currLine, currFont, brushText, 15, 20);
            g.DrawString(currScore, currFont, brushText, 15, 50);
            g.DrawString(currLevel, currFont, brushText, 15, 80);

            currFont = new Font("Verdana", 8);
            string currHelp = "Left move left\nRight move right\nUp increase level\nDown release piece\nEnter rotate";
            g.DrawString(currHelp, currFont, brushText, 15, 110);
        }

        /// <summary>
        /// The game
        /// </summary>
        private void piecesPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Pen currPenGrid = new Pen(Color.Black);
            currPenGrid.Width = 2;

            // Board cells hold 0 for empty and otherwise a pieceType value that picks the fill
            // colour; each cell is currPieceSize pixels square.
            for (int y = 0; y < Memory.SCREEN_LINES; y++)
            {
                for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
                {
                    int currPiece = tetrisGameMap.screen[x, y];
                    if (currPiece != 0)
                    {
                        Brush currBrush = new SolidBrush(tetrisGameMap.pieceType2Color((Memory.pieceType)currPiece));

                        int currX = x * currPieceSize;
                        int currY = y * currPieceSize;

                        g.FillRectangle(currBrush, currX, currY, currPieceSize, currPieceSize);
                        g.DrawRectangle(currPenGrid, currX, currY, currPieceSize, currPieceSize);
                    }
                }
            }

            //Draw moving piece
            Brush currBrushMovingPiece = new SolidBrush(tetrisGameMap.pieceType2Color(tetrisGameMap.currPieceType));

            // The falling piece is drawn over the board with its grid offset by currX and currY;
            // with currX 2, piece column 1 and a 20-pixel cell it lands at x = 60.
            for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
            {
                for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                {
                    if (tetrisGameMap.currPiece[x, y])
                    {
                        int currX = (x + tetrisGameMap.currX) * currPieceSize;
                        int currY = (y + tetrisGameMap.currY) * currPieceSize;

                        g.FillRectangle(currBrushMovingPiece, currX, currY, currPieceSize, currPieceSize);
                        g.DrawRectangle(currPenGrid, currX, currY, currPieceSize, currPieceSize);
                    }
                }
            }

            // Demo text wins when both flags are set; the text is centred horizontally and raised
            // 100 pixels above the vertical centre.
            if (isDemoMode || isGameOver)
            {
                Brush currBrush = null;
                string currText = null;

                if (isDemoMode)
                {
                    currBrush = new SolidBrush(Color.Orange);
                    currText = "DEMO";
                } else if (isGameOver)
                {
                    currBrush = new SolidBrush(Color.Red);
                    currText = "GAME OVER";
                }

                Font currFont = new Font("Verdana", 15);
                SizeF currSize = g.MeasureString(currText, currFont);

                int currX = (int)(piecesPanel.Width - currSize.Width) / 2;
                int currY = (int)(piecesPanel.Height - currSize.Height) / 2 - 100;

                g.DrawString(currText, currFont, currBrush, currX, currY);
            }
        }

        /// <summary>
        /// Fills the logo panel blue and centres the two-line credit text on it in yellow.
        /// </summary>
        private void panelLogo_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            Brush currBrush = new SolidBrush(Color.Blue);
            g.FillRectangle(currBrush, new Rectangle(0, 0, panelLogo.Width, panelLogo.Height));

            currBrush = new SolidBrush(Color.Yellow);

            string currText = "Tetris by Marco Bianchi 2017\n    Dedicato a Giulia";
            Font currFont = new Font("Verdana", 8);

            SizeF currSize = g.MeasureString(currText, currFont);

            g.DrawString(currText, currFont, currBrush, (panelLogo.Width - currSize.Width) / 2,
                    (panelLogo.Height - currSize.Height) / 2);
        }

        /// <summary>
        /// Sizes the board panel so it keeps the SCREEN_COLUMNS to SCREEN_LINES proportion inside
        /// panelGameArea, then centres it and derives the cell size.
        /// </summary>
        private void gamePanel_Resize(object sender, EventArgs e)
        {
            //Find a perfect size for game area with gridPanel
            bool done = false;

            int addedMargin = 50;

            // Each pass widens the margin by 50 pixels: one candidate takes the area height less
            // the margin and derives the width, the other takes the width and derives the height.
            // The integer division truncates the cell size, so the derived side is an exact
            // multiple of the column or line count. The taller candidate wins, and the loop ends
            // only when it fits strictly inside the area in both directions.
            while (!done)
            {
                int newHeightGame = panelGameArea.Height - addedMargin;
                int newWidthGame = newHeightGame / Memory.SCREEN_LINES * Memory.SCREEN_COLUMNS;

                int newWidthGame2 = panelGameArea.Width - addedMargin;
                int newHeightGame2 = newWidthGame2 / Memory.SCREEN_COLUMNS * Memory.SCREEN_LINES;

                int toAssignW = 0;
                int toAssignH = 0;

                if (newHeightGame2 > newHeightGame)
                {
                    toAssignH = newHeightGame2;
                    toAssignW = newWidthGame2;
                } else
                {
                    toAssignH = newHeightGame;
                    toAssignW = newWidthGame;
                }

                if (toAssignH < panelGameArea.Height && toAssignW < panelGameArea.Width)
                {
                    piecesPanel.Width = toAssignW;
                    piecesPanel.Height = toAssignH;

                    done = true;
                } else
                {
                    addedMargin += 50;
                }
            }

            //Center area
            piecesPanel.Left = (panelGameArea.Width - piecesPanel.Width) / 2;

            piecesPanel.Top = panelGameArea.Top + (panelGameArea.Height - piecesPanel.Height) / 2;

            // Cells are square and sized from the height, so when the height is not a multiple of
            // SCREEN_LINES a few pixels stay unused at the bottom.
            currPieceSize = piecesPanel.Height / Memory.SCREEN_LINES;

            //Force coplete refresh
            piecesPanel.Invalidate();
            score.Invalidate();
            nextPiece.Invalidate();
            panelLogo.Invalidate();
        }

        /// <summary>
        /// Remembers only the last arrow or Enter key; the next tick acts on it and clears it, so
        /// several presses between two ticks collapse into the last one, and any other key cancels
        /// a pending one. KeyPreview on the form lets it see keys before the child controls do.
        /// </summary>
        private void gamePanel_KeyDown(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Up:
                    currkey = "up";
                    break;
                case Keys.Down:
                    currkey = "down";
                    break;
                case Keys.Left:
                    currkey = "left";
                    break;
                case Keys.Right:
                    currkey = "right";
                    break;
                case Keys.Enter:
                    currkey = "enter";
                    break;
                default:
                    currkey = null;
                    break;
            }
        }

        private void cmdStart_Click(object sender, EventArgs e)
        {
            //Reset anche delle variabili di gestione
            tetrisGameMap.currLevel = Memory.LEVEL_FIRST;
            tetrisGameMap.currLines = 0;
            tetrisGameMap.currScore = 0;

            //Reset game map
            controller.resetMemoryArrays(tetrisGameMap);

            //Start next current piece
            tetrisGameMap.currX = 2;
            // A new piece starts at column 2, row 0 with no rotation, the same placement the tick
            // uses when it spawns the following pieces.
            tetrisGameMap.currY = 0;
            tetrisGameMap.currPieceType = tetrisGameMap.getRandomPiece();
            tetrisGameMap.currPieceRotation = Memory.pieceRotation.NO;

            //Waint 1 second to have new ghost piece
            System.Threading.Thread.Sleep(1000);

            //Next piece
            tetrisGameMap.nextType = tetrisGameMap.getRandomPiece();

            //Required for drawing
            tetrisGameMap.currPiece = tetrisGameMap.getPiece(tetrisGameMap.currPieceType, 
                tetrisGameMap.currPieceRotation);

            // The preview is built unrotated; the tick later clones it into the current piece and
            // sets the rotation to NO, so both agree.
            tetrisGameMap.next = tetrisGameMap.getPiece(tetrisGameMap.nextType, Memory.pieceRotation.NO);

            //Force coplete refresh
            piecesPanel.Invalidate();
            score.Invalidate();
            nextPiece.Invalidate();
            panelLogo.Invalidate();

            //Focus, otherwise it doesn't work with keys by the first piece
            piecesPanel.Focus();

            //reset
            isRelasedPiece = false;
            isArrived = false;
            checkingLines = false;
            checkLinesEnded = true;

            // Resetting lastMove here makes the first piece wait a full level interval before its
            // first step down.
            timer1.Enabled = true;
            lastMove = DateTime.Now;

            // Tick numbering restarts so the first frame of the new game gets tick 1, and a new
            // list drops any loaded demo.
            currTick = 0;
            recordGame = new List<Recorder>();

            // Clearing demo mode stops a running replay, because the tick checks it before
            // anything else.
            isDemoMode = false;
            isGameOver = false;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer stays off while a tick runs and is turned back on only on the paths that
            // continue; the end of a replay and game over return without it, which stops the loop
            // until Start or Load Demo enables it again.
            timer1.Enabled = false;

            currTick++;

            if (isDemoMode)
            {
                // Replay fetches the frame whose tick equals the current count; when none exists
                // the demo is over.
                Recorder currScreen = recordGame.Where(T => T.currTick == currTick).FirstOrDefault();

                if (currScreen == null)
                {
                    isDemoMode = false;
                    return;
                }

                // A frame stores the board only when it changed, so a null board keeps what an
                // earlier frame set.
                if (currScreen.screen != null)
                    tetrisGameMap.screen = (int[,])currScreen.screen.Clone();

                tetrisGameMap.currPiece = (bool[,])currScreen.currPiece.Clone();

                tetrisGameMap.currPieceType = currScreen.currPieceType;

                tetrisGameMap.next = (bool[,])currScreen.next.Clone();

                tetrisGameMap.nextType = currScreen.nextType;

                tetrisGameMap.currX = currScreen.currX;
                tetrisGameMap.currY = currScreen.currY;

                tetrisGameMap.currLevel = currScreen.currLevel;
                tetrisGameMap.currLines = currScreen.currLines;
                tetrisGameMap.currScore = currScreen.currScore;

                // The score and preview panels are repainted only when the next piece changed or
                // on the first tick, so during replay the score refreshes together with a new
                // preview.
                if (currScreen.currOp == Recorder.Operation.canghedNext || currTick == 1)
                {
                    score.Invalidate();
                    nextPiece.Invalidate();
                }

                piecesPanel.Invalidate();

                timer1.Enabled = true;
                return;
            }

            //Recording
            if (record)
            {
                // The first frame stores a full snapshot including the board, so replay has a
                // board to start from and later frames have one to compare with.
                if (recordGame.Count() == 0)
                {
                    Recorder newScreen = new Recorder();

                    newScreen.currOp = Recorder.Operation.noOp;

                    newScreen.screen = (int[,])tetrisGameMap.screen.Clone();
                    newScreen.currPiece = (bool[,])tetrisGameMap.currPiece.Clone();
                    newScreen.next = (bool[,])tetrisGameMap.next.Clone();
                    newScreen.currPieceType = tetrisGameMap.currPieceType;
                    newScreen.nextType = tetrisGameMap.nextType;
                    newScreen.currTick = currTick;
                    newScreen.currX = tetrisGameMap.currX;
                    newScreen.currY = tetrisGameMap.currY;
                    newScreen.currLevel = tetrisGameMap.currLevel;
                    newScreen.currLines = tetrisGameMap.currLines;
                    newScreen.currScore = tetrisGameMap.currScore;

                    recordGame.Add(newScreen);
                } else
                {
                    //Last screen
                    int maxPrevTick = recordGame.Where(T => T.screen != null)
                        .Select(T => T.currTick).Max();

                    // The comparison board comes from the newest frame that stored one, found as
                    // the highest tick with a non-null board.
                    Recorder prevScreen = recordGame.Where(T => T.currTick == maxPrevTick).FirstOrDefault();

                    Recorder newScreen = new Recorder();
                    // The board is stored only if any cell differs from that board.
                    if (newScreen.screenIsCanghed(prevScreen.screen, this.tetrisGameMap))
                        newScreen.screen = (int[,])tetrisGameMap.screen.Clone();

                    newScreen.currPiece = (bool[,])tetrisGameMap.currPiece.Clone();
                    newScreen.next = (bool[,])tetrisGameMap.next.Clone();
                    newScreen.currPieceType = tetrisGameMap.currPieceType;
                    newScreen.nextType = tetrisGameMap.nextType;

                    // The next-piece check compares with the frame of the previous tick instead,
                    // because every frame stores next.
                    prevScreen = recordGame.Where(T => T.currTick == currTick - 1).FirstOrDefault();

                    if (newScreen.nextIsCanghed(prevScreen.next, this.tetrisGameMap))
                        newScreen.currOp = Recorder.Operation.canghedNext;
                    else
                        newScreen.currOp = Recorder.Operation.noOp;

                    newScreen.currTick = currTick;
                    newScreen.currX = tetrisGameMap.currX;
                    newScreen.currY = tetrisGameMap.currY;

                    newScreen.currLevel = tetrisGameMap.currLevel;
                    newScreen.currLines = tetrisGameMap.currLines;
                    newScreen.currScore = tetrisGameMap.currScore;

                    recordGame.Add(newScreen);
                }
            }

            //Controlling key
            if (!string.IsNullOrEmpty(currkey))
            {
                switch (currkey)
                {
                    case "left":
                        if (controller.testCanMove(Controller.Directions.Left, tetrisGameMap))
                        {
                            controller.move(Controller.Directions.Left, tetrisGameMap);
                            piecesPanel.Invalidate();
                        }
                        break;
                    case "right":
                        if (controller.testCanMove(Controller.Directions.Right, tetrisGameMap))
                        {
                            controller.move(Controller.Directions.Right, tetrisGameMap);
                            piecesPanel.Invalidate();
                        }
                        break;
                    case "up":
                        // Up lowers currLevel, stopping at LEVEL_LAXT; the fall interval is
                        // currLevel times LEVEL_MILLISECOND_MULTIPLY, so pieces fall faster and
                        // the shown level rises.
                        if (tetrisGameMap.currLevel > Memory.LEVEL_LAXT)
                            tetrisGameMap.currLevel--;
                        score.Invalidate();
                        break;
                    case "down":
                        // Down does not move the piece itself; it makes the step below run on
                        // every tick until the piece lands.
                        isRelasedPiece = true;
                        break;
                    case "enter":
                        controller.rotateIfPossbile(tetrisGameMap);
                        piecesPanel.Invalidate();
                        break;
                    default:
                        break;
                }

                // The key is used once, so a held key repeats only as often as the keyboard sends
                // another KeyDown.
                currkey = null;
            }

            //Controlling move down
            if (!checkingLines)
            {
                //Check if time arrive
                TimeSpan currSpan = DateTime.Now - lastMove;
                // A step is due when the piece is released or a full level interval has passed
                // since the last step; lastMove is reset only on a successful step.
                if (isRelasedPiece || currSpan.TotalMilliseconds >= tetrisGameMap.currLevel * Memory.LEVEL_MILLISECOND_MULTIPLY)
                {
                    if (controller.testCanMove(Controller.Directions.Down, tetrisGameMap))
                    {
                        lastMove = DateTime.Now;

                        controller.move(Controller.Directions.Down, tetrisGameMap);

                        //Force coplete refresh
                        piecesPanel.Invalidate();

                        isArrived = false;
                    } else
                    {
                        // A blocked step ends the release and marks the piece as landed, but the
                        // piece is not ended yet.
                        isRelasedPiece = false;
                        isArrived = true;
                    }
                }

                // The landed piece is ended only after another full interval since its last
                // downward step, so the player can still slide or rotate it; if that frees it, the
                // next successful step clears isArrived.
                TimeSpan currSpan2 = DateTime.Now - lastMove;

                //Check lines deleting
                if (isArrived && currSpan2.TotalMilliseconds >= tetrisGameMap.currLevel * Memory.LEVEL_MILLISECOND_MULTIPLY)
                {
                    // After pieceEnd the tick switches to the line phase, and the counters reset
                    // so the scoring of this piece starts from its first line.
                    controller.pieceEnd(tetrisGameMap);

                    checkingLines = true;
                    checkLinesEnded = false;

                    totalLineDone = 0;

                    lineToFlash = 0;
                    isFlashing = false;
                }
            } else
            {
                if (!checkLinesEnded)
                {
                    if (isFlashing)
                    {
                        TimeSpan currFlashSpan = DateTime.Now - lastFlash;

                        if (currFlashSpan.TotalMilliseconds >= 80)
                        {
                            // Stages run at least 80 ms apart: counted from the moment a full line
                            // is found, the colours change at about 80, 160, 240 and 320 ms and
                            // the line is removed at about 400 ms.
                            switch (currFlashStatus)
                            {
                                case 0:
                                    controller.flashLine(tetrisGameMap, lineToFlash, (int)Memory.pieceType.LINEA_LAMPEGGIANTE_COL1);
                                    piecesPanel.Invalidate();
                                    currFlashStatus++;
                                    lastFlash = DateTime.Now;
                                    break;
                                case 1:
                                    controller.flashLine(tetrisGameMap, lineToFlash, (int)Memory.pieceType.LINEA_LAMPEGGIANTE_COL2);
                                    piecesPanel.Invalidate();
                                    currFlashStatus++;
                                    lastFlash = DateTime.Now;
                                    break;
                                case 2:
                                    controller.flashLine(tetrisGameMap, lineToFlash, (int)Memory.pieceType.LINEA_LAMPEGGIANTE_COL1);
                                    piecesPanel.Invalidate();
                                    currFlashStatus++;
                                    lastFlash = DateTime.Now;
                                    break;
                                case 3:
                                    controller.flashLine(tetrisGameMap, lineToFlash, (int)Memory.pieceType.LINEA_LAMPEGGIANTE_COL2);
                                    piecesPanel.Invalidate();
                                    currFlashStatus++;
                                    lastFlash = DateTime.Now;
                                    break;
                                case 4:
                                    // Removing the line ends the flash, so the next tick scans
                                    // again from the bottom for another full line.
                                    controller.reomveLine(tetrisGameMap, lineToFlash);
                                    piecesPanel.Invalidate();
                                    isFlashing = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Scans from the bottom row up and handles only the first full line found;
                        // the phase ends only when a whole pass reaches row 0 without finding one.
                        for (int y = Memory.SCREEN_LINES - 1; y >= 0; y--)
                        {
                            if (controller.checkLine(tetrisGameMap, y))
                            {
                                isFlashing = true;
                                lineToFlash = y;
                                currFlashStatus = 0;
                                lastFlash = DateTime.Now;

                                //Update score
                                tetrisGameMap.currLines++;

                                // At these running totals the level steps once, again stopping at
                                // LEVEL_LAXT; with currLines at 14, one more line makes it 15 and
                                // currLevel drops by one.
                                if (tetrisGameMap.currLines == 15 || tetrisGameMap.currLines == 28 ||
                                    tetrisGameMap.currLines == 39 || tetrisGameMap.currLines == 48 ||
                                    tetrisGameMap.currLines == 56 || tetrisGameMap.currLines == 63 ||
                                    tetrisGameMap.currLines == 67 || tetrisGameMap.currLines == 78 ||
                                    tetrisGameMap.currLines == 92) 
                                {
                                    if (tetrisGameMap.currLevel > Memory.LEVEL_LAXT)
                                        tetrisGameMap.currLevel--;
                                }

                                totalLineDone++;
                                // totalLineDone counts the lines of this one piece, so each
                                // further line scores more: three lines add 1, 2 and 3 times
                                // SCORE_PER_LINE, 6 times in all.
                                tetrisGameMap.currScore += Memory.SCORE_PER_LINE * totalLineDone;
                                score.Invalidate();

                                //Force coplete refresh
                                piecesPanel.Invalidate();

                                break;
                            }

                            if (y == 0)
                                checkLinesEnded = true;
                        }
                    }
                } else
                {
                    // With no full line left, the tick leaves the line phase and spawns the next
                    // piece from the preview.
                    isRelasedPiece = false;
                    isArrived = false;
                    checkingLines = false;
                    checkLinesEnded = true;

                    //Start new piece
                    tetrisGameMap.currX = 2;
                    tetrisGameMap.currY = 0;
                    tetrisGameMap.currPieceType = tetrisGameMap.nextType;

                    //Required for drawing
                    tetrisGameMap.currPiece = (bool[,])tetrisGameMap.next.Clone();
                    tetrisGameMap.currPieceRotation = Memory.pieceRotation.NO;

                    tetrisGameMap.nextType = tetrisGameMap.getRandomPiece();
                    tetrisGameMap.next = tetrisGameMap.getPiece(tetrisGameMap.nextType, Memory.pieceRotation.NO);
                    nextPiece.Invalidate();

                    //Force coplete refresh
                    piecesPanel.Invalidate();

                    // If the new piece cannot be placed at the start position the game is over;
                    // returning before the timer is re-enabled stops play, and the board already
                    // invalidated shows the game-over text on its next paint.
                    if (!controller.testCanMove(Controller.Directions.CheckStartPiece, tetrisGameMap))
                    {
                        isGameOver = true;
                        return;
                    }
                }
            }

            timer1.Enabled = true;
        }

        private void cmdLoadDemo_Click(object sender, EventArgs e)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string ris = "tetris.v4.Resources.2017-09-07-03-06-46.bin";

            // Reads the recorded frames embedded in the assembly and deserializes them with
            // BinaryFormatter, replacing any frames recorded so far.
            using (var stream = assembly.GetManifestResourceStream(ris))
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                recordGame = (List<Recorder>)formatter.Deserialize(stream);
            }

            // The map is not reset, because each frame overwrites the pieces, position and
            // counters, and the board when one is stored; replay starts with tick 1 on the next
            // tick.
            currTick = 0;
            isGameOver = false;

            isDemoMode = true;

            timer1.Enabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container holds the timer, so disposing it also releases the timer
            // before the base form is disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.controlPanel = new System.Windows.Forms.Panel();
            this.score = new System.Windows.Forms.Panel();
            this.panelLogo = new System.Windows.Forms.Panel();
            this.cmdStart = new System.Windows.Forms.Button();
            this.nextPiece = new System.Windows.Forms.Panel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panelGameArea = new System.Windows.Forms.Panel();
            this.piecesPanel = new tetris.v4.PanelDoubledBuffered();
            this.cmdLoadDemo = new System.Windows.Forms.Button();
            this.controlPanel.SuspendLayout();
            this.score.SuspendLayout();
            this.panelGameArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlPanel
            // 
            this.controlPanel.Controls.Add(this.score);
            this.controlPanel.Controls.Add(this.nextPiece);
            this.controlPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.controlPanel.Location = new System.Drawing.Point(0, 0);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.Size = new System.Drawing.Size(199, 409);
            this.controlPanel.TabIndex = 0;
            // 
            // score
            // 
            this.score.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.score.Controls.Add(this.cmdLoadDemo);
            this.score.Controls.Add(this.panelLogo);
            this.score.Controls.Add(this.cmdStart);
            this.score.Dock = System.Windows.Forms.DockStyle.Fill;
            this.score.Location = new System.Drawing.Point(0, 162);
            this.score.Name = "score";
            this.score.Size = new System.Drawing.Size(199, 247);
            this.score.TabIndex = 0;
            this.score.Paint += new System.Windows.Forms.PaintEventHandler(this.score_Paint);
            // 
            // panelLogo
            // 
            this.panelLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.panelLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLogo.Location = new System.Drawing.Point(2, 206);
            this.panelLogo.Name = "panelLogo";
            this.panelLogo.Size = new System.Drawing.Size(192, 35);
            this.panelLogo.TabIndex = 0;
            this.panelLogo.Paint += new System.Windows.Forms.PaintEventHandler(this.panelLogo_Paint);
            // 
            // cmdStart
            // 
            this.cmdStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdStart.Location = new System.Drawing.Point(16, 177);
            this.cmdStart.Name = "cmdStart";
            this.cmdStart.Size = new System.Drawing.Size(75, 23);
            this.cmdStart.TabIndex = 0;
            this.cmdStart.TabStop = false;
            this.cmdStart.Text = "Start";
            this.cmdStart.UseVisualStyleBackColor = true;
            this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
            // 
            // nextPiece
            // 
            this.nextPiece.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.nextPiece.Dock = System.Windows.Forms.DockStyle.Top;
            this.nextPiece.Location = new System.Drawing.Point(0, 0);
            this.nextPiece.Name = "nextPiece";
            this.nextPiece.Size = new System.Drawing.Size(199, 162);
            this.nextPiece.TabIndex = 0;
            this.nextPiece.Paint += new System.Windows.Forms.PaintEventHandler(this.nextPiece_Paint);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panelGameArea
            // 
            this.panelGameArea.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelGameArea.Controls.Add(this.piecesPanel);
            this.panelGameArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGameArea.Location = new System.Drawing.Point(199, 0);
            this.panelGameArea.Name = "panelGameArea";
            this.panelGameArea.Size = new System.Drawing.Size(292, 409);
            this.panelGameArea.TabIndex = 2;
            // 
            // piecesPanel
            // 
            this.piecesPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.piecesPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.piecesPanel.Location = new System.Drawing.Point(10, 37);
            this.piecesPanel.Name = "piecesPanel";
            this.piecesPanel.Size = new System.Drawing.Size(268, 348);
            this.piecesPanel.TabIndex = 1;
            this.piecesPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.piecesPanel_Paint);
            // 
            // cmdLoadDemo
            // 
            this.cmdLoadDemo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdLoadDemo.Location = new System.Drawing.Point(102, 177);
            this.cmdLoadDemo.Name = "cmdLoadDemo";
            this.cmdLoadDemo.Size = new System.Drawing.Size(75, 23);
            this.cmdLoadDemo.TabIndex = 1;
            this.cmdLoadDemo.TabStop = false;
            this.cmdLoadDemo.Text = "Load Demo";
            this.cmdLoadDemo.UseVisualStyleBackColor = true;
            this.cmdLoadDemo.Click += new System.EventHandler(this.cmdLoadDemo_Click);
            // 
            // gamePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(491, 409);
            this.Controls.Add(this.panelGameArea);
            this.Controls.Add(this.controlPanel);
            this.DoubleBuffered = true;
            this.KeyPreview = true;
            this.Name = "gamePanel";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Tetris";
            this.Load += new System.EventHandler(this.gamePanel_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gamePanel_KeyDown);
            this.Resize += new System.EventHandler(this.gamePanel_Resize);
            this.controlPanel.ResumeLayout(false);
            this.score.ResumeLayout(false);
            this.panelGameArea.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }

    /// <summary>
    /// A panel that paints itself through an off-screen buffer, so the frequent invalidations of
    /// the board do not flicker.
    /// </summary>
    public class PanelDoubledBuffered : System.Windows.Forms.Panel
    {
        public PanelDoubledBuffered()
        {
            //Double buffer ON
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}

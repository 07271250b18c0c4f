/*
 * Exercises each game feature through a real gamePanel, reaching its private fields and event
 * handlers by reflection instead of real input. A key press is simulated by calling the KeyDown
 * handler followed by one timer tick. tickUntil keeps calling the timer handler until a condition
 * holds, and fails after twenty seconds. Tests set up and inspect the board and counters through
 * the Memory held in the tetrisGameMap field.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace tetris.v4.Tests
{
    /// <summary>
    /// Un test per ogni funzione del gioco, attraverso gamePanel come lo crea Program
    /// </summary>
    public class GamePanelTests
    {
        /// <summary>
        /// Flags for the private instance members that get and call look up by name.
        /// </summary>
        private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

        private gamePanel game = new gamePanel();

        /// <summary>
        /// Read again on each access, so it follows whichever Memory object the panel holds at that
        /// moment.
        /// </summary>
        private Memory memory
        {
            get { return (Memory)get("tetrisGameMap"); }
        }

        private object get(string name)
        {
            return typeof(gamePanel).GetField(name, PRIVATE).GetValue(game);
        }

        private void call(string name, EventArgs e)
        {
            // Handlers take (sender, e); a null sender is passed. Exceptions thrown inside arrive
            // wrapped in TargetInvocationException.
            typeof(gamePanel).GetMethod(name, PRIVATE).Invoke(game, new object[] { null, e });
        }

        private void press(Keys key)
        {
            // The tick after each key advances the game by one step before the test asserts.
            call("gamePanel_KeyDown", new KeyEventArgs(key));
            call("timer1_Tick", EventArgs.Empty);
        }

        private void tickUntil(Func<bool> done)
        {
            // A wall-clock limit makes a condition that never becomes true fail with "timeout"
            // instead of looping forever.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timeout");
                call("timer1_Tick", EventArgs.Empty);
            }
        }

        private int pileCells()
        {
            // Counts every non-zero cell of screen, so 4 after one landing means the pile holds
            // exactly that piece.
            return memory.screen.Cast<int>().Count(c => c != 0);
        }

        private int[] pieceColumns()
        {
            // Walks the 4x4 shape as 16 indices, taking i / 4 as the column offset by currX. For
            // example, i = 9 at currX 3 gives board column 5.
            return Enumerable.Range(0, 16).Where(i => memory.currPiece[i / 4, i % 4])
                .Select(i => i / 4 + memory.currX).ToArray();
        }

        [Fact]
        public void startBeginsNewGameWithFallingAndNextPiece()
        {
            memory.currScore = 500;
            memory.currLines = 5;

            call("cmdStart_Click", EventArgs.Empty);

            Assert.Equal(4, memory.currPiece.Cast<bool>().Count(c => c));
            Assert.Equal(memory.getPiece(memory.nextType, Memory.pieceRotation.NO), memory.next);
            Assert.Equal(0, memory.currScore);
            Assert.Equal(0, memory.currLines);
            // A new game starts at level 9; pressing Up brings currLevel to 8.
            Assert.Equal(9, memory.currLevel);
            Assert.Equal(0, pileCells());
            Assert.True(((Timer)get("timer1")).Enabled);
        }

        [Fact]
        public void leftAndRightMoveThePieceUpToTheWalls()
        {
            call("cmdStart_Click", EventArgs.Empty);

            // One step left yields currX 1, so a new piece starts at currX 2.
            press(Keys.Left);
            Assert.Equal(1, memory.currX);

            // More presses than needed are sent; the walls stop the piece at column 0 on the left
            // and column 8 on the right.
            for (int i = 0; i < 6; i++)
                press(Keys.Left);
            Assert.Equal(0, pieceColumns().Min());

            for (int i = 0; i < 12; i++)
                press(Keys.Right);
            Assert.Equal(8, pieceColumns().Max());
        }

        [Fact]
        public void enterRotatesThePiece()
        {
            call("cmdStart_Click", EventArgs.Empty);

            press(Keys.Enter);

            Assert.Equal(Memory.pieceRotation.NOVANTA, memory.currPieceRotation);
            Assert.Equal(memory.getPiece(memory.currPieceType, Memory.pieceRotation.NOVANTA), memory.currPiece);
        }

        [Fact]
        public void downReleasesThePieceUntilItJoinsThePile()
        {
            call("cmdStart_Click", EventArgs.Empty);

            // After Down, the press tick plus five more ticks leave currY at 6, one row per tick
            // from the top.
            press(Keys.Down);
            for (int i = 0; i < 5; i++)
                call("timer1_Tick", EventArgs.Empty);
            Assert.Equal(6, memory.currY);

            tickUntil(() => pileCells() == 4);

            Assert.Contains(Enumerable.Range(0, 9), x => memory.screen[x, 17] != 0);
        }

        [Fact]
        public void upRaisesTheLevel()
        {
            call("cmdStart_Click", EventArgs.Empty);

            press(Keys.Up);

            Assert.Equal(8, memory.currLevel);
        }

        [Fact]
        public void fullRowFlashesIsRemovedAndCounted()
        {
            call("cmdStart_Click", EventArgs.Empty);
            // Starting from 14 lines, the cleared row makes 15, which the test ties to a score of
            // 100 and level 8.
            memory.currLines = 14;
            for (int x = 0; x < 9; x++)
                memory.screen[x, 17] = 1;
            Memory.pieceType nextType = memory.nextType;
            bool flashed = false;

            press(Keys.Down);
            tickUntil(() => (bool)get("checkingLines"));
            tickUntil(() =>
            {
                // While lines are checked, the full row's cells briefly hold 8 or 9. The value is
                // sampled on every tick so the flash is not missed.
                flashed |= memory.screen[0, 17] == 8 || memory.screen[0, 17] == 9;
                return !(bool)get("checkingLines");
            });

            Assert.True(flashed);
            Assert.Equal(15, memory.currLines);
            Assert.Equal(100, memory.currScore);
            Assert.Equal(8, memory.currLevel);
            Assert.Equal(4, pileCells());
            // Once the row is gone, only the dropped piece remains, and the former next piece
            // falls from row 0.
            Assert.Equal(nextType, memory.currPieceType);
            Assert.Equal(0, memory.currY);
        }

        [Fact]
        public void gameOverWhenNewPieceCannotBePlaced()
        {
            call("cmdStart_Click", EventArgs.Empty);
            // Rows 2-17 are filled in columns 0-7 only. Column 8 stays open, so no row is complete
            // and none can be cleared.
            for (int y = 2; y < 18; y++)
                for (int x = 0; x < 8; x++)
                    memory.screen[x, y] = 1;

            tickUntil(() => (bool)get("isGameOver"));

            Assert.False(((Timer)get("timer1")).Enabled);
        }

        [Fact]
        public void resizeRescalesTheBoardInsideTheGameArea()
        {
            // Runs the resize handler once to record the cell size at the default client size.
            call("gamePanel_Resize", EventArgs.Empty);
            int before = (int)get("currPieceSize");

            // The larger client area must give a bigger cell size. The board must then be 9 by 18
            // cells of that size and lie inside panelGameArea.
            game.ClientSize = new Size(900, 800);

            Panel area = (Panel)get("panelGameArea");
            Panel board = (Panel)get("piecesPanel");
            int size = (int)get("currPieceSize");
            Assert.True(size > before);
            Assert.Equal(size, board.Width / 9);
            Assert.Equal(size, board.Height / 18);
            Assert.True(board.Left >= 0 && board.Right <= area.Width);
            Assert.True(board.Top >= 0 && board.Bottom <= area.Height);
        }

        [Fact]
        public void loadDemoReplaysTheRecordedGame()
        {
            // Loading the demo sets isDemoMode; ticks replay the recorded entries until the flag
            // clears.
            call("cmdLoadDemo_Click", EventArgs.Empty);
            Assert.True((bool)get("isDemoMode"));
            Recorder last = game.recordGame.Last();

            tickUntil(() => !(bool)get("isDemoMode"));

            // Compared against the last entry that carries a screen, since not every entry has
            // one. The replay must also have cleared at least one line.
            Assert.Equal(game.recordGame.Last(r => r.screen != null).screen, memory.screen);
            Assert.Equal(last.currPiece, memory.currPiece);
            Assert.Equal(last.currScore, memory.currScore);
            Assert.Equal(last.currLines, memory.currLines);
            Assert.True(last.currLines > 0);
        }
    }
}

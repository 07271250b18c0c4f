/*
 * Tests that drive Controller directly, with each test's own Controller and Memory (xUnit builds a
 * new class instance per test). Each test sets the current piece, its position and board cells by
 * hand, then checks what testCanMove, rotateIfPossbile and reomveLine decide or change.
 */
using Xunit;

namespace tetris.v4.Tests
{
    /// <summary>
    /// Le regole del Controller su cui si basano le funzioni del gioco
    /// </summary>
    public class ControllerTests
    {
        private Controller controller = new Controller();
        private Memory memory = new Memory();

        [Fact]
        public void wallsAndPileBlockMoves()
        {
            //MATTONE: colonne 1-2, righe 0-1 del pezzo
            memory.currPiece = memory.getPiece(Memory.pieceType.MATTONE, Memory.pieceRotation.NO);

            // The brick's cells sit in piece columns 1-2, so currX -1 puts them on board columns
            // 0-1. Left is refused at the wall, while right is still open.
            memory.currX = -1;
            Assert.False(controller.testCanMove(Controller.Directions.Left, memory));
            Assert.True(controller.testCanMove(Controller.Directions.Right, memory));

            // currX 6 puts the brick on board columns 7 and 8, the last of the nine columns.
            memory.currX = 6;
            Assert.False(controller.testCanMove(Controller.Directions.Right, memory));
            Assert.True(controller.testCanMove(Controller.Directions.Left, memory));

            memory.currX = 3;
            // Piece rows 0-1 at currY 16 land on board rows 16-17, the bottom of the board, so
            // down is refused.
            memory.currY = 16;
            Assert.False(controller.testCanMove(Controller.Directions.Down, memory));

            memory.currY = 0;
            Assert.True(controller.testCanMove(Controller.Directions.Down, memory));
            // With currX 3 and currY 0 the brick covers columns 4-5 and rows 0-1. Cells (3,0),
            // (6,1) and (4,2) sit just left of it, right of it and below it, so the pile blocks
            // every direction rather than a wall.
            memory.screen[3, 0] = 1;
            memory.screen[6, 1] = 1;
            memory.screen[4, 2] = 1;
            Assert.False(controller.testCanMove(Controller.Directions.Left, memory));
            Assert.False(controller.testCanMove(Controller.Directions.Right, memory));
            Assert.False(controller.testCanMove(Controller.Directions.Down, memory));
        }

        [Fact]
        public void rotationThatDoesNotFitIsRefused()
        {
            memory.currPieceType = Memory.pieceType.BARRA;
            memory.currPiece = memory.getPiece(Memory.pieceType.BARRA, Memory.pieceRotation.NO);

            // At currY 15 the rotated bar does not fit on the board, so the rotation stays NO.
            memory.currY = 15;
            controller.rotateIfPossbile(memory);
            Assert.Equal(Memory.pieceRotation.NO, memory.currPieceRotation);

            memory.currY = 0;
            // One pile cell is enough to block the rotated shape. The test also checks that
            // currPiece keeps the unrotated shape, not only the rotation value.
            memory.screen[0, 2] = 1;
            controller.rotateIfPossbile(memory);
            Assert.Equal(Memory.pieceRotation.NO, memory.currPieceRotation);
            Assert.Equal(memory.getPiece(Memory.pieceType.BARRA, Memory.pieceRotation.NO), memory.currPiece);
        }

        [Fact]
        public void reomveLineShiftsRowsAboveDownAndClearsTopRow()
        {
            // Row 17 is filled across every column, with single marked cells in row 16 and in top
            // row 0, so the shift of both can be traced after removal.
            for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
                memory.screen[x, 17] = 1;
            memory.screen[0, 16] = 3;
            memory.screen[1, 0] = 5;

            controller.reomveLine(memory, 17);

            // After removal, the 3 from row 16 is now in row 17 and the 5 from row 0 is in row 1,
            // and row 0 is left cleared.
            Assert.Equal(3, memory.screen[0, 17]);
            Assert.Equal(0, memory.screen[1, 17]);
            Assert.Equal(5, memory.screen[1, 1]);
            Assert.Equal(0, memory.screen[1, 0]);
        }
    }
}

/*
 * Holds one recorded frame of a game: its tick number, the board, the falling and next pieces with
 * their types, the piece position, and the level, score and line counters. The form's recording
 * path fills one frame per tick and uses the two methods to decide what to store. Each method
 * compares cell by cell, indexed [x, y], and returns true at the first difference.
 */
using System;

namespace tetris.v4
{
    [Serializable()]
    public class Recorder
    {
        public enum Operation
        {
            canghedNext = 1,
            noOp = 2
        }

        public int currTick = 0;
        /// <summary>
        /// Null means the board did not change since the last frame that stored one, so replay
        /// keeps the board it already shows.
        /// </summary>
        public int[,] screen = null;
        public bool[,] currPiece = null;
        public bool[,] next = null;
        public Memory.pieceType currPieceType = Memory.pieceType.MATTONE;
        public Memory.pieceType nextType = Memory.pieceType.MATTONE;

        public int currLevel = 0;
        public int currScore = 0;
        public int currLines = 0;

        public int currX = 0;
        public int currY = 0;

        /// <summary>
        /// Replay repaints the side panels only on canghedNext frames or on the first tick.
        /// </summary>
        public Operation currOp = Operation.noOp;

        public bool screenIsCanghed(int[,] prevScreen, Memory where)
        {
            for (int y = 0; y < Memory.SCREEN_LINES; y++)
            {
                for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
                {
                    if (prevScreen[x, y] != where.screen[x, y])
                        return true;
                }
            }

            return false;
        }

        public bool nextIsCanghed(bool[,] prevNext, Memory where)
        {
            for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
            {
                for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                {
                    if (prevNext[x, y] != where.next[x, y])
                        return true;
                }
            }

            return false;
        }
    }
}

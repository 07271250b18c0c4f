/*
 * Holds the whole game state and the fixed piece shapes. The board is an int grid indexed [column,
 * row]: 0 is an empty cell, and any other value marks a settled cell. The falling piece is a 4x4
 * bool mask placed at offset currX/currY. Controller reads and changes these public fields
 * directly. It uses getPiece to build the rotated mask before checking it, and copies that mask
 * into currPiece only if the check passes. getRandomPiece picks piece types, and pieceType2Color
 * maps a type value to a drawing color.
 */
using System;
using System.Drawing;

namespace tetris.v4
{
    public class Memory
    {
        /// <summary>
        /// The values start at 1, so every type Controller.pieceEnd writes into screen as
        /// (int)currPieceType is nonzero and can't be mistaken for an empty cell. getRandomPiece
        /// can only return values 1 through 7, so types 8 and 9 never come from it.
        /// </summary>
        public enum pieceType
        {
            ELLE_DESTRA = 1,
            ELLE_SINISTRA = 2,
            BARRA = 3,
            MATTONE = 4,
            TI = 5,
            SFASATO_DESTRA = 6,
            SFASATO_SINISTRA = 7,
            LINEA_LAMPEGGIANTE_COL1 = 8,
            LINEA_LAMPEGGIANTE_COL2 = 9

        }
        /* I 4 tipi di rotazione */
        public enum pieceRotation
        {
            /// <summary>
            /// The order of these values matters: Controller moves to the next rotation by adding 1
            /// and wraps from DUEESETTANTA (4) back to NO (1).
            /// </summary>
            NO = 1,
            NOVANTA = 2,
            CENTOOTTANTA = 3,
            DUEESETTANTA = 4

        }


        /* Costanti del gioco=> riga e colonna dello schermo, livelli, velocità
         * e dimensione dei pezzi
         */

        public const int SCREEN_LINES = 18;
        /// <summary>
        /// The board is 9 columns by 18 rows. Row 0 is the top: Controller.reomveLine copies rows
        /// downward into larger y and then clears row 0.
        /// </summary>
        public const int SCREEN_COLUMNS = 9;
        public const int LEVEL_LAXT = 0;
        public const int LEVEL_FIRST = 9;
        public const int LEVEL_OFFSET = 10;
        public const int LEVEL_MILLISECOND_MULTIPLY = 100;
        /// <summary>
        /// Every piece mask is 4x4 and indexed [x, y], in the same order as screen, so mask cell
        /// [x, y] lies on board cell [x + currX, y + currY].
        /// </summary>
        public const int PEACE_SIZE_X = 4;
        public const int PEACE_SIZE_Y = 4;


        /* Punti calcolati in base alle linee eliminate */
        public const int SCORE_PER_LINE = 100;


        public int currScore;
        public int currLines;
        /// <summary>
        /// These give the board position of mask cell [0, 0]. They may point outside the board as
        /// long as every set cell of the mask lands inside, which is all that
        /// Controller.testCanMove checks.
        /// </summary>
        public int currX, currY;


        /// <summary>
        /// Metodo che ritorna la forma di un pezzo in base alla sua tipologia e al suo angolo
        /// </summary>
        /// <param name="type">La tipologia del pezzo</param>
        /// <param name="angle">L'angolo del pezzo</param>
        /// <returns></returns>
        public bool[,] getPiece(pieceType type, pieceRotation angle)
        {
            // A new bool array starts all false, so only the listed cells are set. A type or angle
            // with no case here, such as 8 or 9, returns an empty mask.
            bool[,] res = new bool[PEACE_SIZE_X, PEACE_SIZE_Y];
            switch (type)
            {

                // Each shape sets exactly four cells. For example, ELLE_DESTRA at NO fills row 1
                // in columns 0 to 2, plus [2, 0] above its right end.
                case pieceType.ELLE_DESTRA:
                    switch (angle)
                    {
                        case pieceRotation.NO:
                            res[0, 1] = true;
                            res[1, 1] = true;
                            res[2, 1] = true;
                            res[2, 0] = true;
                            break;
                        case pieceRotation.NOVANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[1, 1] = true;
                            res[1, 2] = true;
                            break;
                        case pieceRotation.CENTOOTTANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[2, 0] = true;
                            res[0, 1] = true;
                            break;
                        case pieceRotation.DUEESETTANTA:
                            res[0, 0] = true;
                            res[0, 1] = true;
                            res[0, 2] = true;
                            res[1, 2] = true;
                            break;
                    }
                    break;

                case pieceType.ELLE_SINISTRA:
                    switch (angle)
                    {
                        case pieceRotation.NO:
                            res[0, 1] = true;
                            res[1, 1] = true;
                            res[2, 1] = true;
                            res[0, 0] = true;
                            break;

                        case pieceRotation.NOVANTA:
                            res[1, 0] = true;
                            res[1, 1] = true;
                            res[1, 2] = true;
                            res[0, 2] = true;
                            break;

                        case pieceRotation.CENTOOTTANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[2, 0] = true;
                            res[2, 1] = true;
                            break;

                        case pieceRotation.DUEESETTANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[0, 1] = true;
                            res[0, 2] = true;
                            break;
                    }
                    break;

                // Only two shapes exist here: a horizontal row 0 for NO and CENTOOTTANTA, and a
                // vertical column 0 for the other two angles.
                case pieceType.BARRA:
                    switch (angle)
                    {
                        case pieceRotation.NO:
                        case pieceRotation.CENTOOTTANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[2, 0] = true;
                            res[3, 0] = true;
                            break;
                        case pieceRotation.NOVANTA:
                        case pieceRotation.DUEESETTANTA:
                            res[0, 0] = true;
                            res[0, 1] = true;
                            res[0, 2] = true;
                            res[0, 3] = true;
                            break;
                    }
                    break;

                // The angle is ignored, so every rotation gives the same 2x2 block in columns 1 to
                // 2 and rows 0 to 1.
                case pieceType.MATTONE:
                    res[1, 0] = true;
                    res[2, 0] = true;
                    res[1, 1] = true;
                    res[2, 1] = true;
                    break;

                case pieceType.TI:
                    switch (angle)
                    {
                        case pieceRotation.NO:
                            res[0, 1] = true;
                            res[1, 1] = true;
                            res[2, 1] = true;
                            res[1, 0] = true;
                            break;

                        case pieceRotation.NOVANTA:
                            res[1, 0] = true;
                            res[1, 1] = true;
                            res[1, 2] = true;
                            res[0, 1] = true;
                            break;

                        case pieceRotation.CENTOOTTANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[2, 0] = true;
                            res[1, 1] = true;
                            break;

                        case pieceRotation.DUEESETTANTA:
                            res[0, 0] = true;
                            res[0, 1] = true;
                            res[0, 2] = true;
                            res[1, 1] = true;
                            break;
                    }
                    break;
                // Opposite angles share a shape, so two of the four rotation steps leave the mask
                // unchanged.
                case pieceType.SFASATO_DESTRA:
                    switch (angle)
                    {
                        case pieceRotation.NO:
                        case pieceRotation.CENTOOTTANTA:
                            res[1, 0] = true;
                            res[2, 0] = true;
                            res[0, 1] = true;
                            res[1, 1] = true;
                            break;
                        case pieceRotation.NOVANTA:
                        case pieceRotation.DUEESETTANTA:
                            res[0, 0] = true;
                            res[0, 1] = true;
                            res[1, 1] = true;
                            res[1, 2] = true;
                            break;
                    }
                    break;

                case pieceType.SFASATO_SINISTRA:
                    switch (angle)
                    {
                        case pieceRotation.NO:
                        case pieceRotation.CENTOOTTANTA:
                            res[0, 0] = true;
                            res[1, 0] = true;
                            res[1, 1] = true;
                            res[2, 1] = true;
                            break;
                        case pieceRotation.NOVANTA:
                        case pieceRotation.DUEESETTANTA:
                            res[1, 0] = true;
                            res[0, 1] = true;
                            res[1, 1] = true;
                            res[0, 2] = true;
                            break;
                    }
                    break;

            }

            return res;
        }



        /// <summary>
        /// Metodo randomico per creare un pezzo casuale
        /// </summary>
        /// <returns>Il pezzo casuale</returns>
        public pieceType getRandomPiece()
        {
            Random gen = new Random();
            // Next's upper bound is exclusive, so val runs from 1 to 7899. Integer division then
            // gives 0 to 7. For example, 3456 gives 3 (BARRA), and 0 becomes 1. As a result, type
            // 1 gets 1999 of the 7899 values, types 2 to 6 get 1000 each, and type 7 gets 900.
            int val = gen.Next(1, 7900);
            int val2 = val / 1000;  // isolate thousands digit
            if (val2 <= 0)
            {
                val2 = 1;
            }

            if (val2 > 7)
            {
                val2 = 7;
            }
            return (pieceType)val2;

        }






        /// <summary>
        /// Cells hold 0 for empty, a pieceType value stored by Controller.pieceEnd, or the color
        /// value written across a row by Controller.flashLine. Controller.checkLine counts any
        /// nonzero cell as filled.
        /// </summary>
        public int[,] screen = new int[SCREEN_COLUMNS, SCREEN_LINES];
        public bool[,] currPiece = new bool[PEACE_SIZE_X, PEACE_SIZE_Y];
        /// <summary>
        /// Controller.rotateIfPossbile fills this with the next rotation's shape.
        /// Controller.testCanMove with Rotate checks it at the current offset, and
        /// Controller.applyRotate copies it into currPiece only after that check passes.
        /// </summary>
        public bool[,] currPieceAfterRotate = new bool[PEACE_SIZE_X, PEACE_SIZE_Y];
        public pieceType currPieceType = pieceType.MATTONE;
        public pieceRotation currPieceRotation = pieceRotation.NO;

        public bool[,] next = new bool[PEACE_SIZE_X, PEACE_SIZE_Y];
        public pieceType nextType = pieceType.MATTONE;
        public int currLevel = Memory.LEVEL_FIRST;

        /// <summary>
        /// Ritorna il colore calcolato in base alla tipologia del pezzo
        /// </summary>
        /// <param name="type">La tipologia del pezzo</param>
        /// <returns></returns>
        public Color pieceType2Color(pieceType type)
        {
            // Any value outside the listed types falls through to White. BARRA and
            // LINEA_LAMPEGGIANTE_COL2 both map to Red.
            switch (type)
            {
                case pieceType.ELLE_DESTRA:
                    return Color.DarkGreen;
                case pieceType.ELLE_SINISTRA:
                    return Color.Yellow;
                case pieceType.BARRA:
                    return Color.Red;
                case pieceType.MATTONE:
                    return Color.Brown;
                case pieceType.TI:
                    return Color.Orange;
                case pieceType.SFASATO_DESTRA:
                    return Color.Lime;
                case pieceType.SFASATO_SINISTRA:
                    return Color.Magenta;
                case pieceType.LINEA_LAMPEGGIANTE_COL1:
                    return Color.White;
                case pieceType.LINEA_LAMPEGGIANTE_COL2:
                    return Color.Red;
                default:
                    return Color.White;
            }
        }


    }
}

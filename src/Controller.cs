using System;

namespace tetris.v4
{
    /// <summary>
    /// Holds the rules for moving, rotating, landing and clearing. All state is read from and
    /// written to the Memory passed in, and nothing is kept between calls.
    /// </summary>
    public class Controller
    {

        public enum Directions
        {
                Left = 1,
                Right = 2,
                Down = 3,
                Rotate = 4,
                CheckStartPiece = 5
        };


        /// <summary>
        /// Metodo che controlla se è possibile muovere il peezx in base ai commandi passati
        /// </summary>
        /// <param name="dir">La direzione di cui controllare la fattibilità</param>
        /// <param name="where">Lo stato del gioco</param>
        /// <returns></returns>
        public bool testCanMove(Controller.Directions dir, Memory where)
        {
            // Returns true when no filled cell of the shape tested breaks a rule, so an empty
            // shape, or a value not listed here, always passes.
            switch (dir)
            {
                case Controller.Directions.Left:
                    for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                    {
                        for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                        {
                            if (where.currPiece[x, y])
                            {
                                //Controllo se il pezzo è fuori dal campo di gioco
                                if ((x + where.currX < 0) ||
                                (x + where.currX >= Memory.SCREEN_COLUMNS))
                                {
                                    return false;
                                }

                                // The bounds checks come before every screen access, so the
                                // neighbour lookups below cannot index outside the array.
                                if ((y + where.currY < 0) ||
                                    (y + where.currY >= Memory.SCREEN_LINES))
                                {
                                    return false;
                                }

                                // Column 0 has no cell to its left, so a piece touching the left
                                // wall cannot move left.
                                if ((x + where.currX) > 0)
                                {
                                    if (where.screen[x + where.currX - 1, y + where.currY] != 0)
                                    {
                                        return false;

                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    break;
                case Controller.Directions.Right:
                    for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                    {
                        for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                        {
                            if (where.currPiece[x, y])
                            {

                                //Controllo se il pezzo è fuori dal campo di gioco
                                if ((x + where.currX < 0) ||
                                (x + where.currX >= Memory.SCREEN_COLUMNS))
                                {
                                    return false;
                                }

                                if ((y + where.currY < 0) ||
                                    (y + where.currY >= Memory.SCREEN_LINES))
                                {
                                    return false;
                                }

                                // A cell in the last column cannot move right, even when nothing
                                // is stacked there.
                                if ((x + where.currX) < Memory.SCREEN_COLUMNS - 1)
                                {
                                    if (where.screen[x + where.currX + 1, y + where.currY] != 0)
                                    {
                                        return false;

                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    break;
                case Controller.Directions.Down:
                    for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                    {
                        for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                        {
                            if (where.currPiece[x, y])
                            {

                                //Controllo se il pezzo è fuori dal campo di gioco
                                if ((x + where.currX < 0) ||
                                (x + where.currX >= Memory.SCREEN_COLUMNS))
                                {
                                    return false;
                                }

                                if ((y + where.currY < 0) ||
                                    (y + where.currY >= Memory.SCREEN_LINES))
                                {
                                    return false;
                                }

                                // A cell on the bottom row cannot fall further. This is what ends
                                // a piece's descent.
                                if ((y + where.currY) < Memory.SCREEN_LINES - 1)
                                {
                                    if (where.screen[x + where.currX, y + where.currY + 1] != 0)
                                    {
                                        return false;

                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    break;
                // Tests the rotated shape at the current currX and currY with no offset. Each of
                // its cells must be inside the board and on an empty screen cell.
                case Controller.Directions.Rotate:
                    for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                    {
                        for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                        {
                            if (where.currPieceAfterRotate[x, y])
                            {

                                //Controllo se il pezzo è fuori dal campo di gioco
                                if ((x + where.currX < 0) ||
                                (x + where.currX >= Memory.SCREEN_COLUMNS))
                                {
                                    return false;
                                }

                                if ((y + where.currY < 0) ||
                                    (y + where.currY >= Memory.SCREEN_LINES))
                                {
                                    return false;
                                }

                                if (where.screen[x + where.currX, y + where.currY] != 0)
                                {
                                    return false;

                                }

                            }
                        }
                    }
                    break;
                // Checks that the current piece overlaps nothing where it stands. A false result
                // means the piece cannot be placed.
                case Controller.Directions.CheckStartPiece:
                    for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
                    {
                        for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                        {
                            if (where.currPiece[x, y])
                            {

                                //Controllo se il pezzo è fuori dal campo di gioco
                                if ((x + where.currX < 0) ||
                                (x + where.currX >= Memory.SCREEN_COLUMNS))
                                {
                                    return false;
                                }

                                if ((y + where.currY < 0) ||
                                    (y + where.currY >= Memory.SCREEN_LINES))
                                {
                                    return false;
                                }
                                if (where.screen[x + where.currX, y + where.currY] != 0)
                                {
                                    return false;
                                }

                            }
                        }
                    }
                    break;
            }

            return true;

        }



        /// <summary>
        /// Metodo che muova il pezzo
        /// </summary>
        /// <param name="dir">La direzione di cui muovere il pezzo</param>
        /// <param name="where">Lo stato di gioco</param>
        public void move(Controller.Directions dir, Memory where)
        {

            // Moves without checking. Callers must call testCanMove with the same direction first.
            // Rotate and CheckStartPiece are ignored here.
            switch (dir)
            {
                case Controller.Directions.Left:
                    where.currX--;
                    break;
                case Controller.Directions.Right:
                    where.currX++;
                    break;
                case Controller.Directions.Down:
                    where.currY++;
                    break;
            }

        }

        /// <summary>
        /// Metodo che termina un pezzo
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        public void pieceEnd(Memory where)
        {
            // Copies the piece into the pile as its type's integer value, so a nonzero screen cell
            // means an occupied one. Cells outside the board are dropped. Every piece cell is
            // cleared either way, so currPiece is all false afterwards.
            for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
            {
                for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                {
                    if (where.currPiece[x, y])
                    {
                        if ((x + where.currX >= 0) && (x + where.currX < Memory.SCREEN_COLUMNS) &&
                            (y + where.currY >= 0) && (y + where.currY < Memory.SCREEN_LINES))
                            where.screen[x + where.currX, y + where.currY] = (int)where.currPieceType;
                        where.currPiece[x, y] = false;
                    }
                }
            }
        }


        /// <summary>
        /// Metodo che check la linee
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        /// <param name="y">Il numero di linea</param>
        public bool checkLine(Memory where, int y)
        {
            // A row counts as full only when it has no 0 cell. y must be within 0 to SCREEN_LINES
            // - 1.
            for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
            {
                if (where.screen[x, y] == 0)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Metodo che rimuove la linea una volta checkata
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        /// <param name="y">Il numero di linea</param>
        public void reomveLine(Memory where, int y)
        {
            //Se è 0 nessuna linea da spostare
            if (y > 0)
            {
                // Copies from the bottom up, writing each row into the one below it. Going
                // top-down would spread one row over all the rows beneath it. For example,
                // removing row 17 moves row 16 into 17 and row 0 into 1.
                for (int y2 = y - 1; y2 >= 0; y2--)
                {
                    for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
                    {
                        where.screen[x, y2 + 1] = where.screen[x, y2];
                    }
                }
            }

            //Pulisco il (prima) riga in alto con zero
            for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
            {
                where.screen[x, 0] = 0;
            }
        }

        /// <summary>
        /// Metodo che fa il flash della linea
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        /// <param name="y">Il numero di linea</param>
        /// <param name="color">Il colore a cui far flashare la linea</param>
        public void flashLine(Memory where, int y, int color)
        {
            // Overwrites every cell of the row with color, so whatever the row held before is
            // lost.
            for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
            {
                where.screen[x, y] = color;
            }

        }

        /// <summary>
        /// Metodo che fa la rotazione(senza controllo)
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        public void applyRotate(Memory where)
        {
            for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
            {
                for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                {
                    where.currPiece[x, y] = where.currPieceAfterRotate[x, y];
                }
            }

            /* Cacoloare la prozima rotazione */
            int pieceRotation = (int)where.currPieceRotation;
            // The rotations are taken as consecutive integers that wrap from DUEESETTANTA back to
            // NO. rotateIfPossbile computes the same next value, so the two must stay in step.
            int newRotation = (pieceRotation < (int)Memory.pieceRotation.DUEESETTANTA) ? pieceRotation + 1 :
                (int)Memory.pieceRotation.NO;
            where.currPieceRotation = (Memory.pieceRotation)newRotation;
        }

        /// <summary>
        /// Metodo che fa la rotazione(sotto controllo)
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        public void rotateIfPossbile(Memory where)
        {
            /* Cacoloare la proxima rotazione */
            int pieceRotation = (int)where.currPieceRotation;
            // Only the preview array is filled here. currPiece and currPieceRotation change only
            // if the test passes. On refusal, currPieceAfterRotate keeps the rejected shape.
            int newRotation = (pieceRotation < (int)Memory.pieceRotation.DUEESETTANTA) ? pieceRotation + 1 :
                (int)Memory.pieceRotation.NO;

            /* Ottenere il pezzo la prozminta orietzione */
            where.currPieceAfterRotate = where.getPiece(where.currPieceType, (Memory.pieceRotation)newRotation);

            /* Verifcare la "suitable location" */
            if (testCanMove(Controller.Directions.Rotate, where))
            {
                /* Applica la rotazione */
                applyRotate(where);
            }
        }

        /// <summary>
        /// Metodo per ripulire le linee dei pezzi presenti e del pezzo corrente
        /// </summary>
        /// <param name="where">Lo stato di gioco</param>
        public void resetMemoryArrays(Memory where)
        {
            // Clears only the board and the piece arrays. Position, score, lines and level are
            // left as they are.
            for (int y = 0; y < Memory.SCREEN_LINES; y++)
            {
                for (int x = 0; x < Memory.SCREEN_COLUMNS; x++)
                {
                    where.screen[x, y] = 0;
                }
            }

            // Ripulire il pezzo corrente e il prossimo
            for (int x = 0; x < Memory.PEACE_SIZE_X; x++)
            {
                for (int y = 0; y < Memory.PEACE_SIZE_Y; y++)
                {
                    where.currPiece[x, y] = false;
                    where.next[x, y] = false;
                    where.currPieceAfterRotate[x, y] = false;
                }
            }
        }
    }
}

// Stand-in for Microsoft Word's interop library (Microsoft.Office.Interop.Word), which drives Word, a host program that cannot run
// here. It keeps a document as one table of cells with named bookmarks, and moves and types in it as Word's selection does, with
// only the members that Lordalia's documents call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public enum WdUnits
    {
        wdCell = 12
    }

    public enum WdMovementType
    {
        wdMove = 0
    }

    public class Application
    {
        public Document ActiveDocument { get; set; }

        public Selection Selection
        {
            get { return ActiveDocument.Selection; }
        }
    }

    public class Document
    {
        public Document(IEnumerable<string[]> pRows)
        {
            Rows = pRows.Select(R => R.ToList()).ToList();
            Bookmarks = new Bookmarks();
            Selection = new Selection(this);
        }

        public List<List<string>> Rows { get; private set; }

        public Bookmarks Bookmarks { get; private set; }

        internal Selection Selection { get; private set; }
    }

    public class Bookmarks : IEnumerable
    {
        private readonly List<Bookmark> mBookmarks = new List<Bookmark>();

        public void Add(Document pDocument, string pName, int pRow, int pCell)
        {
            mBookmarks.Add(new Bookmark(pDocument, pName, pRow, pCell));
        }

        public IEnumerator GetEnumerator()
        {
            return mBookmarks.GetEnumerator();
        }
    }

    public class Bookmark
    {
        private readonly Document mDocument;
        private readonly int mRow;
        private readonly int mCell;

        internal Bookmark(Document pDocument, string pName, int pRow, int pCell)
        {
            mDocument = pDocument;
            Name = pName;
            mRow = pRow;
            mCell = pCell;
        }

        public string Name { get; private set; }

        public void Select()
        {
            mDocument.Selection.Row = mRow;
            mDocument.Selection.Cell = mCell;
        }
    }

    // Cell -1: a whole row is selected (after rows are inserted), as in Word
    public class Selection
    {
        private readonly Document mDocument;

        internal Selection(Document pDocument)
        {
            mDocument = pDocument;
        }

        internal int Row { get; set; }

        internal int Cell { get; set; }

        public void InsertAfter(string pText)
        {
            mDocument.Rows[Row][Math.Max(Cell, 0)] += pText;
        }

        // from a selected row, the first move goes to its first cell
        public int MoveRight(ref object pUnit, ref object pCount, ref object pExtend)
        {
            int lMoved = 0;
            for (int i = 0; i < Convert.ToInt32(pCount); i++)
            {
                if (Cell + 1 < mDocument.Rows[Row].Count)
                {
                    Cell++;
                }
                else if (Row + 1 < mDocument.Rows.Count)
                {
                    Row++;
                    Cell = 0;
                }
                else
                {
                    break;
                }
                lMoved++;
            }
            return lMoved;
        }

        public void InsertRowsBelow(ref object pNumRows)
        {
            for (int i = 0; i < Convert.ToInt32(pNumRows); i++)
            {
                mDocument.Rows.Insert(Row + 1, Enumerable.Repeat("", mDocument.Rows[Row].Count).ToList());
            }
            Row++;
            Cell = -1;
        }
    }
}

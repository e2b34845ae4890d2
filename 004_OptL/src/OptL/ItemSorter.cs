/*
 * Orders ListView items by the DBParser in each item's Tag, choosing the field from SortColumn;
 * the order is ascending by that field's own CompareTo.
 */
namespace OptL
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    internal class ItemSorter : IComparer
    {
        public int SortColumn;

        public int Compare(object x, object y)
        {
            DBParser tag = (DBParser) ((ListViewItem) x).Tag;
            DBParser other = (DBParser) ((ListViewItem) y).Tag;
            switch (this.SortColumn)
            {
                // Column 0 treats all items as equal; a SortColumn outside 0 to 4 throws.
                case 0:
                    return 0;

                case 1:
                    return tag.FileName.CompareTo(other.FileName);

                case 2:
                    return tag.LevelDate.CompareTo(other.LevelDate);

                case 3:
                    return tag.Date.CompareTo(other.Date);

                case 4:
                    return tag.BulletinType.CompareTo(other.BulletinType);
            }
            throw new Exception();
        }
    }
}

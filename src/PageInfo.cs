/*
 * Totals the serialized byte size of one page's bookmarks and links, plus fixed header and trailer
 * fields.
 */
using System.Collections.Generic;

namespace OutlookAddIn
{
    public class PageInfo
    {
        public List<Bookmark> Bookmarks { get; set; }
        public List<Link> Links { get; set; }
        internal uint GetSize()
        {
            uint size = 4 + 1; // size of the entire group + links count byte

            // Both lists must be non-null; an empty page yields 5 + 8 = 13 bytes.
            for (int i = 0; i < Bookmarks.Count; i++)
            {
                size += Bookmarks[i].GetSize();
            }

            for (int i = 0; i < Links.Count; i++)
            {
                size += Links[i].GetSize();
            }

            size += (4 + 4);//Calculated size + Actual size

            return size;
        }
    }
}

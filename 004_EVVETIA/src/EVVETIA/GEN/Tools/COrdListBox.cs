/*
 * Keeps a Windows Forms list box in order of a hidden key instead of its displayed text, and
 * switches off the built-in sort so it cannot undo that order. Each entry pairs its text with a
 * key. Insertion scans the list for the right slot, and moving an entry swaps the keys of two
 * neighbours and reinserts both.
 */
using System.Windows.Forms;

namespace EVVETIA.GEN.Tools
{
    public class COrdListBox : ListBox
    {
        /// <summary>
        /// True parses keys as Int32, so a non-numeric key throws. False compares them as strings,
        /// where "10" sorts before "9".
        /// </summary>
        private bool bNumeric = false;

        public COrdListBox()
        {
            bNumeric = true;
            this.Sorted = false;
        }
        public COrdListBox(bool bNum)
        {
            bNumeric = bNum;
            this.Sorted = false;
        }

        /// <summary>
        /// Inserts before the first entry with a larger key, so ties go after existing ones: with
        /// keys 1, 3 and 5, adding 3 lands at index 2. If no key is larger, the count is unchanged
        /// and the item is appended, which also covers an empty list.
        /// </summary>
        public void AddOrderedItem(string ItemText, string ItemOrder)
        {
            ItemData NewItem = new ItemData(ItemText, ItemOrder);
            int nCount = this.Items.Count;

            for (int i = 0; i < this.Items.Count; i++)
            {
                if (NewItem.IsLess((ItemData)this.Items[i], bNumeric))
                {
                    this.Items.Insert(i, NewItem);
                    break;
                }
            }

            if (nCount == this.Items.Count)
            {
                this.Items.Insert(nCount, NewItem);
            }
        }
        public string GetItemOrder(int index)
        {
            if (index < 0 || index >= this.Items.Count)
                return null;
            return ((ItemData)this.Items[index]).m_ItemOrder;
        }
        public void MoveUp(int index)
        {
            if (index < 1 || index >= this.Items.Count)
                return;
            ItemData Item1 = ((ItemData)this.Items[index]);
            ItemData Item2 = ((ItemData)this.Items[index - 1]);
            // Removes the higher index first so index - 1 still points at the neighbour;
            // reinserting both with swapped keys reverses their order.
            this.Items.RemoveAt(index);
            this.Items.RemoveAt(index - 1);
            AddOrderedItem(Item1.ToString(), Item2.ItemOrder);
            AddOrderedItem(Item2.ToString(), Item1.ItemOrder);
        }
        public void MoveDown(int index)
        {
            if (index < 0 || index >= this.Items.Count - 1)
                return;
            ItemData Item1 = ((ItemData)this.Items[index]);
            ItemData Item2 = ((ItemData)this.Items[index + 1]);
            this.Items.RemoveAt(index + 1);
            this.Items.RemoveAt(index);
            AddOrderedItem(Item1.ToString(), Item2.ItemOrder);
            AddOrderedItem(Item2.ToString(), Item1.ItemOrder);
        }

        private class ItemData
        {
            public string m_ItemText;
            public string m_ItemOrder;

            public ItemData(string str1, string str2)
            {
                m_ItemText = str1;
                m_ItemOrder = str2;
            }

            public override string ToString()
            {
                return m_ItemText;
            }

            public bool IsLess(ItemData d, bool bNum)
            {
                if (bNum)
                {
                    int i1 = System.Convert.ToInt32(m_ItemOrder);
                    int i2 = System.Convert.ToInt32(d.m_ItemOrder);
                    return i1 < i2;
                }
                else
                {
                    return m_ItemOrder.CompareTo(d.m_ItemOrder) < 0;
                }
            }
            public string ItemOrder
            {
                get { return this.m_ItemOrder; }
            }
        }
    }	
}

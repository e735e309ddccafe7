using System.Collections.Generic;

namespace LuaFramework
{
    /// <summary>
    /// A byte array and how much of it is used.
    /// </summary>
    public class MemBlock
    {
        public byte[] m_data;
        private int m_nLength;

        public MemBlock(MemPool pool, byte[] data, int nLen)
        {
            m_data = data;
            m_nLength = nLen;
        }

        public void setLength(int nLen)
        {
            m_nLength = nLen;
        }

        public int getLength()
        {
            return m_nLength;
        }
    }

    /// <summary>
    /// Reusable blocks of one size. A block of another size, such as a wrapped array, is not kept
    /// when it is recycled, so every block handed out holds a full receive.
    /// </summary>
    public class MemPool
    {
        private Stack<MemBlock> m_free = new Stack<MemBlock>();
        private int m_nBlockSize;

        public MemPool(int nCount, int nBlockSize)
        {
            m_nBlockSize = nBlockSize;
            for (int i = 0; i < nCount; i++)
            {
                m_free.Push(new MemBlock(this, new byte[nBlockSize], 0));
            }
        }

        public MemBlock getMemBlock()
        {
            if (m_free.Count > 0)
            {
                return m_free.Pop();
            }
            return new MemBlock(this, new byte[m_nBlockSize], 0);
        }

        public void recycleMemBlock(MemBlock block)
        {
            if (block.m_data.Length == m_nBlockSize)
            {
                m_free.Push(block);
            }
        }
    }
}

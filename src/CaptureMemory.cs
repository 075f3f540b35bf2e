/*
 * Manages capture memory with a buddy allocator over power-of-two blocks, whose sizes are stored
 * as base-2 logarithms. Every block sits in an address-ordered adjacency list, and free blocks
 * also sit in a per-size free list sorted by address. Allocation takes the smallest non-empty size
 * that fits and splits it down. Freeing merges a block with equal-sized, suitably aligned free
 * neighbours. Each DRAM segment also gets a tag slot carved from a tag region that grows on
 * demand, while the FastCap type hands out one fixed segment at a time.
 */
using System;
using System.Collections.Generic;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// A range of 2^Size bytes at Address; holding its own list nodes lets the manager unlink it
    /// from either list without searching.
    /// </summary>
    internal class CaptureMemoryBlock
    {
        internal LinkedListNode<CaptureMemoryBlock> AdjacentListNode;
        internal LinkedListNode<CaptureMemoryBlock> FreeListNode;

        internal CaptureMemoryBlock(uint address, int size)
        {
            Address = address;
            Size = size;
            AdjacentListNode = new LinkedListNode<CaptureMemoryBlock>(this);
            FreeListNode = new LinkedListNode<CaptureMemoryBlock>(this);
        }

        internal uint Address;
        /// <summary>
        /// Size is a base-2 logarithm, not a byte count.
        /// </summary>
        internal int Size;
        /// <summary>
        /// Set while the block is handed out or being split; ReturnBlock merges only with
        /// neighbours whose flag is clear.
        /// </summary>
        internal bool InUse;
    }

    public class CaptureMemorySegment
    {
        public CaptureMemorySegment(uint address, int logSize)
        {
            Address = address;
            LogSize = logSize;
        }

        /// <summary>
        /// Copies the block's address and log size at creation; Block links back so Free can return
        /// it.
        /// </summary>
        internal CaptureMemorySegment(CaptureMemoryBlock block)
        {
            Block = block;
            Address = block.Address;
            LogSize = block.Size;
        }

        public uint Address { get; set; }

        internal CaptureMemoryBlock Block { get; set; }

        public int LogSize { get; set; }

        public CaptureMemoryType MemoryType { get; set; }

        /// <summary>
        /// Byte count derived from LogSize, e.g. LogSize 11 gives 2048.
        /// </summary>
        public int Size
        {
            get { return 1 << LogSize; }
        }

        public uint TagAddress { get; set; }

        public int TagLogSize { get; set; }
    }

    public class CaptureMemoryManager
    {
        private const int maxLogSize = 30;
        private const int minLogSize = 2;
        /// <summary>
        /// All blocks, free or in use, in ascending address order, so list neighbours are also
        /// physical neighbours.
        /// </summary>
        private LinkedList<CaptureMemoryBlock> AdjacentList;
        /// <summary>
        /// Indexed by log size; entries below minLogSize stay null, which FreeSpace skips.
        /// </summary>
        private LinkedList<CaptureMemoryBlock>[] FreeLists;
        private List<CaptureMemorySegment> AllocatedSegmentList;
        internal List<uint> FreeTagList;
        /// <summary>
        /// MemorySize is a log size too: it indexes FreeLists and sizes the initial block, so it
        /// must not exceed maxLogSize.
        /// </summary>
        internal int MemorySize;
        private bool m_fastCapInUse = false;
        private CaptureMemorySegment m_fastCapSegment;
        private int m_tagLogSize;
        private int m_tagCount;

        internal CaptureMemoryManager(int memorySize)
        {
            MemorySize = memorySize;
            // The FastCap segment is fixed at address 0 with log size 11 and never enters the
            // buddy lists.
            m_fastCapSegment = new CaptureMemorySegment(0, 11);
            m_fastCapSegment.MemoryType = CaptureMemoryType.FastCap;
            // Defaults to 8-byte tags, 512 of them.
            Initialize(8, 512);
        }

        public int FreeSpace
        {
            get
            {
                int sum = 0;
                foreach (LinkedList<CaptureMemoryBlock> bucket in FreeLists)
                {
                    if (bucket == null)
                        continue;
                    foreach (CaptureMemoryBlock item in bucket)
                        sum += 1 << item.Size;
                }
                return sum;
            }
        }

        public int MaxFreeBlock
        {
            get
            {
                // Scans from the largest size down, so the first non-empty list gives the largest
                // free block in bytes.
                for (int i = maxLogSize; i >= minLogSize; i--)
                {
                    if (FreeLists[i].Count != 0)
                        return 1 << i;
                }

                return 0;
            }
        }

        public CaptureMemorySegment Allocate(UInt32 minSize, CaptureMemoryType memoryType)
        {
            CaptureMemorySegment allocedSegment;
            if (memoryType == CaptureMemoryType.Dram)
                allocedSegment = Allocate(Utility.Log2Ceiling(minSize));
            else
            {
                // Only one FastCap segment can be out at a time; a second request gets null until
                // the first is freed.
                allocedSegment = m_fastCapInUse ? null : m_fastCapSegment;
                if (allocedSegment != null)
                    m_fastCapInUse = true;
            }
            if (allocedSegment != null)
                AllocatedSegmentList.Add(allocedSegment);
            return allocedSegment;
        }

        private CaptureMemorySegment Allocate(int logSize)
        {
            // When tags run out, allocates as many again as already exist, doubling the pool; if
            // that fails the allocation returns null.
            if (FreeTagList.Count == 0)
                AllocateTags(m_tagCount);
            int lastIndex = FreeTagList.Count - 1;
            if (lastIndex < 0)
                return null;
            CaptureMemoryBlock block = GetFreeBlock(logSize);
            // On failure the tag stays in the pool, because it is taken only after a block is
            // found.
            if (block == null)
                return null;
            CaptureMemorySegment segment = new CaptureMemorySegment(block);
            segment.TagAddress = FreeTagList[lastIndex];
            FreeTagList.RemoveAt(lastIndex);
            segment.TagLogSize = m_tagLogSize;
            return segment;
        }

        private bool AllocateTags(int tagCount)
        {
            // Rounds the count up to a power of two and takes one block large enough for every
            // slot, e.g. 8-byte tags and 512 slots need log size 3+9=12; slots are then laid out
            // every 8 bytes from the block address.
            int tagSegmentCount = Utility.Log2Ceiling((uint)tagCount);
            tagCount = 1 << tagSegmentCount;
            int logSize = m_tagLogSize + tagSegmentCount;

            CaptureMemoryBlock block = GetFreeBlock(logSize);
            if (block == null)
                return false;

            uint tagAddress = block.Address;
            for (int i = 0; i < tagCount; i++)
            {
                FreeTagList.Add(tagAddress);
                tagAddress += 1U << m_tagLogSize;
            }
            m_tagCount += tagCount;

            return true;
        }

        public void Free(CaptureMemorySegment segment)
        {
            // Segments not in the allocated list, such as ones already freed or from before
            // Initialize, are ignored, so a second Free does nothing.
            if (AllocatedSegmentList.Remove(segment))
            {
                if (segment.MemoryType == CaptureMemoryType.FastCap)
                    m_fastCapInUse = false;
                else
                {
                    // Block is null for segments detached by Initialize.
                    if (segment.Block != null && segment.Block.InUse)
                        ReturnBlock(segment.Block);
                    FreeTagList.Add(segment.TagAddress);
                }
            }
        }

        public void Initialize(int tagSize, int tagCount)
        {
            // Detaches segments from the previous layout so their old blocks are never returned
            // into the new lists.
            if (AllocatedSegmentList != null)
                foreach (CaptureMemorySegment segment in AllocatedSegmentList)
                    segment.Block = null;

            AllocatedSegmentList = new List<CaptureMemorySegment>();
            m_fastCapInUse = false;

            AdjacentList = new LinkedList<CaptureMemoryBlock>();
            FreeLists = new LinkedList<CaptureMemoryBlock>[maxLogSize + 1];
            for (int i = minLogSize; i <= maxLogSize; i++)
                FreeLists[i] = new LinkedList<CaptureMemoryBlock>();

            CaptureMemoryBlock initialBlock = new CaptureMemoryBlock(0, MemorySize);
            AdjacentList.AddFirst(initialBlock);
            // AddFirst(value) wraps the block in a new node, so the block's fields are pointed at
            // the nodes actually in the lists, which later Remove calls need.
            initialBlock.AdjacentListNode = AdjacentList.First;
            FreeLists[MemorySize].AddFirst(initialBlock);
            initialBlock.FreeListNode = FreeLists[MemorySize].First;

            m_tagCount = 0;
            m_tagLogSize = Utility.Log2Ceiling((uint)tagSize);
            FreeTagList = new List<UInt32>(tagCount);
            AllocateTags(tagCount);
        }

        private CaptureMemoryBlock GetFreeBlock(int size)
        {
            CaptureMemoryBlock block = null;
            // Searches upward from the requested size to the first non-empty list; its first entry
            // has the lowest address because free lists are sorted. Lists exist only from
            // minLogSize up.
            int i = size;
            while (FreeLists[i].Count == 0)
            {
                i++;
                if (i > MemorySize)
                    return block;
            }
            block = FreeLists[i].First.Value;
            FreeLists[i].RemoveFirst();
            block.InUse = true;
            if (i > size)
                ResizeBlock(block, size);
            return block;
        }

        /// <summary>
        /// Halves the block until it reaches newSize, each time splitting off the upper half as a
        /// free peer placed right after it. Example: log size 12 at address 0 down to 10 yields
        /// peers (2048, 11) then (1024, 10), keeping the adjacency list in address order.
        /// </summary>
        private void ResizeBlock(CaptureMemoryBlock block, int newSize)
        {
            int count = block.Size - newSize;
            for (int i = 0; i < count; i++)
            {
                block.Size--;
                CaptureMemoryBlock peer = new CaptureMemoryBlock(block.Address + (1U << block.Size), block.Size);
                AdjacentList.AddAfter(block.AdjacentListNode, peer.AdjacentListNode);
                // Only the first peer goes through ReturnBlock's merge check; later ones go
                // straight to their free list.
                if (i == 0)
                    ReturnBlock(peer);
                else
                    AddToFreeList(peer);
            }
        }

        /// <summary>
        /// Inserts in ascending address order, ahead of the first entry with a higher address.
        /// </summary>
        private void AddToFreeList(CaptureMemoryBlock block)
        {
            LinkedList<CaptureMemoryBlock> list = FreeLists[block.Size];
            if (list.Count == 0)
            {
                list.AddFirst(block.FreeListNode);
                return;
            }
            LinkedListNode<CaptureMemoryBlock> node = list.First;
            while (true)
            {
                if (node.Value.Address > block.Address)
                {
                    list.AddBefore(node, block.FreeListNode);
                    return;
                }

                if (node.Next == null)
                {
                    list.AddAfter(node, block.FreeListNode);
                    return;
                }
                else
                    node = node.Next;
            }
        }

        private bool AddressAligned(uint address, int size)
        {
            // True when address is a multiple of 2^size, e.g. 2048 with size 11 but not with size
            // 12.
            return (address & ((1U << size) - 1)) == 0;
        }

        /// <summary>
        /// Merges repeatedly with a free, equal-sized neighbour while the lower of the pair is
        /// aligned to the doubled size, which makes the two buddies. Example: freeing (1024, 10)
        /// next to a free (0, 10) gives (0, 11); a free (2048, 11) then gives (0, 12).
        /// </summary>
        private void ReturnBlock(CaptureMemoryBlock block)
        {
            bool bDone;

            LinkedListNode<CaptureMemoryBlock> indexNode = block.AdjacentListNode;
            do
            {
                bDone = true;

                if (indexNode.Previous != null)
                {
                    CaptureMemoryBlock prevBlock = indexNode.Previous.Value;
                    if (!prevBlock.InUse && prevBlock.Size == block.Size && AddressAligned(prevBlock.Address, block.Size + 1))
                    {
                        // The neighbour leaves its free list before Size grows, while it is still
                        // filed under the old size.
                        FreeLists[block.Size].Remove(prevBlock.FreeListNode);
                        AdjacentList.Remove(prevBlock.AdjacentListNode);
                        block.Address = prevBlock.Address;
                        block.Size++;
                        bDone = false;
                    }
                }
                if (indexNode.Next != null)
                {
                    CaptureMemoryBlock nextBlock = indexNode.Next.Value;
                    if (!nextBlock.InUse && nextBlock.Size == block.Size && AddressAligned(block.Address, block.Size + 1))
                    {
                        FreeLists[block.Size].Remove(nextBlock.FreeListNode);
                        AdjacentList.Remove(indexNode.Next);
                        block.Size++;
                        bDone = false;
                    }
                }
            }
            while (!bDone);

            block.InUse = false;
            AddToFreeList(block);
        }
    }
}

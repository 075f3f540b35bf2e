/*
 * Models the playback program and sample memory of a waveform generator, and writes both to a
 * TxFpga. MemorySegmentList is an allocator over one address space of 64-bit words. It keeps every
 * MemoryBlock in address order and the free ones also in a size-ordered list. Arb owns two such
 * lists (block RAM and DRAM), plus a SequenceList whose Sequences hold Fields that point at
 * segments. A segment must be added to a list before SetMemory or Apply reads its address. Apply
 * then numbers every field in sequence order, fills the FPGA's tables and calls SetArb.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Decodes the integer value of an ArbDataFormat as a bit field: bits 0 to 4 are Pack, bit 5 is
    /// Size, bit 6 is Real and bit 7 is Map.
    /// </summary>
    struct DataFormat
    {
        private int m_dataFormat;

        public DataFormat(ArbDataFormat dataFormat)
        {
            m_dataFormat = (int)dataFormat;
        }

        public int Pack { get { return m_dataFormat & 0x1f; } }
        public int Size { get { return (m_dataFormat >> 5) & 1; } }
        public int Real { get { return (m_dataFormat >> 6) & 1; } }
        public int Map { get { return (m_dataFormat >> 7) & 1; } }

        public bool IsSymbol { get { return Map == 1; } }
        public bool IsReal { get { return Real == 1; } }

        /// <summary>
        /// Pack 0 gives 16 samples per word, Pack 2 gives 4 and Pack 4 gives 1, matching the symbol
        /// widths of 4 &lt;&lt; Pack bits that ConvertData packs into a 64-bit word.
        /// </summary>
        public int SamplesPerWord { get { return 1 << (4 - Pack); } }
    }

    /// <summary>
    /// Describes one entry of the FPGA field table: its format, source, sample count, marks and the
    /// segment it reads from. Apply copies these properties into a TxFpga.Field.
    /// </summary>
    public class Field
    {
        bool m_Constant;
        ArbDataFormat m_DataFormat;
        int m_DataMarkMask;
        ArbDataSource m_DataSource;
        uint m_Length;
        int m_Marks;
        int m_MapSelect;
        MemorySegment m_MemorySegment;
        /// <summary>
        /// Set by Apply to the field-table index this field was written at, so it only holds a
        /// value after an Apply.
        /// </summary>
        internal int FieldIndex;

        public Field()
        {
            // All four mask bits are set by default, and the constructors chain here so they keep
            // this default.
            m_DataMarkMask = 0x0f;
        }

        public Field(bool constant,
                     ArbDataFormat dataFormat,
                     ArbDataSource dataSource,
                     uint length,
                     int marks,
                     int mapSelect,
                     MemorySegment memorySegment)
            :this()
        {
            m_Constant = constant;
            m_DataFormat = dataFormat;
            m_DataSource = dataSource;
            m_Length = length;
            m_Marks = marks;
            m_MapSelect = mapSelect;
            m_MemorySegment = memorySegment;
        }

        public Field(bool constant,
                     ArbDataFormat dataFormat,
                     ArbDataSource dataSource,
                     uint length,
                     int marks,
                     int mapSelect,
                     MemorySegment memorySegment,
                     int dataMarkMask)
            :this()
        {
            m_Constant = constant;
            m_DataFormat = dataFormat;
            m_DataSource = dataSource;
            m_Length = length;
            m_Marks = marks;
            m_MapSelect = mapSelect;
            m_MemorySegment = memorySegment;
            // This constructor stores dataMarkMask as given, without the four-bit masking the
            // property setter applies.
            m_DataMarkMask = dataMarkMask;
        }

        public bool Constant { get { return m_Constant; } set { m_Constant = value; } }
        public ArbDataFormat DataFormat { get { return m_DataFormat; } set { m_DataFormat = value; } }
        /// <summary>
        /// Only the low four bits are kept, so 0x1f is stored as 0x0f.
        /// </summary>
        public int DataMarkMask { get { return m_DataMarkMask; } set { m_DataMarkMask = value & 0x0f; } }
        public ArbDataSource DataSource { get { return m_DataSource; } set { m_DataSource = value; } }
        public uint Length { get { return m_Length; } set { m_Length = value; } }
        public int MapSelect { get { return m_MapSelect; } set { m_MapSelect = value; } }
        public int Marks { get { return m_Marks; } set { m_Marks = value; } }
        public MemorySegment MemorySegment { get { return m_MemorySegment; } set { m_MemorySegment = value; } }
    }

    public class FieldList : List<Field> { }

    /// <summary>
    /// A caller-sized region of sample memory, with Length counted in samples and Size in 64-bit
    /// words. Configured, Block, SegmentList and IsDram are filled in by
    /// MemorySegmentList.ConfigureSegment when the segment is added; removal clears Configured.
    /// </summary>
    public class MemorySegment
    {
        ArbDataFormat m_DataFormat;
        uint m_Length;
        bool m_Raw;
        internal bool Configured;
        internal bool IsDram;
        internal MemoryBlock Block;
        internal MemorySegmentList SegmentList;
        
        public MemorySegment()
        {
            // The length constructors set the format explicitly; only this one defaults it to
            // IQ64Bit.
            m_DataFormat = ArbDataFormat.IQ64Bit;
        }

        public MemorySegment(uint length, ArbDataFormat format)
        {
            m_Length = length;
            m_DataFormat = format;
        }

        public MemorySegment(uint length, ArbDataFormat format, bool raw)
            : this(length, format)
        {
            m_Raw = raw;
        }

        public ArbDataFormat DataFormat { get { return m_DataFormat; } set { m_DataFormat = value; } }

        public uint Length { 
            get 
            { 
                return m_Length; 
            }
            set 
            { 
                // A segment that is not yet configured has no block, so any length is accepted;
                // once allocated, the length may only shrink.
                if (this.Configured && value != m_Length)
                {
                    if (value > m_Length)
                        throw new ApplicationException("Cannot increase the size of a MemorySegment");

                    // Converts samples to words and rounds up to the list's block granule.
                    // Example: 10 samples at 4 per word give 3 words, which DRAM (granule 4)
                    // rounds to 4 and block RAM (granule 1) keeps as 3. The mask trick needs
                    // MinBlockSize to be a power of two.
                    int newSize = (int)((value + SamplesPerWord - 1) / SamplesPerWord);
                    newSize = (newSize + SegmentList.MinBlockSize - 1) & ~(SegmentList.MinBlockSize - 1);
                    // A shrink that leaves the rounded word count unchanged keeps the block;
                    // otherwise the tail goes back to the free list.
                    if (newSize != Block.Size)
                        SegmentList.ResizeBlock(Block, newSize);
                }
                m_Length = value; 
            } 
        }

        /// <summary>
        /// Reads the allocated block, so it needs the segment to be configured; after a Pack it
        /// returns the block's new address.
        /// </summary>
        internal int MemoryAddress {get { return Block.Address; }}

        public bool Raw { get { return m_Raw; } set { m_Raw = value; } }

        /// <summary>
        /// Rounds up, so 5 samples at 2 per word need 3 words; a zero length gives 0, which
        /// ConfigureSegment rejects.
        /// </summary>
        internal int Size 
        {
            get 
            {
                uint samplesPerWord = SamplesPerWord;
                return (int)((m_Length + samplesPerWord - 1) / samplesPerWord);
            }
        }

        internal uint SamplesPerWord 
        {
            get
            {
                int pack = new DataFormat(m_DataFormat).Pack;
                // Same result as DataFormat.SamplesPerWord, 16 >> Pack.
                return (uint)(16 >> pack); ;
            }
        }
    }

    /// <summary>
    /// Allocator for one memory. Blocks in AdjacentList cover addresses 0 to MemorySize in order,
    /// with no gaps. FreeList holds only the free blocks, sorted by ascending size and then
    /// ascending address. Adding a segment takes the smallest free block that fits and trims it.
    /// Removing one merges the block with free neighbours, so two free blocks never sit next to
    /// each other.
    /// </summary>
    public class MemorySegmentList : IList<MemorySegment>, System.Collections.IList
    {
        /// <summary>
        /// Segments in the order callers added or inserted them, which is independent of their
        /// addresses.
        /// </summary>
        internal List<MemorySegment> List;
        internal LinkedList<MemoryBlock> AdjacentList;
        internal LinkedList<MemoryBlock> FreeList;
        internal int MinBlockSize;
        internal int MemorySize;
        internal bool IsDram;

        internal MemorySegmentList(int memorySize, int minBlockSize)
        {
            MemorySize = memorySize;
            MinBlockSize = minBlockSize;
            // Arb passes 1 for block RAM and 4 for DRAM, so a granule above one marks the DRAM
            // list.
            IsDram = minBlockSize > 1;
            List = new List<MemorySegment>();
            AdjacentList = new LinkedList<MemoryBlock>();
            FreeList = new LinkedList<MemoryBlock>();
            InitializeLists();
        }

        /// <summary>
        /// Setting frees the old segment's block and allocates a new one, so the new segment may
        /// end up at a different address.
        /// </summary>
        public MemorySegment this[int index] { get { return List[index]; } set { RemoveAt(index); Insert(index, value); } }
        object System.Collections.IList.this[int index] { get { return this.List[index]; } set { this[index] = (MemorySegment)(value); } } 
        public int Count { get { return List.Count; } }
        /// <summary>
        /// Total free words, possibly scattered; a single segment is limited by MaxFreeBlock, not
        /// by this sum.
        /// </summary>
        public int FreeSpace
        {
            get
            {
                int freeSize = 0;
                foreach (MemoryBlock block in FreeList)
                    freeSize += block.Size;
                return freeSize;
            }
        }
        public bool IsFixedSize { get { return false; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        /// <summary>
        /// FreeList is sorted by ascending size, so its last node is the largest free block; an
        /// empty list (memory fully used) gives 0.
        /// </summary>
        public int MaxFreeBlock { get { return FreeList.Last != null ? FreeList.Last.Value.Size : 0; } }
        public object SyncRoot { get { return ((System.Collections.ICollection)List).SyncRoot; } }

        /// <summary>
        /// The whole memory starts as one free block at address 0, linked through the two nodes the
        /// block created for itself.
        /// </summary>
        void InitializeLists()
        {
            MemoryBlock block = new MemoryBlock(0, MemorySize);
            this.AdjacentList.AddFirst(block);
            block.AdjacentListNode = AdjacentList.First;
            this.FreeList.AddFirst(block);
            block.FreeListNode = FreeList.First;
        }

        /// <summary>
        /// Walks the size-ascending free list, so the first block with at least minSize words is
        /// the smallest that fits. It is unlinked from FreeList but stays in AdjacentList.
        /// ConfigureSegment checks MaxFreeBlock first, so a fitting block exists.
        /// </summary>
        MemoryBlock GetFreeBlock(int minSize)
        {           
            MemoryBlock block = this.FreeList.First.Value;
            while (true)
            {
                if (block == null)
                    throw new ApplicationException("Cannot add segment.  Insufficient space.");
                
                if (block.Size >= minSize)
                    break;
                
                block = block.FreeListNode.Next.Value;
            }
            this.FreeList.Remove(block.FreeListNode);
            return block;
        }

        /// <summary>
        /// Shrinks a block to newSize words and turns the tail into a new free block placed right
        /// after it. Example: a block at 100 with 16 words, cut to 4, leaves a free block at 104
        /// with 12 words. If the following block at 116 is free with 8 words, it is absorbed and
        /// the free block becomes 20 words.
        /// </summary>
        internal void ResizeBlock(MemoryBlock block, int newSize)
        {
            int address = block.Address + newSize;
            // Callers only pass a smaller size, so the tail is never empty.
            int size = block.Size - newSize;
            MemoryBlock freeBlock = new MemoryBlock(address, size);
            LinkedListNode<MemoryBlock> nextNode = block.AdjacentListNode.Next;
            if (nextNode != null && nextNode.Value.InUse == false)
            {
                FreeList.Remove(nextNode.Value.FreeListNode);
                AdjacentList.Remove(nextNode);
                freeBlock.Size += nextNode.Value.Size;
            }
            // The tail must be linked into address order here, because ReturnFreeBlock touches
            // FreeList only.
            AdjacentList.AddAfter(block.AdjacentListNode, freeBlock.AdjacentListNode);
            ReturnFreeBlock(freeBlock);
            block.Size = newSize;
        }

        /// <summary>
        /// Inserts a free block before the first larger block, or before an equal-sized one at a
        /// higher address. Example: into free sizes [4, 8@200], a block 8@120 passes 4 and goes
        /// before 8@200.
        /// </summary>
        void ReturnFreeBlock(MemoryBlock block)
        {
            // The free list is empty when every word is allocated.
            if (this.FreeList.Count == 0)
            {
                this.FreeList.AddFirst(block.FreeListNode);
                return;
            }

            int blockSize = block.Size;
            LinkedListNode<MemoryBlock> currentBlockNode = this.FreeList.First;
            while (true)
            {
                if (currentBlockNode.Value.Size > blockSize)
                {
                    this.FreeList.AddBefore(currentBlockNode, block.FreeListNode);
                    return;
                }
                // No larger block exists, so this one becomes the new largest, which is what
                // MaxFreeBlock reads.
                if (currentBlockNode.Next == null)
                {
                    this.FreeList.AddAfter(currentBlockNode, block.FreeListNode);
                    return;
                }
                if (currentBlockNode.Value.Size == blockSize && currentBlockNode.Value.Address > block.Address)
                {
                    this.FreeList.AddBefore(currentBlockNode, block.FreeListNode);
                    return;
                }
                currentBlockNode = currentBlockNode.Next;
            }
        }

        /// <summary>
        /// Frees a used block and merges it with a free block on either side, then files the result
        /// in FreeList. Example: free 0 to 9, used 10 to 19 and free 20 to 24 become one free block
        /// at 0 with 25 words, reusing the freed block's object.
        /// </summary>
        void ReturnUsedBlock(MemoryBlock block)
        {
            LinkedListNode<MemoryBlock> blockNode = block.AdjacentListNode;
            if (blockNode.Previous != null)
            {
                MemoryBlock previousBlock = blockNode.Previous.Value;
                if (previousBlock.InUse == false)
                {
                    FreeList.Remove(previousBlock.FreeListNode);
                    AdjacentList.Remove(blockNode.Previous);
                    // The merged block takes the lower start address of its predecessor.
                    block.Address = previousBlock.Address;
                    block.Size += previousBlock.Size;
                }
            }
            
            if (blockNode.Next != null)
            {
                MemoryBlock nextBlock = blockNode.Next.Value;
                if (nextBlock.InUse == false)
                {
                    FreeList.Remove(nextBlock.FreeListNode);
                    AdjacentList.Remove(blockNode.Next);
                    block.Size += nextBlock.Size;
                }
            }
            block.InUse = false;
            ReturnFreeBlock(block);
        }

        /// <summary>
        /// Validates, rounds the word size up to the granule, takes the smallest fitting free block
        /// and trims it. All checks run before any list changes, so a rejected segment leaves the
        /// allocator untouched. Example in DRAM: 5 words round to 8, and a free block of 12 is
        /// split into 8 used and 4 free.
        /// </summary>
        void ConfigureSegment(MemorySegment segment)
        {
            if (segment.Configured)
                throw new ApplicationException("Segment is already configured");
            if (segment.Size <= 0)
                throw new ApplicationException("Invalid segment length");
            if (segment.Size > this.MaxFreeBlock)
                throw new ApplicationException("Segment size is greater than the largest free block");
            int alignedSize = (segment.Size + this.MinBlockSize - 1) & ~(this.MinBlockSize - 1);
            MemoryBlock block = GetFreeBlock(alignedSize);
            if (block.Size != alignedSize)
                ResizeBlock(block, alignedSize);
            block.InUse = true;
            segment.Configured = true;
            segment.SegmentList = this;
            segment.IsDram = this.IsDram;
            segment.Block = block;
        }

        /// <summary>
        /// Compacts used blocks toward address 0. Walking in address order, a free block swaps
        /// places with the block after it. The data is moved from the old to the new address
        /// through the delegate (source, destination, word count), and the free block slides up.
        /// Example: used A at 0 (4 words), free at 4 (4), used B at 8 (8). B moves from 8 to 4,
        /// leaving free space at 12. Segments keep their blocks, so their addresses change and
        /// fields must be applied again.
        /// </summary>
        internal void Pack(MemoryMoveDelegate move)
        {
            LinkedListNode<MemoryBlock> currentNode = AdjacentList.First;
            while (true)
            {
                if (currentNode.Next == null)
                    break;

                if (currentNode.Value.InUse == true)
                {
                    currentNode = currentNode.Next;
                    continue;
                }

                // Free blocks are never adjacent, so the block after a free one is a used block
                // that can be moved down.
                MemoryBlock block = currentNode.Next.Value;
                MemoryBlock freeBlock = currentNode.Value;
                move(block.Address, freeBlock.Address, block.Size);
                block.Address = freeBlock.Address;
                freeBlock.Address = block.Address + block.Size;
                AdjacentList.Remove(currentNode);
                // The free node is relinked after the moved block, so the loop continues from the
                // same free block at its new place.
                AdjacentList.AddAfter(block.AdjacentListNode, currentNode);

                if (currentNode.Next == null)
                    break;

                MemoryBlock next = currentNode.Next.Value;
                // If the free block now touches another free block, they merge, and the result is
                // refiled in FreeList because its size changed.
                if (next.InUse != true)
                {
                    FreeList.Remove(freeBlock.FreeListNode);
                    FreeList.Remove(next.FreeListNode);
                    AdjacentList.Remove(currentNode.Next);
                    freeBlock.Size += next.Size;
                    ReturnFreeBlock(freeBlock);
                }
            }
        }

        public void Add(MemorySegment segment)
        {
            // Allocation runs first, so a segment that does not fit throws before it appears in
            // List.
            ConfigureSegment(segment);
            List.Add(segment);
        }

        public int Add(object value)
        {
            Add((MemorySegment)value);
            return (this.List.Count - 1);
        }

        public void AddRange(IEnumerable<MemorySegment> segments)
        {
            foreach (MemorySegment segment in segments)
                Add(segment);
        }

        /// <summary>
        /// Resets the memory to one free block; the segments are marked unconfigured so they can be
        /// added again.
        /// </summary>
        public void Clear()
        {
            foreach (MemorySegment segment in List)
                segment.Configured = false;
            List.Clear();
            AdjacentList.Clear();
            FreeList.Clear();
            InitializeLists();
        }

        public bool Contains(MemorySegment segment)
        {
            return List.Contains(segment);
        }

        public bool Contains(object value)
        {
            return this.Contains((MemorySegment)value);
        }

        public void CopyTo(MemorySegment[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }

        public void CopyTo(Array array, int arrayIndex)
        {
            CopyTo((MemorySegment[])array, arrayIndex);
        }

        public IEnumerator<MemorySegment> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.List.GetEnumerator();
        }

        public int IndexOf(MemorySegment segment)
        {
            return List.IndexOf(segment);
        }

        public int IndexOf(object value)
        {
            return IndexOf((MemorySegment)value);
        }

        public void Insert(int index, MemorySegment segment)
        {
            ConfigureSegment(segment);
            List.Insert(index, segment);
        }

        public void Insert(int index, object value)
        {
            Insert(index, (MemorySegment)value);
        }

        public bool Remove(MemorySegment segment)
        {
            // Only a segment held by this list gives back its block; any other returns false and
            // changes nothing.
            if (List.Remove(segment))
            {
                segment.Configured = false;
                ReturnUsedBlock(segment.Block);
                return true;
            }
            return false;
        }

        public void Remove(object value)
        {
            Remove((MemorySegment)value);
        }

        public void RemoveAt(int index)
        {
            MemorySegment segment = List[index];
            List.RemoveAt(index);
            segment.Configured = false;
            ReturnUsedBlock(segment.Block);
        }
    }

    /// <summary>
    /// One contiguous run of words. It owns its node for each list, so it can be unlinked or
    /// relinked without searching. InUse tells neighbours whether the block may be merged.
    /// </summary>
    class MemoryBlock
    {
        internal LinkedListNode<MemoryBlock> AdjacentListNode;
        internal LinkedListNode<MemoryBlock> FreeListNode;
        internal int Address;
        internal int Size;
        internal bool InUse;

        internal MemoryBlock(int address, int size)
        {
            Address = address;
            Size = size;
            AdjacentListNode = new LinkedListNode<MemoryBlock>(this);
            FreeListNode = new LinkedListNode<MemoryBlock>(this);
        }
    }
 
    /// <summary>
    /// One entry of the FPGA sequence table. Apply writes its fields consecutively into the field
    /// table and writes RepeatCount minus one, Marks, NextSequence and the two flags into the
    /// sequence registers.
    /// </summary>
    public class Sequence
    {
        FieldList m_FieldList;
        int m_RepeatCount;
        int m_NextSequence;
        int m_Marks;
        bool m_TriggeredAdvance;
        bool m_Abort;
        /// <summary>
        /// Set by Apply to the field-table index of this sequence's first field.
        /// </summary>
        internal int FieldAddress;

        public Sequence()
        {
            m_FieldList = new FieldList();
        }

        public Sequence(FieldList fieldList, int marks, int next, int repeatCount)
            : this()
        {
            // A null list keeps the empty FieldList created by the chained constructor.
            if (fieldList != null) m_FieldList = fieldList;
            m_Marks = marks;
            m_NextSequence = next;
            m_RepeatCount = repeatCount;
        }

        public Sequence(FieldList fieldList, int marks, int next, int repeatCount, bool triggeredAdvance)
            : this()
        {
            if (fieldList != null) m_FieldList = fieldList;
            m_Marks = marks;
            m_NextSequence = next;
            m_RepeatCount = repeatCount;
            m_TriggeredAdvance = triggeredAdvance;
        }

        public Sequence(FieldList fieldList, int marks, int next, int repeatCount, bool triggeredAdvance, bool abort)
            : this()
        {
            if (fieldList != null) m_FieldList = fieldList; 
            m_Marks = marks;
            m_NextSequence = next;
            m_RepeatCount = repeatCount;
            m_TriggeredAdvance = triggeredAdvance;
            m_Abort = abort;
        }

        public bool Abort { get { return m_Abort; } set { m_Abort = value; } }
        /// <summary>
        /// The setter keeps four bits, while the constructors store marks as given.
        /// </summary>
        public int Marks { get { return m_Marks; } set { m_Marks = value & 0x0f; } }
        public int NextSequence { get { return m_NextSequence; } set { m_NextSequence = value; } }
        public int RepeatCount { get { return m_RepeatCount; } set { m_RepeatCount = value; } }
        public bool TriggeredAdvance { get { return m_TriggeredAdvance; } set { m_TriggeredAdvance = value; } }
        public FieldList FieldList { get { return m_FieldList; } }
    }

    public class SequenceList : List<Sequence> { }

    /// <summary>
    /// Front end for one generator. It holds the sequence program and the block RAM and DRAM
    /// allocators, writes sample data into the FPGA's memories and transfers the tables through
    /// Apply.
    /// </summary>
    public class Arb
    {
        SequenceList m_SequenceList;
        MemorySegmentList m_BlockRamSegmentList;
        MemorySegmentList m_DramSegmentList;
        IPort m_port;
        TxFpga m_txFpga;
        /// <summary>
        /// Set when the sequence list is handed out or memory is packed, and cleared once Apply has
        /// written the tables.
        /// </summary>
        internal bool NeedApply;

        internal Arb(IPort port, TxFpga txFpga)
        {
            m_port = port;
            m_txFpga = txFpga;
            m_SequenceList = new SequenceList();
            // Block RAM has 4096 words with a granule of one word; DRAM takes its size from the
            // FPGA with a granule of four.
            m_BlockRamSegmentList = new MemorySegmentList(4096, 1);
            m_DramSegmentList = new MemorySegmentList(txFpga.DramSize, 4);
        }

        /// <summary>
        /// Rebuilds the DRAM allocator for a changed FPGA DRAM size, but only while it holds no
        /// segments, so allocated addresses never move. With segments present, the old size stays
        /// in effect.
        /// </summary>
        internal void SetDramSize()
        {
            if (m_txFpga.DramSize != this.m_DramSegmentList.MemorySize)
            {
                if (m_DramSegmentList.Count == 0)
                {
                    m_DramSegmentList = new MemorySegmentList(m_txFpga.DramSize, 4);
                }
            }
        }

        /// <summary>
        /// Converts arbData into 64-bit words and writes them starting at the word holding
        /// sampleOffset inside the segment. An offset that is not a multiple of SamplesPerWord
        /// rounds down to that word's start.
        /// </summary>
        public void SetMemory<T>(MemorySegment segment, int sampleOffset, ArraySegment<T> arbData)
        {
            DataFormat format = new DataFormat(segment.DataFormat);
            int arbDataCount = arbData.Count;
            if (format.IsSymbol == false && format.IsReal == false && typeof(ArraySegment<Complex>).IsAssignableFrom(arbData.GetType()) == false)
                arbDataCount = arbDataCount / 2;
            int samplesPerWord = format.SamplesPerWord;
            int address = segment.MemoryAddress + sampleOffset / samplesPerWord;
            // Raw data is sized by bytes, so 200 ints (800 bytes) make 100 words. Otherwise, 50
            // samples at 2 per word make 25 words.
            int wordCount = segment.Raw ? (int)(((long)arbData.Count * System.Buffer.ByteLength(arbData.Array) / arbData.Array.Length) / 8) : (arbDataCount + samplesPerWord - 1) / samplesPerWord;
            
            if (segment.IsDram)
            {
                // DRAM writes cover whole groups of four words, so 10 words become 12, and the
                // extra words in the buffer stay zero.
                wordCount = (wordCount + 3) & ~3;
                // A raw int segment that already holds exactly two ints per padded word is passed
                // straight through without copying.
                if (segment.Raw && arbData is ArraySegment<int> && arbData.Count == wordCount * 2)
                {
                    m_txFpga.WriteDram(address, arbData);
                }
                else
                {
                    // Each 64-bit word takes two ints.
                    int[] data = new int[wordCount * 2];
                    ConvertData(arbData.Array, arbData.Offset, wordCount, data, 0, segment.DataFormat, segment.Raw);
                    m_txFpga.WriteDram(address, new ArraySegment<int>(data));
                }
            }
            else
            {
                int[] data = new int[wordCount * 2];
                ConvertData(arbData.Array, arbData.Offset, wordCount, data, 0, segment.DataFormat, segment.Raw);
                m_txFpga.WriteBlockRam(address, new ArraySegment<int>(data));
            }
        }

        public void PackDram()
        {
            m_DramSegmentList.Pack(m_txFpga.MoveDram);
            NeedApply = true;
        }

        public void PackBlockRam()
        {
            m_BlockRamSegmentList.Pack(m_txFpga.MoveBlockRam);
            NeedApply = true;
        }
        
        /// <summary>
        /// Packs src into dest as 64-bit words, two ints each, following format, and writes at most
        /// the words that fit. A src that is not an array leaves dest zero.
        /// </summary>
        void ConvertData(object src, int srcOffset, int size, int[] dest, int offset, ArbDataFormat format, bool raw)
        {
            Array srcArray = src as Array;
            if (srcArray == null)
                return;

            int length = Math.Min(size, dest.Length / 2 - offset);

            if (raw)
            {
                int elementSize = Buffer.ByteLength(srcArray) / srcArray.Length;
                // Raw data is copied byte for byte, limited to what remains in the source after
                // srcOffset.
                int byteLength = Math.Min(length * 8, Buffer.ByteLength(srcArray) - srcOffset * elementSize);
                Buffer.BlockCopy(srcArray, srcOffset * elementSize, dest, offset * 8, byteLength);   
            }
            else
            {
                DataFormat specifiedFormat = new DataFormat(format);
                if (specifiedFormat.IsSymbol)
                {
                    // A symbol is 4 << Pack bits wide: Pack 0 gives 4 bits (16 per word) and Pack
                    // 2 gives 16 bits (4 per word).
                    int numOfBits = (1 << specifiedFormat.Pack) * 4;
                    int numOfBytes = numOfBits / 8;
                    int elementSize = Buffer.ByteLength(srcArray) / srcArray.Length;
                    // When the element width equals the symbol width, the bytes already have the
                    // word layout and are block-copied. Otherwise each element is cut to numOfBits
                    // and packed, with the first symbol in the lowest bits.
                    if (elementSize == numOfBytes)
                    {
                        int byteLength = Math.Min(length * 8, Buffer.ByteLength(srcArray) - srcOffset * elementSize);
                        Buffer.BlockCopy(srcArray, srcOffset * elementSize, dest, offset * 8, byteLength);
                    }
                    else
                    {
                        int samplesPerWord = 1 << (4 - specifiedFormat.Pack);
                        int sampleCount = (srcArray.Length + samplesPerWord - 1) / samplesPerWord;
                        int max = Math.Min(length, sampleCount);
                        // Keeps the low numOfBits bits, so 4-bit symbols use 0xF.
                        ulong mask = ~(ulong.MaxValue << numOfBits);
                        int index = srcOffset;
                        for (int i = 0; i < max; i++)
                        {
                            ulong value = 0;
                            int max2 = Math.Min(samplesPerWord, srcArray.Length - index);
                            for (int j = 0; j < max2; j++)
                            {
                                ulong temp = Convert.ToUInt64(srcArray.GetValue(index++));
                                // Example with 4-bit symbols: elements 1 and 2 give the word 0x21.
                                value |= (temp & mask) << (j * numOfBits);
                            }
                            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dest, i * 8, 8);
                        }
                    }
                }
                else if (srcArray.GetType() == typeof(Complex[]))
                {
                    Complex[] srcData = (Complex[])src;
                    if (specifiedFormat.Size == 0)
                    {
                        int index = srcOffset;
                        // An odd sample count leaves the upper half of the last word zero, through
                        // the break when the source runs out.
                        int max = Math.Min(length, (srcArray.Length - srcOffset + 1) / 2);
                        for (int i = 0; i < max; i++)
                        {
                            ulong value = 0;
                            for (int j = 0; j < 2; j++)
                            {
                                double temp = Math.Round(srcData[index].re * 32768);
                                short sample = (short)Math.Min(short.MaxValue, Math.Max(short.MinValue, temp));
                                value |= ((ulong)(ushort)sample) << (j * 32);
                                temp = Math.Round(srcData[index++].im * 32768);
                                sample = (short)Math.Min(short.MaxValue, Math.Max(short.MinValue, temp));
                                value |= ((ulong)(ushort)sample) << (j * 32 + 16);
                                if (index >= srcArray.Length)
                                    break;
                            }
                            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dest, i * 8, 8);
                        }
                    }
                    else
                    {
                        int max = Math.Min(length, srcArray.Length - srcOffset);
                        for (int i = 0; i < max; i++)
                        {
                            double temp = Math.Round(srcData[srcOffset + i].re * 0x800000);
                            int sample = (int)Math.Min(0x7fffff, Math.Max(-0x800000, temp));
                            ulong value = (ulong)(sample & 0xffffff);
                            temp = Math.Round(srcData[srcOffset + i].im * 0x800000);
                            sample = (int)Math.Min(0x7fffff, Math.Max(-0x800000, temp));
                            value |= (((ulong)sample) << 40);

                            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dest, i * 8, 8);
                        }
                    }
                }
                else if (srcArray.GetType() == typeof(float[]) || srcArray.GetType() == typeof(double[]))
                {
                    // A real array in Size 0 is written as 16-bit samples, four to a word, each at
                    // byte i * 2; the loop stops once the source is used up. Example: 0.25 becomes
                    // 8192.
                    if (specifiedFormat.Size == 0)
                    {
                        int index = srcOffset;
                        int max = Math.Min(length, (srcArray.Length + 3) / 4) * 4;
                        for (int i = 0; i < max; i++)
                        {
                            double temp = Math.Round(Convert.ToDouble(srcArray.GetValue(index++)) * 32768);
                            short sample = (short)Math.Min(short.MaxValue, Math.Max(short.MinValue, temp));
                            Buffer.BlockCopy(BitConverter.GetBytes(sample), 0, dest, i * 2, 2);
                            if (index >= srcArray.Length)
                                break;
                        }
                    }
                    else
                    {
                        int index = srcOffset;
                        int max = Math.Min(length, (srcArray.Length + 1) / 2) * 2;
                        for (int i = 0; i < max; i++)
                        {
                            double temp = Math.Round(Convert.ToDouble(srcArray.GetValue(index++)) * 0x800000);
                            // In Size 1, each 24-bit sample is shifted into the top of a 32-bit
                            // slot, two per word, so 0.5 becomes 0x40000000.
                            int value = (int)Math.Min(0x7fffff, Math.Max(-0x800000, temp)) << 8;
                            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dest, i * 4, 4);
                            if (index >= srcArray.Length)
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the fields of all sequences one after another in the field table, in sequence
        /// order. Each sequence records its first field index. Example: 2 fields in sequence 0 and
        /// 3 in sequence 1 give indices 0 to 1 and 2 to 4, FieldAddress 0 and 2, and FieldCount 5.
        /// </summary>
        internal void Apply(IPort port)
        {
            int address = 0;
            int sequenceCount = m_SequenceList.Count;
            for (int sequenceIndex = 0; sequenceIndex < sequenceCount; sequenceIndex++)
            {
                Sequence sequence = m_SequenceList[sequenceIndex];
                sequence.FieldAddress = address;
                foreach (Field field in sequence.FieldList)
                {
                    TxFpga.Field value = new TxFpga.Field();
                    DataFormat dataFormat = new DataFormat(field.DataFormat);
                    value.Map = dataFormat.Map;
                    value.MapSelect = field.MapSelect;
                    value.Pack = dataFormat.Pack;
                    value.Real = dataFormat.Real;
                    value.Size = dataFormat.Size;
                    value.DataSource = (TxFpga.DataSource)field.DataSource;
                    value.Marks = field.Marks;
                    // The End flag marks the entry that is the last object in its sequence's list,
                    // compared by reference.
                    bool end = field == sequence.FieldList[sequence.FieldList.Count - 1];
                    value.End = end ? 1 : 0;
                    value.Constant = field.Constant ? 1 : 0;
                    value.DataMarkMask = field.DataMarkMask;
                    // The table stores lengths minus one, so a Length of 0 wraps to uint.MaxValue.
                    value.Length = field.Length - 1;
                    // A field without a segment starts at 0. The address is read now, so after a
                    // Pack, Apply must run again for fields to see blocks that moved.
                    value.StartAddress = (field.MemorySegment == null) ? 0 : field.MemorySegment.MemoryAddress;
                    field.FieldIndex = address;
                    m_txFpga.FieldParameters[address] = value.Parameters;
                    m_txFpga.FieldLength[address] = (int)value.Length;
                    m_txFpga.FieldStartAddress[address] = value.StartAddress;
                    address++;
                }

                TxFpga.Sequence instr = new TxFpga.Sequence();
                instr.Repeats = (sequence.RepeatCount - 1);
                instr.Marks = sequence.Marks;
                instr.FieldAddress = sequence.FieldAddress;
                instr.Next = sequence.NextSequence;
                instr.TrigAdv = sequence.TriggeredAdvance ? 1 : 0;
                instr.Abort = sequence.Abort ? 1 : 0;
                m_txFpga.Sequences[sequenceIndex] = instr.ListRegister;
                m_txFpga.SequenceRepeats[sequenceIndex] = instr.RepeatsRegister;
            }
            m_txFpga.FieldCount = address;
            m_txFpga.SequenceCount = sequenceCount;

            // All tables are filled in before SetArb transfers them through the port.
            m_txFpga.SetArb(port);
            NeedApply = false;
        }

        /// <summary>
        /// Any read of the list marks Apply as needed, because the caller may change the returned
        /// list.
        /// </summary>
        public SequenceList SequenceList { get { NeedApply = true; return m_SequenceList; } }
        public MemorySegmentList BlockRamSegmentList { get { return m_BlockRamSegmentList; } }
        public MemorySegmentList DramSegmentList { get { return m_DramSegmentList; } }
    }
}

/*
 * Packs a fixed set of small integers into a 255-character buffer of uppercase hex digits for
 * analytics events, with optional free text in front. Each Item declares a size type, and the
 * Manager lays the items out backwards from the end of one char buffer when it is built.
 * UpdateBlockItem then clamps a value, writes its hex digits into that item's slot and caches the
 * int. The space before the item region holds sanitised extra text padded with '.', and
 * GetAsString joins that text and the item region with " : ". Item ids must equal their array
 * index, or reads and writes are refused.
 */
using UnityEngine;

public class FlurryBlock
{
    public class Item
    {
        public enum EType
        {
            Char = 0,
            UShort = 1,
            Int = 2,
        }

        public int id { get; private set; }                     //enum
        public EType type { get; private set; }         //see EType
        /// <summary>
        /// Last value written, kept so GetBlockItem can answer without parsing the hex back out of
        /// the buffer.
        /// </summary>
        public int value_private = 0;
        /// <summary>
        /// Start index in the Manager's buffer. It stays -1 until a Manager's Init assigns it, and
        /// Init writes it into the passed object itself.
        /// </summary>
        public int offset_private = -1;

        public Item(int id, EType type)
        {
            this.id = id;
            this.type = type;
        }

        /// <summary>
        /// Number of hex characters the item takes, two per byte: Char 2, UShort 4, Int 8. An EType
        /// value outside these three cases logs an error and gives 0.
        /// </summary>
        public int GetSize()
        {
            switch (type)
            {
                case FlurryBlock.Item.EType.Char:
                    return 2;
                case FlurryBlock.Item.EType.UShort:
                    return 4;
                case FlurryBlock.Item.EType.Int:
                    return 8;
            }

            L.Log("Error!  Bad Type...");
            return 0;
        }
    }

    private const int MAX_FLURRY_EVENT_STRING_LENGTH = 255;

    public class Manager
    {
        private FlurryBlock.Item[] blockItems;
        private char[] blockString;
        private int blockDataLen;               //length of relevant item data
        private int extraBlockDataLen;  //length of the supplied miscelaneous data.  usually 0

        public Manager(FlurryBlock.Item[] blockItems)
        {
            this.blockItems = blockItems;
            Init();
        }

        /// <summary>
        /// Hidden so that a Manager can't exist without an item array and the layout Init builds
        /// from it.
        /// </summary>
        private Manager()
        {
            //Not allowed!
        }

        public int GetTotalLength()
        {
            return MAX_FLURRY_EVENT_STRING_LENGTH;
        }

        private int GetBlockLength()
        {
            return blockDataLen;
        }

        public int GetExtraBlockDataLength()
        {
            return extraBlockDataLen;
        }

        /// <summary>
        /// Writes the value as hex into the item's slot. Char values are clamped to 0..255 and
        /// UShort values to 0..65535 after logging, so 300 on a Char slot is stored as 255, "FF".
        /// Int values are written whole, and a negative one is written as its two's-complement
        /// digits.
        /// </summary>
        public void UpdateBlockItem(int item, int value)
        {
            if (item < 0 || item >= blockItems.Length)
            {
                L.Log("Error: Item out of range for BlockItem");
                return;
            }

            FlurryBlock.Item blockItem = blockItems[item];
            // Index and id must agree, because the layout relies on the array being in enum order.
            if (blockItem.id != item)
            {
                L.Log("Error: BlockItem enum doesn't match actual array...");
                return;
            }

            if (blockItem.type == FlurryBlock.Item.EType.Char)
            {
                if (value < 0 || value > MAX_FLURRY_EVENT_STRING_LENGTH)
                {
                    L.Log("Error: BlockItem.Set(" + item + "," + value + ") outside valid Byte range.");
                    value = Mathf.Clamp(value, 0, MAX_FLURRY_EVENT_STRING_LENGTH);
                }

                SetCharsFromChar(value, blockString, blockItem.offset_private);
                blockItem.value_private = value;
            }
            else if (blockItem.type == FlurryBlock.Item.EType.UShort)
            {
                if (value < 0 || value > 65535)
                {
                    L.Log("Error: BlockItem.Set(" + item + "," + value + ") outside valid UShort range.");
                    value = Mathf.Clamp(value, 0, 65535);
                }

                SetCharsFromUShort(value, blockString, blockItem.offset_private);
                blockItem.value_private = value;
            }
            else if (blockItem.type == FlurryBlock.Item.EType.Int)
            {
                SetCharsFromInt(value, blockString, blockItem.offset_private);
                blockItem.value_private = value;
            }
        }

        public int GetBlockItem(int item)
        {
            if (item < 0 || item >= blockItems.Length)
            {
                L.Log("Error: Item out of range for BlockItem");
                return 0;
            }

            FlurryBlock.Item blockItem = blockItems[item];
            if (blockItem.id != item)
            {
                L.Log("Error: BlockItem enum doesn't match actual array...");
                return 0;
            }

            return blockItem.value_private;
        }

        /// <summary>
        /// Extra text is cut to the room left before the item region. Each char is clamped into
        /// printable ASCII 32..126, so a tab becomes a space and any char above '~' becomes '~'.
        /// </summary>
        public void SetExtraBlockData(string str)
        {
            int stringLen = (str == null) ? 0 : str.Length;

            if (0 == stringLen)
            {
                ClearExtraData();
                return;
            }

            //Log error if string is too long
            if (stringLen > remainingDataMaxLen)
            {
                L.Log("Error! SetExtraBlockData: string too long!");
                stringLen = remainingDataMaxLen;
            }

            //sanitize wrt misc chars
            char[] oldStr = str.ToCharArray();
            for (int i = 0; i < stringLen; ++i)
            {
                int c = (int)oldStr[i];
                c = Mathf.Clamp(c, 32, 126);    //ignore crazy stuff, sanitize input
                blockString[i] = (char)c;
            }

            //Clamp the rest
            for (int i = stringLen; i < remainingDataMaxLen; ++i)
            {
                // Overwrites, with '.', whatever a longer earlier string left behind, up to the
                // start of the item region.
                blockString[i] = '.';
            }

            extraBlockDataLen = stringLen;   //cache length
        }

        /// <summary>
        /// Example: extra text "abc" and a single Char item holding 44 give "abc : 2C". With no
        /// extra text, the result starts with " : ".
        /// </summary>
        public string GetAsString()
        {
            string str = new string(blockString, 0, extraBlockDataLen);
            str += " : ";
            str += new string(blockString, blockDataOffset, blockDataLen);
            return str;
        }

        /// <summary>
        /// Resets the whole buffer, extra text and item region alike, to '.', so items show '.'
        /// rather than 'X' until they are rewritten. The values cached in the items are not
        /// touched.
        /// </summary>
        public void ZeroOut()
        {
            //Need to zero out so we don't sent garbage data in the event of multiple entries in the same callstack

            for (int i = 0; i < blockString.Length; ++i)
            {
                blockString[i] = '.';
            }
            blockString[blockString.Length - 1] = 'E';      //just a marker showing where the total block ends
            extraBlockDataLen = 0;
        }

        /// <summary>
        /// Room before the item region, and also the index where that region starts. With
        /// blockDataLen 6, both are 249.
        /// </summary>
        private int remainingDataMaxLen
        {
            get { return (MAX_FLURRY_EVENT_STRING_LENGTH - blockDataLen); }
        }

        private int blockDataOffset
        {
            get { return (remainingDataMaxLen); }
        }

        private int GetExtraDataLength()
        {
            return remainingDataMaxLen;
        }

        private void ClearExtraData()
        {
            for (int i = GetExtraDataLength(), j = 0; j < i; ++j)
            {
                blockString[j] = '.';   //Use '.' to mark unused entries
            }

            extraBlockDataLen = 0;
        }

        /// <summary>
        /// Walks the items in order and subtracts each size from 255, so the first item sits at the
        /// very end. Example: a Char then a UShort get offsets 253 and 249, blockDataLen becomes 6,
        /// and the item region starts at 249.
        /// </summary>
        private void Init()
        {
            int totalOffset = MAX_FLURRY_EVENT_STRING_LENGTH;

            //Set up the offset for each of the Items in the Entry
            blockDataLen = 0;
            for (int i = 0; i < blockItems.Length; ++i)     //Have to offset from the end.
            {
                totalOffset -= (blockItems[i].GetSize());
                blockItems[i].offset_private = totalOffset;
                blockDataLen += blockItems[i].GetSize();
            }

            blockString = new char[MAX_FLURRY_EVENT_STRING_LENGTH];

            //Init the text to standard starters
            for (int i = 0; i < GetTotalLength(); ++i)
            {
                blockString[i] = '.';   //Use '.' to mark unused entries
            }

            //Init the main data block to initial values (indicate it's unfilled)
            for (int i = blockDataOffset; i < blockDataOffset + blockDataLen; ++i)
            {
                blockString[i] = 'X';   //Use 'X' to mark unfilled main blocks
            }
        }
    }

    public static void SetCharsFromChar(int value, char[] array, int offset)
    {
        // Only the low 8 bits are encoded, high nibble first.
        array[offset] = FourBitIntToAscChar((value & 0xF0) >> 4);
        array[offset + 1] = FourBitIntToAscChar(value & 0x0F);
    }

    public static void SetCharsFromUShort(int value, char[] array, int offset)
    {
        array[offset] = FourBitIntToAscChar((value & 0xF000) >> 12);
        array[offset + 1] = FourBitIntToAscChar((value & 0x0F00) >> 8);
        array[offset + 2] = FourBitIntToAscChar((value & 0x00F0) >> 4);
        array[offset + 3] = FourBitIntToAscChar((value & 0x000F));
    }

    public static void SetCharsFromInt(int value, char[] array, int offset)
    {
        // 0xF0000000 is a uint, so this operation runs in long and the shift yields 0..15 even for
        // negative values. For example, -1 becomes "FFFFFFFF".
        array[offset] = FourBitIntToAscChar((int)((value & 0xF0000000) >> 28));
        array[offset + 1] = FourBitIntToAscChar((value & 0x0F000000) >> 24);
        array[offset + 2] = FourBitIntToAscChar((value & 0x00F00000) >> 20);
        array[offset + 3] = FourBitIntToAscChar((value & 0x000F0000) >> 16);
        array[offset + 4] = FourBitIntToAscChar((value & 0x0000F000) >> 12);
        array[offset + 5] = FourBitIntToAscChar((value & 0x00000F00) >> 8);
        array[offset + 6] = FourBitIntToAscChar((value & 0x000000F0) >> 4);
        array[offset + 7] = FourBitIntToAscChar((value & 0x0000000F) >> 0);
    }

    /// <summary>
    /// Maps 0..15 to '0'..'9' and 'A'..'F'. Every caller masks its input to four bits first.
    /// </summary>
    private static char FourBitIntToAscChar(int i)
    {
        if (i < 10)
        {
            return (char)('0' + i);
        }
        else
        {
            return (char)('A' + (i - 10));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Android.Nfc;
using Android.Nfc.Tech;

namespace go_nfc_bt.Droid.Impl
{
    /// <summary>
    /// Reads the whole memory of a logger's ISO 15693 tag (an ST M24LR64 or ST25DV64) over NfcV,
    /// 32 blocks of 4 bytes a command, then block by block once a read runs past the end, until
    /// the tag answers an error. The result is the one entry that CrossNFCEx.Dictionaries expects:
    /// the memory image, with true when the chip is an ST25DV64 (its UID product code is 0x26 or
    /// 0x27), which picks the larger layout in OffsetsAccessor.
    /// </summary>
    public class M24LR
    {
        const int BlockSize = 4;
        const int BlocksPerRead = 32;

        public Dictionary<byte[], bool> ReadBlob(Tag tag)
        {
            var result = new Dictionary<byte[], bool>();
            NfcV nfcV = NfcV.Get(tag);
            if (nfcV == null)
                return result;
            // Tag.GetId gives the UID least significant byte first: E0 is byte 7, ST's
            // manufacturer code 02 byte 6, the product code byte 5.
            byte[] uid = tag.GetId();
            bool isST25DV64 = uid.Length == 8 && (uid[5] == 0x26 || uid[5] == 0x27);
            var memory = new MemoryStream();
            try
            {
                nfcV.Connect();
                for (int block = 0, count = BlocksPerRead; ;)
                {
                    // The ST25DV64 reads past block 255 with its extended read multiple blocks
                    // (two-byte block number and count); the M24LR64 with read multiple blocks
                    // and the protocol extension flag (0x08: two-byte block number).
                    byte[] answer = nfcV.Transceive(isST25DV64
                        ? new byte[] { 0x02, 0x33, (byte)block, (byte)(block >> 8), (byte)(count - 1), (byte)((count - 1) >> 8) }
                        : new byte[] { 0x0A, 0x23, (byte)block, (byte)(block >> 8), (byte)(count - 1) });
                    if (answer.Length == 0 || (answer[0] & 0x01) != 0)
                    {
                        if (count == 1)
                            break;
                        count = 1;
                        continue;
                    }
                    memory.Write(answer, 1, answer.Length - 1);
                    block += count;
                }
            }
            finally
            {
                nfcV.Close();
            }
            if (memory.Length > 0)
                result.Add(memory.ToArray(), isST25DV64);
            return result;
        }
    }
}

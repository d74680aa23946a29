/*
 * Converts between unsigned integer arrays and byte arrays in big-endian order, most significant
 * byte first, and every method counts length in bytes. Each method handles whole words first and
 * then a trailing partial word. The word-to-byte methods write only the leading, high-order bytes
 * of that last word. The byte-to-word methods zero that word and fill its high bytes, so its low
 * bytes stay zero.
 */
using System;

namespace Core {
    public static class BigEndianConverter {
        // BitConvertor
        public static void CopyUIntsToBytes(uint[] source, int sourceIndex, Byte[] dest, int destIndex, int length) {
            int word;
            for(word = 0; word < (length >> 2); word++) {
                for(int j = 0; j < 4; j++) {
                    // Subtraction binds tighter than the shift, so byte j is shifted right by 24 -
                    // 8j: for 0x11223344, j = 0 gives 0x11 and j = 3 gives 0x44.
                    dest[destIndex + (word << 2) + j] = (byte)(source[sourceIndex + word] >> 24 - (j << 3));
                }
            }
            // With length 6, one whole word is copied, and the remaining 2 bytes are the top two
            // bytes of source[sourceIndex + 1].
            int remainder = length & 3;
            for(int k = 0; k < remainder; k++) {
                dest[destIndex + (word << 2) + k] = (byte)(source[sourceIndex + word] >> 24 - (k << 3));
            }
        }

        // BitConvertor
        public static void CopyBytesToUInts(Byte[] source, int sourceIndex, uint[] dest, int destIndex, int length) {
            int word;
            for(word = 0; word < (length >> 2); word++) {
                dest[destIndex + word] = 0u;
                for(int j = 0; j < 4; j++) {
                    // The & 31 is applied after the subtraction; for j from 0 to 3 it leaves the
                    // shifts 24, 16, 8 and 0 unchanged.
                    dest[destIndex + word] |= (uint)source[sourceIndex + (word << 2) + j] << (24 - (j << 3) & 31);
                }
            }
            int remainder = length & 3;
            if(remainder > 0) {
                // The word is cleared first because the partial loop only ORs in its high bytes:
                // the 2 bytes 0xAA, 0xBB give 0xAABB0000.
                dest[destIndex + word] = 0u;
                for(int k = 0; k < remainder; k++) {
                    dest[destIndex + word] |= (uint)source[sourceIndex + (word << 2) + k] << (24 - (k << 3) & 31);
                }
            }
        }

        // BitConvertor
        public static void CopyULongsToBytes(ulong[] source, int sourceIndex, Byte[] dest, int destIndex, int length) {
            int word;
            for(word = 0; word < (length >> 3); word++) {
                for(int j = 0; j < 8; j++) {
                    dest[destIndex + (word << 3) + j] = (byte)(source[sourceIndex + word] >> 56 - (j << 3));
                }
            }
            // This is the same layout with eight bytes per word: shifts run 56, 48, down to 0, and
            // length & 7 counts the trailing bytes.
            int remainder = length & 7;
            for(int k = 0; k < remainder; k++) {
                dest[destIndex + (word << 3) + k] = (byte)(source[sourceIndex + word] >> 56 - (k << 3));
            }
        }

        // BitConvertor
        public static void CopyBytesToULongs(Byte[] source, int sourceIndex, ulong[] dest, int destIndex, int length) {
            int word;
            for(word = 0; word < (length >> 3); word++) {
                dest[destIndex + word] = 0L;
                for(int j = 0; j < 8; j++) {
                    dest[destIndex + word] |= (ulong)source[sourceIndex + (word << 3) + j] << (56 - (j << 3) & 63);
                }
            }
            int remainder = length & 7;
            if(remainder > 0) {
                dest[destIndex + word] = 0L;
                for(int k = 0; k < remainder; k++) {
                    dest[destIndex + word] |= (ulong)source[sourceIndex + (word << 3) + k] << (56 - (k << 3) & 63);
                }
            }
        }
    }
}

namespace Resources;
using System.Text;
/// <summary>
/// Holds the helper's text as one encoded byte array and hands out each entry by index, decoding it
/// on first request and caching it. Entry N is read only through GetStringN, which fixes that
/// entry's byte offset and length.
/// </summary>
internal class StringTable
{
    /// <summary>
    /// After the static constructor runs, this array holds plain UTF-8 bytes. Writing to it later
    /// changes only entries that have not yet been cached.
    /// </summary>
    internal static byte[] EncodedBytes;
    /// <summary>
    /// A null slot means the entry has not been decoded yet. Entries already cached ignore later
    /// changes to EncodedBytes.
    /// </summary>
    internal static string[] CachedStrings;
    /// <summary>
    /// Offset and length count bytes, not characters. A range outside EncodedBytes makes
    /// Encoding.GetString throw, and nothing gets cached. A range that splits a multi-byte UTF-8
    /// sequence decodes to replacement characters.
    /// </summary>
    private static string DecodeString(int index, int offset, int length)
    {
        string value = Encoding.UTF8.GetString(EncodedBytes, offset, length);
        // No lock is taken. Two threads can decode the same entry at once, and each gets an equal
        // string; the last write stays in the cache.
        CachedStrings[index] = value;
        return value;
    }
    public static string GetString0()
    {
        // Encoding.GetString never returns null, so once an entry is decoded the ?? short-circuits
        // on every later call, even for an empty string.
        return CachedStrings[0] ?? DecodeString(0, 0, 8);
    }
    public static string GetString1()
    {
        // Entries are packed back to back, so each offset is the previous offset plus its length.
        // Here 8 = 0 + 8, and entry 2 starts at 17 = 8 + 9. Changing one length shifts every later
        // entry.
        return CachedStrings[1] ?? DecodeString(1, 8, 9);
    }
    public static string GetString2()
    {
        return CachedStrings[2] ?? DecodeString(2, 17, 5);
    }
    public static string GetString3()
    {
        return CachedStrings[3] ?? DecodeString(3, 22, 11);
    }
    public static string GetString4()
    {
        return CachedStrings[4] ?? DecodeString(4, 33, 27);
    }
    public static string GetString5()
    {
        return CachedStrings[5] ?? DecodeString(5, 60, 7);
    }
    public static string GetString6()
    {
        return CachedStrings[6] ?? DecodeString(6, 67, 6);
    }
    public static string GetString7()
    {
        return CachedStrings[7] ?? DecodeString(7, 73, 79);
    }
    public static string GetString8()
    {
        return CachedStrings[8] ?? DecodeString(8, 152, 88);
    }
    public static string GetString9()
    {
        return CachedStrings[9] ?? DecodeString(9, 240, 23);
    }
    public static string GetString10()
    {
        return CachedStrings[10] ?? DecodeString(10, 263, 12);
    }
    public static string GetString11()
    {
        return CachedStrings[11] ?? DecodeString(11, 275, 33);
    }
    public static string GetString12()
    {
        return CachedStrings[12] ?? DecodeString(12, 308, 7);
    }
    public static string GetString13()
    {
        return CachedStrings[13] ?? DecodeString(13, 315, 12);
    }
    public static string GetString14()
    {
        // A one-byte entry can only be a single ASCII character, since no longer UTF-8 sequence
        // fits in one byte.
        return CachedStrings[14] ?? DecodeString(14, 327, 1);
    }
    public static string GetString15()
    {
        return CachedStrings[15] ?? DecodeString(15, 328, 9);
    }
    public static string GetString16()
    {
        return CachedStrings[16] ?? DecodeString(16, 337, 9);
    }
    public static string GetString17()
    {
        return CachedStrings[17] ?? DecodeString(17, 346, 15);
    }
    public static string GetString18()
    {
        return CachedStrings[18] ?? DecodeString(18, 361, 4);
    }
    public static string GetString19()
    {
        return CachedStrings[19] ?? DecodeString(19, 365, 10);
    }
    public static string GetString20()
    {
        return CachedStrings[20] ?? DecodeString(20, 375, 7);
    }
    public static string GetString21()
    {
        return CachedStrings[21] ?? DecodeString(21, 382, 17);
    }
    public static string GetString22()
    {
        return CachedStrings[22] ?? DecodeString(22, 399, 9);
    }
    public static string GetString23()
    {
        return CachedStrings[23] ?? DecodeString(23, 408, 30);
    }
    public static string GetString24()
    {
        return CachedStrings[24] ?? DecodeString(24, 438, 4);
    }
    public static string GetString25()
    {
        return CachedStrings[25] ?? DecodeString(25, 442, 3);
    }
    public static string GetString26()
    {
        return CachedStrings[26] ?? DecodeString(26, 445, 1);
    }
    public static string GetString27()
    {
        return CachedStrings[27] ?? DecodeString(27, 446, 44);
    }
    public static string GetString28()
    {
        return CachedStrings[28] ?? DecodeString(28, 490, 7);
    }
    public static string GetString29()
    {
        return CachedStrings[29] ?? DecodeString(29, 497, 8);
    }
    public static string GetString30()
    {
        return CachedStrings[30] ?? DecodeString(30, 505, 33);
    }
    public static string GetString31()
    {
        return CachedStrings[31] ?? DecodeString(31, 538, 98);
    }
    public static string GetString32()
    {
        return CachedStrings[32] ?? DecodeString(32, 636, 56);
    }
    public static string GetString33()
    {
        return CachedStrings[33] ?? DecodeString(33, 692, 13);
    }
    public static string GetString34()
    {
        return CachedStrings[34] ?? DecodeString(34, 705, 4);
    }
    public static string GetString35()
    {
        return CachedStrings[35] ?? DecodeString(35, 709, 66);
    }
    public static string GetString36()
    {
        return CachedStrings[36] ?? DecodeString(36, 775, 35);
    }
    public static string GetString37()
    {
        return CachedStrings[37] ?? DecodeString(37, 810, 37);
    }
    public static string GetString38()
    {
        return CachedStrings[38] ?? DecodeString(38, 847, 23);
    }
    public static string GetString39()
    {
        return CachedStrings[39] ?? DecodeString(39, 870, 8);
    }
    public static string GetString40()
    {
        return CachedStrings[40] ?? DecodeString(40, 878, 35);
    }
    public static string GetString41()
    {
        return CachedStrings[41] ?? DecodeString(41, 913, 14);
    }
    public static string GetString42()
    {
        return CachedStrings[42] ?? DecodeString(42, 927, 7);
    }
    public static string GetString43()
    {
        return CachedStrings[43] ?? DecodeString(43, 934, 11);
    }
    public static string GetString44()
    {
        return CachedStrings[44] ?? DecodeString(44, 945, 8);
    }
    public static string GetString45()
    {
        return CachedStrings[45] ?? DecodeString(45, 953, 11);
    }
    public static string GetString46()
    {
        return CachedStrings[46] ?? DecodeString(46, 964, 9);
    }
    public static string GetString47()
    {
        return CachedStrings[47] ?? DecodeString(47, 973, 13);
    }
    public static string GetString48()
    {
        return CachedStrings[48] ?? DecodeString(48, 986, 3);
    }
    public static string GetString49()
    {
        return CachedStrings[49] ?? DecodeString(49, 989, 9);
    }
    public static string GetString50()
    {
        return CachedStrings[50] ?? DecodeString(50, 998, 13);
    }
    public static string GetString51()
    {
        return CachedStrings[51] ?? DecodeString(51, 1011, 13);
    }
    public static string GetString52()
    {
        return CachedStrings[52] ?? DecodeString(52, 1024, 15);
    }
    public static string GetString53()
    {
        return CachedStrings[53] ?? DecodeString(53, 1039, 21);
    }
    public static string GetString54()
    {
        return CachedStrings[54] ?? DecodeString(54, 1060, 26);
    }
    public static string GetString55()
    {
        return CachedStrings[55] ?? DecodeString(55, 1086, 31);
    }
    public static string GetString56()
    {
        return CachedStrings[56] ?? DecodeString(56, 1117, 26);
    }
    public static string GetString57()
    {
        return CachedStrings[57] ?? DecodeString(57, 1143, 20);
    }
    public static string GetString58()
    {
        return CachedStrings[58] ?? DecodeString(58, 1163, 12);
    }
    public static string GetString59()
    {
        return CachedStrings[59] ?? DecodeString(59, 1175, 22);
    }
    public static string GetString60()
    {
        return CachedStrings[60] ?? DecodeString(60, 1197, 20);
    }
    public static string GetString61()
    {
        return CachedStrings[61] ?? DecodeString(61, 1217, 15);
    }
    public static string GetString62()
    {
        return CachedStrings[62] ?? DecodeString(62, 1232, 12);
    }
    public static string GetString63()
    {
        return CachedStrings[63] ?? DecodeString(63, 1244, 14);
    }
    public static string GetString64()
    {
        return CachedStrings[64] ?? DecodeString(64, 1258, 12);
    }
    public static string GetString65()
    {
        return CachedStrings[65] ?? DecodeString(65, 1270, 15);
    }
    public static string GetString66()
    {
        // The last entry ends at byte 1285 + 10 = 1295. Bytes past that are never read by any
        // getter.
        return CachedStrings[66] ?? DecodeString(66, 1285, 10);
    }
    /// <summary>
    /// The static constructor runs before the first access to any member, so the fields are already
    /// set up when a getter first reads them.
    /// </summary>
    static StringTable()
    {
        // Holds 67 slots, one per getter from GetString0 to GetString66. Adding a getter needs a
        // larger array, or its index throws IndexOutOfRangeException.
        CachedStrings = new string[67];
        EncodedBytes = new byte[]{135, 134, 218, 204, 221, 218, 192, 217, 143, 142, 210, 196, 215, 210, 193, 214, 206, 221, 209, 213, 219, 204, 217, 211, 196, 218, 194, 222, 216, 218, 209, 219, 254, 222, 230, 226, 224, 224, 251, 227, 162, 230, 236, 228, 240, 230, 240, 224, 254, 187, 247, 233, 251, 237, 253, 233, 251, 252, 254, 191, 255, 249, 231, 225, 139, 135, 132, 141, 139, 131, 137, 153, 135, 169, 129, 151, 135, 199, 141, 139, 137, 143, 153, 149, 146, 158, 136, 148, 157, 157, 131, 209, 132, 146, 149, 150, 162, 174, 172, 233, 186, 167, 190, 162, 183, 164, 168, 225, 167, 231, 162, 172, 182, 190, 245, 170, 167, 172, 168, 184, 191, 243, 188, 184, 184, 188, 244, 182, 75, 69, 70, 70, 90, 15, 78, 72, 2, 71, 69, 77, 67, 83, 65, 65, 26, 72, 89, 95, 91, 83, 69, 19, 119, 69, 85, 67, 79, 88, 90, 80, 42, 110, 102, 127, 103, 125, 99, 99, 111, 102, 110, 117, 38, 98, 106, 113, 104, 114, 125, 106, 62, 104, 121, 111, 119, 51, 98, 116, 123, 120, 98, 112, 14, 71, 72, 11, 27, 27, 76, 4, 12, 16, 20, 0, 10, 11, 5, 17, 19, 20, 22, 89, 24, 22, 16, 24, 1, 83, 19, 30, 3, 27, 16, 85, 36, 36, 60, 105, 44, 42, 108, 41, 39, 47, 37, 53, 35, 35, 106, 101, 15, 53, 51, 55, 49, 40, 50, 125, 52, 58, 60, 52, 118, 56, 36, 48, 216, 202, 220, 192, 193, 193, 130, 243, 249, 194, 141, 219, 150, 138, 157, 136, 231, 144, 156, 240, 208, 201, 221, 209, 219, 215, 144, 216, 216, 196, 192, 212, 230, 231, 233, 253, 231, 224, 226, 173, 228, 236, 236, 229, 227, 245, 164, 235, 251, 246, 253, 183, 205, 235, 253, 250, 251, 253, 247, 191, 252, 246, 226, 244, 135, 138, 155, 157, 139, 157, 193, 163, 204, 147, 146, 132, 144, 142, 139, 144, 137, 145, 153, 143, 159, 210, 148, 146, 159, 150, 147, 157, 147, 150, 134, 216, 160, 170, 190, 168, 227, 167, 163, 160, 167, 179, 161, 181, 174, 164, 168, 160, 187, 181, 245, 169, 191, 171, 180, 176, 187, 180, 162, 176, 162, 178, 166, 176, 71, 68, 94, 76, 3, 93, 73, 75, 71, 81, 69, 79, 69, 66, 87, 111, 123, 109, 121, 102, 118, 112, 113, 120, 103, 93, 91, 95, 89, 64, 90, 21, 111, 101, 126, 96, 124, 96, 98, 96, 103, 109, 116, 33, 105, 119, 97, 119, 123, 111, 113, 118, 112, 49, 76, 124, 102, 123, 114, 120, 120, 61, 71, 97, 11, 12, 13, 13, 78, 29, 25, 3, 22, 10, 13, 4, 70, 4, 11, 11, 14, 26, 17, 23, 13, 95, 29, 19, 82, 6, 30, 2, 3, 7, 4, 26, 56, 63, 45, 45, 110, 35, 37, 35, 41, 109, 50, 36, 42, 34, 37, 54, 63, 49, 57, 47, 63, 113, 57, 37, 55, 3, 49, 37, 62, 119, 61, 38, 138, 197, 199, 221, 142, 206, 140, 219, 195, 207, 201, 197, 134, 237, 197, 211, 219, 155, 202, 204, 208, 203, 213, 208, 215, 157, 228, 208, 196, 208, 209, 193, 170, 226, 230, 250, 250, 238, 224, 225, 227, 247, 233, 238, 232, 167, 226, 234, 246, 255, 253, 235, 190, 254, 240, 239, 247, 242, 244, 232, 182, 242, 236, 252, 153, 159, 155, 199, 206, 171, 137, 129, 135, 151, 133, 193, 143, 147, 196, 138, 136, 219, 155, 145, 145, 144, 143, 152, 210, 146, 158, 158, 130, 159, 145, 135, 234, 167, 167, 170, 175, 187, 165, 162, 172, 227, 162, 164, 160, 168, 182, 160, 250, 178, 182, 170, 170, 190, 176, 177, 187, 189, 183, 255, 155, 182, 186, 180, 77, 78, 76, 9, 71, 65, 95, 89, 67, 79, 76, 64, 82, 78, 75, 75, 26, 86, 77, 74, 74, 31, 94, 88, 18, 82, 16, 85, 95, 69, 81, 86, 126, 43, 107, 97, 103, 99, 104, 45, 109, 101, 32, 104, 114, 116, 36, 119, 117, 116, 108, 55, 84, 126, 106, 124, 95, 114, 99, 101, 115, 101, 68, 103, 5, 63, 13, 4, 30, 32, 28, 8, 16, 2, 20, 8, 9, 9, 68, 21, 27, 15, 16, 89, 23, 12, 92, 18, 7, 7, 3, 24, 18, 18, 84, 63, 43, 61, 41, 4, 47, 60, 56, 40, 48, 99, 16, 51, 41, 96, 55, 101, 42, 41, 49, 47, 63, 43, 57, 125, 37, 60, 34, 58, 63, 57, 51, 117, 204, 196, 196, 205, 203, 221, 130, 226, 210, 198, 210, 192, 210, 206, 203, 203, 154, 216, 215, 215, 202, 222, 213, 211, 193, 147, 209, 223, 150, 222, 218, 195, 235, 231, 225, 237, 174, 255, 237, 249, 234, 173, 193, 229, 235, 238, 234, 236, 233, 239, 234, 248, 234, 240, 238, 189, 226, 246, 226, 252, 255, 228, 231, 252, 133, 133, 200, 128, 157, 207, 158, 136, 147, 150, 137, 147, 131, 131, 202, 168, 147, 136, 139, 144, 144, 152, 220, 146, 130, 150, 130, 144, 130, 158, 155, 155, 234, 175, 169, 189, 175, 225, 158, 168, 179, 182, 165, 178, 178, 180, 141, 171, 172, 186, 180, 176, 186, 255, 185, 177, 183, 165, 177, 165, 179, 179, 244, 186, 90, 78, 90, 72, 90, 70, 67, 67, 2, 81, 69, 80, 83, 66, 87, 81, 20, 101, 99, 88, 19, 89, 12, 16, 11, 110, 75, 2, 4, 74, 16, 103, 111, 120, 125, 101, 122, 124, 73, 99, 116, 106, 114, 110, 104, 106, 97, 107, 110, 81, 92, 82, 65, 87, 83, 80, 87, 84, 66, 80, 82, 91, 81, 74, 34, 36, 37, 44, 36, 46, 58, 44, 61, 51, 33, 53, 46, 33, 13, 9, 31, 52, 8, 28, 12, 30, 8, 20, 29, 29, 80, 10, 86, 54, 23, 1, 35, 36, 38, 105, 115, 111, 96, 109, 16, 44, 47, 53, 22, 38, 48, 45, 122, 102, 120, 117, 126, 21, 61, 43, 51, 27, 63, 60, 51, 119, 105, 117, 134, 139, 251, 198, 219, 221, 207, 200, 242, 194, 212, 201, 134, 154, 132, 137, 154, 239, 217, 203, 217, 218, 200, 251, 221, 223, 212, 212, 196, 249, 213, 216, 239, 171, 181, 169, 162, 175, 222, 232, 242, 239, 225, 226, 227, 234, 225, 235, 238, 200, 247, 236, 236, 252, 249, 205, 243, 231, 248, 177, 171, 183, 184, 181, 184, 142, 133, 134, 152, 138, 169, 131, 148, 138, 146, 142, 136, 138, 129, 139, 142, 173, 153, 139, 151, 158, 158, 145, 151, 128, 208, 204, 214, 219, 212, 167, 175, 166, 167, 191, 171, 138, 162, 187, 171, 177, 175, 175, 171, 162, 170, 177, 138, 186, 172, 177, 254, 226, 252, 152, 188, 165, 185, 163, 185, 185, 185, 176, 68, 95, 103, 89, 75, 93, 77, 89, 75, 76, 78, 13, 6, 104, 72, 65, 114, 84, 85, 92, 30, 2, 28, 17, 18, 97, 85, 92, 89, 65, 81, 101, 107, 127, 96, 76, 96, 123, 126, 100, 103, 112, 32, 60, 38, 43, 36, 87, 127, 118, 119, 111, 123, 73, 125, 111, 123, 114, 114, 125, 115, 100, 52, 40, 74, 46, 4, 12, 24, 14, 24, 8, 6, 49, 5, 16, 19, 2, 23, 17, 40, 30, 9, 12, 27, 12, 8, 52, 22, 83, 77, 81, 90, 87, 59, 5, 47, 57, 41, 61, 39, 32, 34, 109, 127, 99, 108, 97, 22, 38, 61, 41, 53, 58, 60, 121, 99, 127, 19, 45, 55, 33, 49, 37, 63, 56, 58, 7, 207, 216, 221, 197, 218, 131, 140, 232, 208, 209, 207, 211, 134, 154, 132};
        // Decodes in place, exactly once, before any getter can read a slice. The getters rely on
        // this and never decode bytes themselves.
        for (int index = 0; index < EncodedBytes.Length; index++)
        {
            // Each byte is XORed with its own position and 170. The cast keeps only the low 8
            // bits, so from position 256 on, only position modulo 256 has an effect. XOR undoes
            // itself, so running this loop a second time would restore the encoded bytes and
            // corrupt every entry not yet cached.
            EncodedBytes[index] = (byte) (EncodedBytes[index] ^ index ^ 170);
        }
    }
}

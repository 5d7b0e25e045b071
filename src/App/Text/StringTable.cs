/*
 * Serves a fixed set of text entries, decoded on demand from one shared UTF-8 byte buffer. Each
 * entry is a slice of that buffer, given by a start offset and a byte length. Every GetEntryN
 * getter first reads slot N of the shared CachedStrings array and returns any string already
 * there. Only when the slot is null does it call DecodeString, which turns the slice of
 * EncodedData into a string, stores it in slot N and returns it. The slices lie end to end with no
 * gaps: entry 0 starts at byte 0, each later entry starts where the previous one ends, and the
 * last ends at byte 6497. Both static arrays must be assigned before the first getter runs,
 * because nothing here creates them.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace App.Text;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal partial class StringTable
{
	/// <summary>
	/// Holds the UTF-8 bytes of every entry, back to back. The last slice, entry 368, starts at
	/// offset 6492 and is 5 bytes long, so it ends at byte 6497. The array must hold at least 6497
	/// bytes, or that getter's GetString call throws ArgumentOutOfRangeException. The array is only
	/// read here, never written. If it is null, the first decode throws ArgumentNullException.
	/// </summary>
	internal static byte[] EncodedData;

	/// <summary>
	/// Has one slot per entry, indexed by the number in the getter's name. Indices run from 0 to
	/// 368, so the array needs at least 369 elements. A null slot means the entry has not been
	/// decoded yet. If the array itself is null, the first getter call throws
	/// NullReferenceException before any decoding, because the slot is read first. Nothing here
	/// clears a slot, so once an entry is decoded, later calls keep getting the stored string.
	/// </summary>
	internal static string[] CachedStrings;

	/// <summary>
	/// Decodes length bytes of EncodedData starting at offset and caches the result in slot index.
	/// The caller must pass the same index it checked, or later calls will miss the cache and
	/// another entry's slot gets overwritten. Length counts bytes, not characters, so an entry with
	/// multi-byte UTF-8 characters yields a string shorter than its length. Under Encoding.UTF8's
	/// default replacement fallback, invalid byte sequences become U+FFFD instead of throwing.
	/// </summary>
	private static string DecodeString(int index, int offset, int length)
	{
		// If offset plus length runs past EncodedData.Length, GetString throws. Nothing is cached
		// on that failure, so every later call for that entry retries and throws again.
		string text = Encoding.UTF8.GetString(EncodedData, offset, length);
		// Storing before returning is what lets later getter calls skip decoding. There is no
		// lock, so two threads that find the same slot null can both decode and both write. Each
		// writes an equal string, so callers see the same text but may hold different string
		// instances.
		CachedStrings[index] = text;
		// Returns the same reference that was just stored, so the first call and every cached call
		// give equal text.
		return text;
	}

	/// <summary>
	/// Entry 0 covers bytes 0 to 36, 37 bytes in all, which fixes the start of entry 1 at 37. Every
	/// getter follows this pattern: the ?? operator returns the slot when it is non-null and
	/// decodes otherwise, so each entry is decoded once in the single-threaded case.
	/// </summary>
	public static string GetEntry0()
	{
		return CachedStrings[0] ?? DecodeString(0, 0, 37);
	}

	/// <summary>
	/// Entry 1 starts at 37, the end of entry 0 (0 + 37). It is 20 bytes long, so it ends at 57,
	/// where entry 2 begins.
	/// </summary>
	public static string GetEntry1()
	{
		return CachedStrings[1] ?? DecodeString(1, 37, 20);
	}

	/// <summary>
	/// Entry 2 runs 78 bytes, from 57 through 134. Its end, 57 + 78 = 135, is the offset entry 3
	/// passes, which keeps the slices contiguous.
	/// </summary>
	public static string GetEntry2()
	{
		return CachedStrings[2] ?? DecodeString(2, 57, 78);
	}

	public static string GetEntry3()
	{
		return CachedStrings[3] ?? DecodeString(3, 135, 75);
	}

	/// <summary>
	/// Offset 210 follows from entry 3: 135 + 75 = 210. The index argument and the slot read must
	/// both be 4. If they differ, this entry decodes on every call and overwrites another entry's
	/// cached value.
	/// </summary>
	public static string GetEntry4()
	{
		return CachedStrings[4] ?? DecodeString(4, 210, 10);
	}

	public static string GetEntry5()
	{
		return CachedStrings[5] ?? DecodeString(5, 220, 5);
	}

	public static string GetEntry6()
	{
		return CachedStrings[6] ?? DecodeString(6, 225, 6);
	}

	/// <summary>
	/// Entry 7 spans 82 bytes, 231 through 312. Changing any length means shifting every later
	/// offset by the same amount; otherwise the following entries decode from the wrong bytes.
	/// </summary>
	public static string GetEntry7()
	{
		return CachedStrings[7] ?? DecodeString(7, 231, 82);
	}

	public static string GetEntry8()
	{
		return CachedStrings[8] ?? DecodeString(8, 313, 79);
	}

	public static string GetEntry9()
	{
		return CachedStrings[9] ?? DecodeString(9, 392, 45);
	}

	public static string GetEntry10()
	{
		return CachedStrings[10] ?? DecodeString(10, 437, 47);
	}

	/// <summary>
	/// Entry 11 is only 2 bytes, 484 and 485, and the next entry starts at 486.
	/// </summary>
	public static string GetEntry11()
	{
		return CachedStrings[11] ?? DecodeString(11, 484, 2);
	}

	public static string GetEntry12()
	{
		return CachedStrings[12] ?? DecodeString(12, 486, 23);
	}

	public static string GetEntry13()
	{
		return CachedStrings[13] ?? DecodeString(13, 509, 35);
	}

	public static string GetEntry14()
	{
		return CachedStrings[14] ?? DecodeString(14, 544, 30);
	}

	public static string GetEntry15()
	{
		return CachedStrings[15] ?? DecodeString(15, 574, 51);
	}

	public static string GetEntry16()
	{
		return CachedStrings[16] ?? DecodeString(16, 625, 9);
	}

	/// <summary>
	/// Entry 17 takes 129 bytes starting at 634 and ends at 763. Long slices cost more to decode,
	/// but the cache means each one is decoded once unless two threads race on the first call.
	/// </summary>
	public static string GetEntry17()
	{
		return CachedStrings[17] ?? DecodeString(17, 634, 129);
	}

	/// <summary>
	/// Entry 18 covers 135 bytes, 763 through 897, the longest slice in the table. Entry 19 resumes
	/// at 763 + 135 = 898.
	/// </summary>
	public static string GetEntry18()
	{
		return CachedStrings[18] ?? DecodeString(18, 763, 135);
	}

	public static string GetEntry19()
	{
		return CachedStrings[19] ?? DecodeString(19, 898, 9);
	}

	/// <summary>
	/// Entry 20 is a single byte at 907, and entry 21 starts right after it at 908.
	/// </summary>
	public static string GetEntry20()
	{
		return CachedStrings[20] ?? DecodeString(20, 907, 1);
	}

	public static string GetEntry21()
	{
		return CachedStrings[21] ?? DecodeString(21, 908, 18);
	}

	public static string GetEntry22()
	{
		return CachedStrings[22] ?? DecodeString(22, 926, 2);
	}

	public static string GetEntry23()
	{
		return CachedStrings[23] ?? DecodeString(23, 928, 14);
	}

	public static string GetEntry24()
	{
		return CachedStrings[24] ?? DecodeString(24, 942, 9);
	}

	public static string GetEntry25()
	{
		return CachedStrings[25] ?? DecodeString(25, 951, 34);
	}

	public static string GetEntry26()
	{
		return CachedStrings[26] ?? DecodeString(26, 985, 24);
	}

	public static string GetEntry27()
	{
		return CachedStrings[27] ?? DecodeString(27, 1009, 15);
	}

	/// <summary>
	/// Entry 28 starts at 1024 because the 28 slices before it, entries 0 to 27, add up to 1024
	/// bytes. In general, an entry's offset is the sum of all earlier lengths.
	/// </summary>
	public static string GetEntry28()
	{
		return CachedStrings[28] ?? DecodeString(28, 1024, 36);
	}

	public static string GetEntry29()
	{
		return CachedStrings[29] ?? DecodeString(29, 1060, 8);
	}

	/// <summary>
	/// Entries 30, 31 and 32 are each 4 bytes, at 1068, 1072 and 1076. That run ends at 1080, where
	/// entry 33 starts.
	/// </summary>
	public static string GetEntry30()
	{
		return CachedStrings[30] ?? DecodeString(30, 1068, 4);
	}

	public static string GetEntry31()
	{
		return CachedStrings[31] ?? DecodeString(31, 1072, 4);
	}

	public static string GetEntry32()
	{
		return CachedStrings[32] ?? DecodeString(32, 1076, 4);
	}

	public static string GetEntry33()
	{
		return CachedStrings[33] ?? DecodeString(33, 1080, 5);
	}

	public static string GetEntry34()
	{
		return CachedStrings[34] ?? DecodeString(34, 1085, 5);
	}

	public static string GetEntry35()
	{
		return CachedStrings[35] ?? DecodeString(35, 1090, 10);
	}

	public static string GetEntry36()
	{
		return CachedStrings[36] ?? DecodeString(36, 1100, 4);
	}

	public static string GetEntry37()
	{
		return CachedStrings[37] ?? DecodeString(37, 1104, 4);
	}

	/// <summary>
	/// Entry 38 spans 39 bytes from 1108 and ends at 1147, the offset used by entry 39.
	/// </summary>
	public static string GetEntry38()
	{
		return CachedStrings[38] ?? DecodeString(38, 1108, 39);
	}

	public static string GetEntry39()
	{
		return CachedStrings[39] ?? DecodeString(39, 1147, 12);
	}

	public static string GetEntry40()
	{
		return CachedStrings[40] ?? DecodeString(40, 1159, 2);
	}

	public static string GetEntry41()
	{
		return CachedStrings[41] ?? DecodeString(41, 1161, 22);
	}

	public static string GetEntry42()
	{
		return CachedStrings[42] ?? DecodeString(42, 1183, 22);
	}

	public static string GetEntry43()
	{
		return CachedStrings[43] ?? DecodeString(43, 1205, 24);
	}

	public static string GetEntry44()
	{
		return CachedStrings[44] ?? DecodeString(44, 1229, 6);
	}

	/// <summary>
	/// Entry 45 covers 80 bytes, 1235 through 1314, so entry 46 starts at 1315.
	/// </summary>
	public static string GetEntry45()
	{
		return CachedStrings[45] ?? DecodeString(45, 1235, 80);
	}

	public static string GetEntry46()
	{
		return CachedStrings[46] ?? DecodeString(46, 1315, 45);
	}

	public static string GetEntry47()
	{
		return CachedStrings[47] ?? DecodeString(47, 1360, 15);
	}

	public static string GetEntry48()
	{
		return CachedStrings[48] ?? DecodeString(48, 1375, 23);
	}

	public static string GetEntry49()
	{
		return CachedStrings[49] ?? DecodeString(49, 1398, 16);
	}

	public static string GetEntry50()
	{
		return CachedStrings[50] ?? DecodeString(50, 1414, 20);
	}

	public static string GetEntry51()
	{
		return CachedStrings[51] ?? DecodeString(51, 1434, 2);
	}

	public static string GetEntry52()
	{
		return CachedStrings[52] ?? DecodeString(52, 1436, 6);
	}

	public static string GetEntry53()
	{
		return CachedStrings[53] ?? DecodeString(53, 1442, 6);
	}

	/// <summary>
	/// Entry 54 is one byte at 1448, and entry 55 follows at 1449.
	/// </summary>
	public static string GetEntry54()
	{
		return CachedStrings[54] ?? DecodeString(54, 1448, 1);
	}

	public static string GetEntry55()
	{
		return CachedStrings[55] ?? DecodeString(55, 1449, 14);
	}

	public static string GetEntry56()
	{
		return CachedStrings[56] ?? DecodeString(56, 1463, 27);
	}

	public static string GetEntry57()
	{
		return CachedStrings[57] ?? DecodeString(57, 1490, 3);
	}

	/// <summary>
	/// Entry 58 spans 80 bytes from 1493, ending at 1573 for entry 59.
	/// </summary>
	public static string GetEntry58()
	{
		return CachedStrings[58] ?? DecodeString(58, 1493, 80);
	}

	public static string GetEntry59()
	{
		return CachedStrings[59] ?? DecodeString(59, 1573, 18);
	}

	public static string GetEntry60()
	{
		return CachedStrings[60] ?? DecodeString(60, 1591, 16);
	}

	public static string GetEntry61()
	{
		return CachedStrings[61] ?? DecodeString(61, 1607, 17);
	}

	public static string GetEntry62()
	{
		return CachedStrings[62] ?? DecodeString(62, 1624, 33);
	}

	public static string GetEntry63()
	{
		return CachedStrings[63] ?? DecodeString(63, 1657, 24);
	}

	public static string GetEntry64()
	{
		return CachedStrings[64] ?? DecodeString(64, 1681, 4);
	}

	public static string GetEntry65()
	{
		return CachedStrings[65] ?? DecodeString(65, 1685, 20);
	}

	public static string GetEntry66()
	{
		return CachedStrings[66] ?? DecodeString(66, 1705, 11);
	}

	public static string GetEntry67()
	{
		return CachedStrings[67] ?? DecodeString(67, 1716, 21);
	}

	public static string GetEntry68()
	{
		return CachedStrings[68] ?? DecodeString(68, 1737, 3);
	}

	/// <summary>
	/// Entry 69 runs 25 bytes from 1740 and ends at 1765. Entries 70 and 71 both start at that
	/// offset.
	/// </summary>
	public static string GetEntry69()
	{
		return CachedStrings[69] ?? DecodeString(69, 1740, 25);
	}

	/// <summary>
	/// Entry 70 has length 0, so GetString returns an empty string rather than null. That string is
	/// stored, and later calls return it from the cache without decoding. A zero count is valid for
	/// any offset up to the array's length.
	/// </summary>
	public static string GetEntry70()
	{
		return CachedStrings[70] ?? DecodeString(70, 1765, 0);
	}

	/// <summary>
	/// Entry 71 also starts at 1765 because entry 70 consumed no bytes. It spans 62 bytes, ending
	/// at 1827.
	/// </summary>
	public static string GetEntry71()
	{
		return CachedStrings[71] ?? DecodeString(71, 1765, 62);
	}

	public static string GetEntry72()
	{
		return CachedStrings[72] ?? DecodeString(72, 1827, 5);
	}

	public static string GetEntry73()
	{
		return CachedStrings[73] ?? DecodeString(73, 1832, 4);
	}

	public static string GetEntry74()
	{
		return CachedStrings[74] ?? DecodeString(74, 1836, 7);
	}

	public static string GetEntry75()
	{
		return CachedStrings[75] ?? DecodeString(75, 1843, 7);
	}

	public static string GetEntry76()
	{
		return CachedStrings[76] ?? DecodeString(76, 1850, 7);
	}

	/// <summary>
	/// Entry 77 is a single byte at 1857, and entry 78 starts at 1858.
	/// </summary>
	public static string GetEntry77()
	{
		return CachedStrings[77] ?? DecodeString(77, 1857, 1);
	}

	public static string GetEntry78()
	{
		return CachedStrings[78] ?? DecodeString(78, 1858, 7);
	}

	public static string GetEntry79()
	{
		return CachedStrings[79] ?? DecodeString(79, 1865, 9);
	}

	public static string GetEntry80()
	{
		return CachedStrings[80] ?? DecodeString(80, 1874, 9);
	}

	public static string GetEntry81()
	{
		return CachedStrings[81] ?? DecodeString(81, 1883, 21);
	}

	public static string GetEntry82()
	{
		return CachedStrings[82] ?? DecodeString(82, 1904, 21);
	}

	public static string GetEntry83()
	{
		return CachedStrings[83] ?? DecodeString(83, 1925, 12);
	}

	public static string GetEntry84()
	{
		return CachedStrings[84] ?? DecodeString(84, 1937, 18);
	}

	public static string GetEntry85()
	{
		return CachedStrings[85] ?? DecodeString(85, 1955, 23);
	}

	public static string GetEntry86()
	{
		return CachedStrings[86] ?? DecodeString(86, 1978, 21);
	}

	public static string GetEntry87()
	{
		return CachedStrings[87] ?? DecodeString(87, 1999, 21);
	}

	/// <summary>
	/// Entry 88 covers 24 bytes, 2020 through 2043, so entry 89 begins at 2044.
	/// </summary>
	public static string GetEntry88()
	{
		return CachedStrings[88] ?? DecodeString(88, 2020, 24);
	}

	public static string GetEntry89()
	{
		return CachedStrings[89] ?? DecodeString(89, 2044, 20);
	}

	public static string GetEntry90()
	{
		return CachedStrings[90] ?? DecodeString(90, 2064, 24);
	}

	public static string GetEntry91()
	{
		return CachedStrings[91] ?? DecodeString(91, 2088, 16);
	}

	public static string GetEntry92()
	{
		return CachedStrings[92] ?? DecodeString(92, 2104, 18);
	}

	public static string GetEntry93()
	{
		return CachedStrings[93] ?? DecodeString(93, 2122, 17);
	}

	public static string GetEntry94()
	{
		return CachedStrings[94] ?? DecodeString(94, 2139, 13);
	}

	public static string GetEntry95()
	{
		return CachedStrings[95] ?? DecodeString(95, 2152, 15);
	}

	public static string GetEntry96()
	{
		return CachedStrings[96] ?? DecodeString(96, 2167, 15);
	}

	public static string GetEntry97()
	{
		return CachedStrings[97] ?? DecodeString(97, 2182, 20);
	}

	public static string GetEntry98()
	{
		return CachedStrings[98] ?? DecodeString(98, 2202, 25);
	}

	public static string GetEntry99()
	{
		return CachedStrings[99] ?? DecodeString(99, 2227, 20);
	}

	/// <summary>
	/// Entry 100 is 16 bytes at 2247 and ends at 2263, the start of entry 101.
	/// </summary>
	public static string GetEntry100()
	{
		return CachedStrings[100] ?? DecodeString(100, 2247, 16);
	}

	public static string GetEntry101()
	{
		return CachedStrings[101] ?? DecodeString(101, 2263, 21);
	}

	public static string GetEntry102()
	{
		return CachedStrings[102] ?? DecodeString(102, 2284, 21);
	}

	public static string GetEntry103()
	{
		return CachedStrings[103] ?? DecodeString(103, 2305, 28);
	}

	public static string GetEntry104()
	{
		return CachedStrings[104] ?? DecodeString(104, 2333, 28);
	}

	public static string GetEntry105()
	{
		return CachedStrings[105] ?? DecodeString(105, 2361, 24);
	}

	public static string GetEntry106()
	{
		return CachedStrings[106] ?? DecodeString(106, 2385, 26);
	}

	/// <summary>
	/// Entries 107 and 108 are each 28 bytes: 2411 through 2438, then 2439 through 2466.
	/// </summary>
	public static string GetEntry107()
	{
		return CachedStrings[107] ?? DecodeString(107, 2411, 28);
	}

	public static string GetEntry108()
	{
		return CachedStrings[108] ?? DecodeString(108, 2439, 28);
	}

	public static string GetEntry109()
	{
		return CachedStrings[109] ?? DecodeString(109, 2467, 24);
	}

	public static string GetEntry110()
	{
		return CachedStrings[110] ?? DecodeString(110, 2491, 18);
	}

	public static string GetEntry111()
	{
		return CachedStrings[111] ?? DecodeString(111, 2509, 20);
	}

	public static string GetEntry112()
	{
		return CachedStrings[112] ?? DecodeString(112, 2529, 22);
	}

	public static string GetEntry113()
	{
		return CachedStrings[113] ?? DecodeString(113, 2551, 26);
	}

	public static string GetEntry114()
	{
		return CachedStrings[114] ?? DecodeString(114, 2577, 30);
	}

	public static string GetEntry115()
	{
		return CachedStrings[115] ?? DecodeString(115, 2607, 14);
	}

	public static string GetEntry116()
	{
		return CachedStrings[116] ?? DecodeString(116, 2621, 24);
	}

	public static string GetEntry117()
	{
		return CachedStrings[117] ?? DecodeString(117, 2645, 26);
	}

	public static string GetEntry118()
	{
		return CachedStrings[118] ?? DecodeString(118, 2671, 20);
	}

	/// <summary>
	/// Entries 119, 120 and 121 are each 26 bytes, starting at 2691, 2717 and 2743. The last ends
	/// at 2769.
	/// </summary>
	public static string GetEntry119()
	{
		return CachedStrings[119] ?? DecodeString(119, 2691, 26);
	}

	public static string GetEntry120()
	{
		return CachedStrings[120] ?? DecodeString(120, 2717, 26);
	}

	public static string GetEntry121()
	{
		return CachedStrings[121] ?? DecodeString(121, 2743, 26);
	}

	public static string GetEntry122()
	{
		return CachedStrings[122] ?? DecodeString(122, 2769, 19);
	}

	public static string GetEntry123()
	{
		return CachedStrings[123] ?? DecodeString(123, 2788, 18);
	}

	public static string GetEntry124()
	{
		return CachedStrings[124] ?? DecodeString(124, 2806, 7);
	}

	public static string GetEntry125()
	{
		return CachedStrings[125] ?? DecodeString(125, 2813, 7);
	}

	public static string GetEntry126()
	{
		return CachedStrings[126] ?? DecodeString(126, 2820, 18);
	}

	public static string GetEntry127()
	{
		return CachedStrings[127] ?? DecodeString(127, 2838, 24);
	}

	public static string GetEntry128()
	{
		return CachedStrings[128] ?? DecodeString(128, 2862, 22);
	}

	public static string GetEntry129()
	{
		return CachedStrings[129] ?? DecodeString(129, 2884, 18);
	}

	public static string GetEntry130()
	{
		return CachedStrings[130] ?? DecodeString(130, 2902, 23);
	}

	public static string GetEntry131()
	{
		return CachedStrings[131] ?? DecodeString(131, 2925, 22);
	}

	public static string GetEntry132()
	{
		return CachedStrings[132] ?? DecodeString(132, 2947, 19);
	}

	public static string GetEntry133()
	{
		return CachedStrings[133] ?? DecodeString(133, 2966, 9);
	}

	/// <summary>
	/// Entry 134 is 9 bytes from 2975, ending at 2984 for entry 135.
	/// </summary>
	public static string GetEntry134()
	{
		return CachedStrings[134] ?? DecodeString(134, 2975, 9);
	}

	public static string GetEntry135()
	{
		return CachedStrings[135] ?? DecodeString(135, 2984, 22);
	}

	public static string GetEntry136()
	{
		return CachedStrings[136] ?? DecodeString(136, 3006, 7);
	}

	public static string GetEntry137()
	{
		return CachedStrings[137] ?? DecodeString(137, 3013, 7);
	}

	public static string GetEntry138()
	{
		return CachedStrings[138] ?? DecodeString(138, 3020, 18);
	}

	public static string GetEntry139()
	{
		return CachedStrings[139] ?? DecodeString(139, 3038, 7);
	}

	public static string GetEntry140()
	{
		return CachedStrings[140] ?? DecodeString(140, 3045, 7);
	}

	public static string GetEntry141()
	{
		return CachedStrings[141] ?? DecodeString(141, 3052, 22);
	}

	public static string GetEntry142()
	{
		return CachedStrings[142] ?? DecodeString(142, 3074, 7);
	}

	public static string GetEntry143()
	{
		return CachedStrings[143] ?? DecodeString(143, 3081, 7);
	}

	/// <summary>
	/// Entry 144 is 6 bytes, 3088 through 3093, so entry 145 starts at 3094.
	/// </summary>
	public static string GetEntry144()
	{
		return CachedStrings[144] ?? DecodeString(144, 3088, 6);
	}

	public static string GetEntry145()
	{
		return CachedStrings[145] ?? DecodeString(145, 3094, 7);
	}

	public static string GetEntry146()
	{
		return CachedStrings[146] ?? DecodeString(146, 3101, 7);
	}

	public static string GetEntry147()
	{
		return CachedStrings[147] ?? DecodeString(147, 3108, 12);
	}

	public static string GetEntry148()
	{
		return CachedStrings[148] ?? DecodeString(148, 3120, 7);
	}

	public static string GetEntry149()
	{
		return CachedStrings[149] ?? DecodeString(149, 3127, 8);
	}

	public static string GetEntry150()
	{
		return CachedStrings[150] ?? DecodeString(150, 3135, 7);
	}

	public static string GetEntry151()
	{
		return CachedStrings[151] ?? DecodeString(151, 3142, 9);
	}

	public static string GetEntry152()
	{
		return CachedStrings[152] ?? DecodeString(152, 3151, 9);
	}

	public static string GetEntry153()
	{
		return CachedStrings[153] ?? DecodeString(153, 3160, 10);
	}

	public static string GetEntry154()
	{
		return CachedStrings[154] ?? DecodeString(154, 3170, 9);
	}

	public static string GetEntry155()
	{
		return CachedStrings[155] ?? DecodeString(155, 3179, 4);
	}

	public static string GetEntry156()
	{
		return CachedStrings[156] ?? DecodeString(156, 3183, 17);
	}

	public static string GetEntry157()
	{
		return CachedStrings[157] ?? DecodeString(157, 3200, 5);
	}

	/// <summary>
	/// Entry 158 spans 43 bytes from 3205 and ends at 3248, the offset used by entry 159.
	/// </summary>
	public static string GetEntry158()
	{
		return CachedStrings[158] ?? DecodeString(158, 3205, 43);
	}

	public static string GetEntry159()
	{
		return CachedStrings[159] ?? DecodeString(159, 3248, 12);
	}

	public static string GetEntry160()
	{
		return CachedStrings[160] ?? DecodeString(160, 3260, 9);
	}

	public static string GetEntry161()
	{
		return CachedStrings[161] ?? DecodeString(161, 3269, 13);
	}

	public static string GetEntry162()
	{
		return CachedStrings[162] ?? DecodeString(162, 3282, 15);
	}

	public static string GetEntry163()
	{
		return CachedStrings[163] ?? DecodeString(163, 3297, 9);
	}

	public static string GetEntry164()
	{
		return CachedStrings[164] ?? DecodeString(164, 3306, 6);
	}

	public static string GetEntry165()
	{
		return CachedStrings[165] ?? DecodeString(165, 3312, 3);
	}

	public static string GetEntry166()
	{
		return CachedStrings[166] ?? DecodeString(166, 3315, 26);
	}

	public static string GetEntry167()
	{
		return CachedStrings[167] ?? DecodeString(167, 3341, 41);
	}

	/// <summary>
	/// Entry 168 covers 75 bytes from 3382, ending at 3457.
	/// </summary>
	public static string GetEntry168()
	{
		return CachedStrings[168] ?? DecodeString(168, 3382, 75);
	}

	public static string GetEntry169()
	{
		return CachedStrings[169] ?? DecodeString(169, 3457, 11);
	}

	public static string GetEntry170()
	{
		return CachedStrings[170] ?? DecodeString(170, 3468, 9);
	}

	/// <summary>
	/// Entry 171 spans 63 bytes from 3477 and ends at 3540, where entry 172 begins.
	/// </summary>
	public static string GetEntry171()
	{
		return CachedStrings[171] ?? DecodeString(171, 3477, 63);
	}

	public static string GetEntry172()
	{
		return CachedStrings[172] ?? DecodeString(172, 3540, 6);
	}

	public static string GetEntry173()
	{
		return CachedStrings[173] ?? DecodeString(173, 3546, 41);
	}

	public static string GetEntry174()
	{
		return CachedStrings[174] ?? DecodeString(174, 3587, 2);
	}

	/// <summary>
	/// Entry 175 is a single byte at 3589, and entry 176 follows at 3590.
	/// </summary>
	public static string GetEntry175()
	{
		return CachedStrings[175] ?? DecodeString(175, 3589, 1);
	}

	public static string GetEntry176()
	{
		return CachedStrings[176] ?? DecodeString(176, 3590, 11);
	}

	public static string GetEntry177()
	{
		return CachedStrings[177] ?? DecodeString(177, 3601, 8);
	}

	public static string GetEntry178()
	{
		return CachedStrings[178] ?? DecodeString(178, 3609, 36);
	}

	public static string GetEntry179()
	{
		return CachedStrings[179] ?? DecodeString(179, 3645, 23);
	}

	public static string GetEntry180()
	{
		return CachedStrings[180] ?? DecodeString(180, 3668, 8);
	}

	public static string GetEntry181()
	{
		return CachedStrings[181] ?? DecodeString(181, 3676, 3);
	}

	public static string GetEntry182()
	{
		return CachedStrings[182] ?? DecodeString(182, 3679, 4);
	}

	public static string GetEntry183()
	{
		return CachedStrings[183] ?? DecodeString(183, 3683, 24);
	}

	public static string GetEntry184()
	{
		return CachedStrings[184] ?? DecodeString(184, 3707, 20);
	}

	/// <summary>
	/// Entry 185 covers 68 bytes, 3727 through 3794, so entry 186 starts at 3795.
	/// </summary>
	public static string GetEntry185()
	{
		return CachedStrings[185] ?? DecodeString(185, 3727, 68);
	}

	public static string GetEntry186()
	{
		return CachedStrings[186] ?? DecodeString(186, 3795, 10);
	}

	public static string GetEntry187()
	{
		return CachedStrings[187] ?? DecodeString(187, 3805, 8);
	}

	public static string GetEntry188()
	{
		return CachedStrings[188] ?? DecodeString(188, 3813, 10);
	}

	public static string GetEntry189()
	{
		return CachedStrings[189] ?? DecodeString(189, 3823, 24);
	}

	/// <summary>
	/// Entry 190 is one byte at 3847, and entry 191 starts at 3848.
	/// </summary>
	public static string GetEntry190()
	{
		return CachedStrings[190] ?? DecodeString(190, 3847, 1);
	}

	public static string GetEntry191()
	{
		return CachedStrings[191] ?? DecodeString(191, 3848, 17);
	}

	public static string GetEntry192()
	{
		return CachedStrings[192] ?? DecodeString(192, 3865, 39);
	}

	public static string GetEntry193()
	{
		return CachedStrings[193] ?? DecodeString(193, 3904, 24);
	}

	public static string GetEntry194()
	{
		return CachedStrings[194] ?? DecodeString(194, 3928, 25);
	}

	public static string GetEntry195()
	{
		return CachedStrings[195] ?? DecodeString(195, 3953, 29);
	}

	public static string GetEntry196()
	{
		return CachedStrings[196] ?? DecodeString(196, 3982, 45);
	}

	public static string GetEntry197()
	{
		return CachedStrings[197] ?? DecodeString(197, 4027, 3);
	}

	public static string GetEntry198()
	{
		return CachedStrings[198] ?? DecodeString(198, 4030, 33);
	}

	public static string GetEntry199()
	{
		return CachedStrings[199] ?? DecodeString(199, 4063, 29);
	}

	public static string GetEntry200()
	{
		return CachedStrings[200] ?? DecodeString(200, 4092, 37);
	}

	public static string GetEntry201()
	{
		return CachedStrings[201] ?? DecodeString(201, 4129, 17);
	}

	/// <summary>
	/// Entry 202 spans 61 bytes from 4146, ending at 4207. Entry 203 then takes 60 bytes and ends
	/// at 4267.
	/// </summary>
	public static string GetEntry202()
	{
		return CachedStrings[202] ?? DecodeString(202, 4146, 61);
	}

	public static string GetEntry203()
	{
		return CachedStrings[203] ?? DecodeString(203, 4207, 60);
	}

	public static string GetEntry204()
	{
		return CachedStrings[204] ?? DecodeString(204, 4267, 33);
	}

	public static string GetEntry205()
	{
		return CachedStrings[205] ?? DecodeString(205, 4300, 44);
	}

	public static string GetEntry206()
	{
		return CachedStrings[206] ?? DecodeString(206, 4344, 12);
	}

	/// <summary>
	/// Entries 207, 208 and 209 are each 11 bytes, at 4356, 4367 and 4378. The run ends at 4389.
	/// </summary>
	public static string GetEntry207()
	{
		return CachedStrings[207] ?? DecodeString(207, 4356, 11);
	}

	public static string GetEntry208()
	{
		return CachedStrings[208] ?? DecodeString(208, 4367, 11);
	}

	public static string GetEntry209()
	{
		return CachedStrings[209] ?? DecodeString(209, 4378, 11);
	}

	public static string GetEntry210()
	{
		return CachedStrings[210] ?? DecodeString(210, 4389, 14);
	}

	public static string GetEntry211()
	{
		return CachedStrings[211] ?? DecodeString(211, 4403, 10);
	}

	public static string GetEntry212()
	{
		return CachedStrings[212] ?? DecodeString(212, 4413, 9);
	}

	public static string GetEntry213()
	{
		return CachedStrings[213] ?? DecodeString(213, 4422, 20);
	}

	public static string GetEntry214()
	{
		return CachedStrings[214] ?? DecodeString(214, 4442, 10);
	}

	public static string GetEntry215()
	{
		return CachedStrings[215] ?? DecodeString(215, 4452, 9);
	}

	public static string GetEntry216()
	{
		return CachedStrings[216] ?? DecodeString(216, 4461, 10);
	}

	public static string GetEntry217()
	{
		return CachedStrings[217] ?? DecodeString(217, 4471, 10);
	}

	public static string GetEntry218()
	{
		return CachedStrings[218] ?? DecodeString(218, 4481, 9);
	}

	public static string GetEntry219()
	{
		return CachedStrings[219] ?? DecodeString(219, 4490, 7);
	}

	public static string GetEntry220()
	{
		return CachedStrings[220] ?? DecodeString(220, 4497, 8);
	}

	public static string GetEntry221()
	{
		return CachedStrings[221] ?? DecodeString(221, 4505, 11);
	}

	public static string GetEntry222()
	{
		return CachedStrings[222] ?? DecodeString(222, 4516, 7);
	}

	public static string GetEntry223()
	{
		return CachedStrings[223] ?? DecodeString(223, 4523, 10);
	}

	public static string GetEntry224()
	{
		return CachedStrings[224] ?? DecodeString(224, 4533, 18);
	}

	public static string GetEntry225()
	{
		return CachedStrings[225] ?? DecodeString(225, 4551, 14);
	}

	public static string GetEntry226()
	{
		return CachedStrings[226] ?? DecodeString(226, 4565, 6);
	}

	public static string GetEntry227()
	{
		return CachedStrings[227] ?? DecodeString(227, 4571, 15);
	}

	public static string GetEntry228()
	{
		return CachedStrings[228] ?? DecodeString(228, 4586, 11);
	}

	public static string GetEntry229()
	{
		return CachedStrings[229] ?? DecodeString(229, 4597, 7);
	}

	public static string GetEntry230()
	{
		return CachedStrings[230] ?? DecodeString(230, 4604, 7);
	}

	public static string GetEntry231()
	{
		return CachedStrings[231] ?? DecodeString(231, 4611, 3);
	}

	public static string GetEntry232()
	{
		return CachedStrings[232] ?? DecodeString(232, 4614, 6);
	}

	public static string GetEntry233()
	{
		return CachedStrings[233] ?? DecodeString(233, 4620, 7);
	}

	public static string GetEntry234()
	{
		return CachedStrings[234] ?? DecodeString(234, 4627, 14);
	}

	public static string GetEntry235()
	{
		return CachedStrings[235] ?? DecodeString(235, 4641, 11);
	}

	public static string GetEntry236()
	{
		return CachedStrings[236] ?? DecodeString(236, 4652, 5);
	}

	/// <summary>
	/// Entry 237 spans 53 bytes from 4657 and ends at 4710. Entry 246 has the same length but a
	/// separate slice starting at 4745, so each has its own cache slot.
	/// </summary>
	public static string GetEntry237()
	{
		return CachedStrings[237] ?? DecodeString(237, 4657, 53);
	}

	public static string GetEntry238()
	{
		return CachedStrings[238] ?? DecodeString(238, 4710, 4);
	}

	public static string GetEntry239()
	{
		return CachedStrings[239] ?? DecodeString(239, 4714, 4);
	}

	public static string GetEntry240()
	{
		return CachedStrings[240] ?? DecodeString(240, 4718, 5);
	}

	public static string GetEntry241()
	{
		return CachedStrings[241] ?? DecodeString(241, 4723, 4);
	}

	public static string GetEntry242()
	{
		return CachedStrings[242] ?? DecodeString(242, 4727, 4);
	}

	public static string GetEntry243()
	{
		return CachedStrings[243] ?? DecodeString(243, 4731, 5);
	}

	public static string GetEntry244()
	{
		return CachedStrings[244] ?? DecodeString(244, 4736, 5);
	}

	public static string GetEntry245()
	{
		return CachedStrings[245] ?? DecodeString(245, 4741, 4);
	}

	public static string GetEntry246()
	{
		return CachedStrings[246] ?? DecodeString(246, 4745, 53);
	}

	public static string GetEntry247()
	{
		return CachedStrings[247] ?? DecodeString(247, 4798, 14);
	}

	public static string GetEntry248()
	{
		return CachedStrings[248] ?? DecodeString(248, 4812, 5);
	}

	public static string GetEntry249()
	{
		return CachedStrings[249] ?? DecodeString(249, 4817, 6);
	}

	public static string GetEntry250()
	{
		return CachedStrings[250] ?? DecodeString(250, 4823, 9);
	}

	public static string GetEntry251()
	{
		return CachedStrings[251] ?? DecodeString(251, 4832, 12);
	}

	/// <summary>
	/// Entry 252 is one byte at 4844, followed by entry 253 at 4845.
	/// </summary>
	public static string GetEntry252()
	{
		return CachedStrings[252] ?? DecodeString(252, 4844, 1);
	}

	public static string GetEntry253()
	{
		return CachedStrings[253] ?? DecodeString(253, 4845, 7);
	}

	public static string GetEntry254()
	{
		return CachedStrings[254] ?? DecodeString(254, 4852, 6);
	}

	public static string GetEntry255()
	{
		return CachedStrings[255] ?? DecodeString(255, 4858, 6);
	}

	/// <summary>
	/// Entry 256 is one byte at 4864, so entry 257 starts at 4865.
	/// </summary>
	public static string GetEntry256()
	{
		return CachedStrings[256] ?? DecodeString(256, 4864, 1);
	}

	public static string GetEntry257()
	{
		return CachedStrings[257] ?? DecodeString(257, 4865, 11);
	}

	public static string GetEntry258()
	{
		return CachedStrings[258] ?? DecodeString(258, 4876, 5);
	}

	public static string GetEntry259()
	{
		return CachedStrings[259] ?? DecodeString(259, 4881, 18);
	}

	public static string GetEntry260()
	{
		return CachedStrings[260] ?? DecodeString(260, 4899, 7);
	}

	public static string GetEntry261()
	{
		return CachedStrings[261] ?? DecodeString(261, 4906, 35);
	}

	public static string GetEntry262()
	{
		return CachedStrings[262] ?? DecodeString(262, 4941, 2);
	}

	public static string GetEntry263()
	{
		return CachedStrings[263] ?? DecodeString(263, 4943, 6);
	}

	public static string GetEntry264()
	{
		return CachedStrings[264] ?? DecodeString(264, 4949, 14);
	}

	public static string GetEntry265()
	{
		return CachedStrings[265] ?? DecodeString(265, 4963, 41);
	}

	public static string GetEntry266()
	{
		return CachedStrings[266] ?? DecodeString(266, 5004, 33);
	}

	public static string GetEntry267()
	{
		return CachedStrings[267] ?? DecodeString(267, 5037, 23);
	}

	/// <summary>
	/// Entry 268 covers 57 bytes from 5060 and ends at 5117, the start of entry 269.
	/// </summary>
	public static string GetEntry268()
	{
		return CachedStrings[268] ?? DecodeString(268, 5060, 57);
	}

	public static string GetEntry269()
	{
		return CachedStrings[269] ?? DecodeString(269, 5117, 34);
	}

	public static string GetEntry270()
	{
		return CachedStrings[270] ?? DecodeString(270, 5151, 40);
	}

	public static string GetEntry271()
	{
		return CachedStrings[271] ?? DecodeString(271, 5191, 21);
	}

	public static string GetEntry272()
	{
		return CachedStrings[272] ?? DecodeString(272, 5212, 18);
	}

	/// <summary>
	/// Entry 273 is a single byte at 5230, followed by entry 274 at 5231.
	/// </summary>
	public static string GetEntry273()
	{
		return CachedStrings[273] ?? DecodeString(273, 5230, 1);
	}

	public static string GetEntry274()
	{
		return CachedStrings[274] ?? DecodeString(274, 5231, 36);
	}

	public static string GetEntry275()
	{
		return CachedStrings[275] ?? DecodeString(275, 5267, 56);
	}

	public static string GetEntry276()
	{
		return CachedStrings[276] ?? DecodeString(276, 5323, 6);
	}

	/// <summary>
	/// Entries 277 and 278 are single bytes at 5329 and 5330, and entry 279 begins at 5331.
	/// </summary>
	public static string GetEntry277()
	{
		return CachedStrings[277] ?? DecodeString(277, 5329, 1);
	}

	public static string GetEntry278()
	{
		return CachedStrings[278] ?? DecodeString(278, 5330, 1);
	}

	public static string GetEntry279()
	{
		return CachedStrings[279] ?? DecodeString(279, 5331, 4);
	}

	public static string GetEntry280()
	{
		return CachedStrings[280] ?? DecodeString(280, 5335, 5);
	}

	public static string GetEntry281()
	{
		return CachedStrings[281] ?? DecodeString(281, 5340, 4);
	}

	public static string GetEntry282()
	{
		return CachedStrings[282] ?? DecodeString(282, 5344, 10);
	}

	public static string GetEntry283()
	{
		return CachedStrings[283] ?? DecodeString(283, 5354, 4);
	}

	public static string GetEntry284()
	{
		return CachedStrings[284] ?? DecodeString(284, 5358, 9);
	}

	public static string GetEntry285()
	{
		return CachedStrings[285] ?? DecodeString(285, 5367, 4);
	}

	public static string GetEntry286()
	{
		return CachedStrings[286] ?? DecodeString(286, 5371, 15);
	}

	public static string GetEntry287()
	{
		return CachedStrings[287] ?? DecodeString(287, 5386, 10);
	}

	/// <summary>
	/// Entry 288 spans 51 bytes from 5396, ending at 5447.
	/// </summary>
	public static string GetEntry288()
	{
		return CachedStrings[288] ?? DecodeString(288, 5396, 51);
	}

	public static string GetEntry289()
	{
		return CachedStrings[289] ?? DecodeString(289, 5447, 13);
	}

	public static string GetEntry290()
	{
		return CachedStrings[290] ?? DecodeString(290, 5460, 52);
	}

	public static string GetEntry291()
	{
		return CachedStrings[291] ?? DecodeString(291, 5512, 4);
	}

	public static string GetEntry292()
	{
		return CachedStrings[292] ?? DecodeString(292, 5516, 1);
	}

	public static string GetEntry293()
	{
		return CachedStrings[293] ?? DecodeString(293, 5517, 16);
	}

	/// <summary>
	/// Entry 294 covers 60 bytes, 5533 through 5592, so entry 295 starts at 5593.
	/// </summary>
	public static string GetEntry294()
	{
		return CachedStrings[294] ?? DecodeString(294, 5533, 60);
	}

	public static string GetEntry295()
	{
		return CachedStrings[295] ?? DecodeString(295, 5593, 17);
	}

	public static string GetEntry296()
	{
		return CachedStrings[296] ?? DecodeString(296, 5610, 2);
	}

	public static string GetEntry297()
	{
		return CachedStrings[297] ?? DecodeString(297, 5612, 23);
	}

	public static string GetEntry298()
	{
		return CachedStrings[298] ?? DecodeString(298, 5635, 36);
	}

	public static string GetEntry299()
	{
		return CachedStrings[299] ?? DecodeString(299, 5671, 7);
	}

	public static string GetEntry300()
	{
		return CachedStrings[300] ?? DecodeString(300, 5678, 7);
	}

	public static string GetEntry301()
	{
		return CachedStrings[301] ?? DecodeString(301, 5685, 36);
	}

	public static string GetEntry302()
	{
		return CachedStrings[302] ?? DecodeString(302, 5721, 8);
	}

	public static string GetEntry303()
	{
		return CachedStrings[303] ?? DecodeString(303, 5729, 34);
	}

	public static string GetEntry304()
	{
		return CachedStrings[304] ?? DecodeString(304, 5763, 10);
	}

	/// <summary>
	/// Entry 305 spans 50 bytes from 5773 and ends at 5823.
	/// </summary>
	public static string GetEntry305()
	{
		return CachedStrings[305] ?? DecodeString(305, 5773, 50);
	}

	public static string GetEntry306()
	{
		return CachedStrings[306] ?? DecodeString(306, 5823, 18);
	}

	public static string GetEntry307()
	{
		return CachedStrings[307] ?? DecodeString(307, 5841, 21);
	}

	public static string GetEntry308()
	{
		return CachedStrings[308] ?? DecodeString(308, 5862, 18);
	}

	/// <summary>
	/// Entry 309 covers 62 bytes from 5880, ending at 5942 for entry 310.
	/// </summary>
	public static string GetEntry309()
	{
		return CachedStrings[309] ?? DecodeString(309, 5880, 62);
	}

	public static string GetEntry310()
	{
		return CachedStrings[310] ?? DecodeString(310, 5942, 18);
	}

	/// <summary>
	/// Entry 311 spans 61 bytes from 5960 and ends at 6021, where entry 312 starts.
	/// </summary>
	public static string GetEntry311()
	{
		return CachedStrings[311] ?? DecodeString(311, 5960, 61);
	}

	public static string GetEntry312()
	{
		return CachedStrings[312] ?? DecodeString(312, 6021, 46);
	}

	public static string GetEntry313()
	{
		return CachedStrings[313] ?? DecodeString(313, 6067, 6);
	}

	public static string GetEntry314()
	{
		return CachedStrings[314] ?? DecodeString(314, 6073, 6);
	}

	public static string GetEntry315()
	{
		return CachedStrings[315] ?? DecodeString(315, 6079, 4);
	}

	public static string GetEntry316()
	{
		return CachedStrings[316] ?? DecodeString(316, 6083, 4);
	}

	public static string GetEntry317()
	{
		return CachedStrings[317] ?? DecodeString(317, 6087, 7);
	}

	/// <summary>
	/// Entries 318 to 321 are each 7 bytes, starting at 6094, 6101, 6108 and 6115. The run ends at
	/// 6122.
	/// </summary>
	public static string GetEntry318()
	{
		return CachedStrings[318] ?? DecodeString(318, 6094, 7);
	}

	public static string GetEntry319()
	{
		return CachedStrings[319] ?? DecodeString(319, 6101, 7);
	}

	public static string GetEntry320()
	{
		return CachedStrings[320] ?? DecodeString(320, 6108, 7);
	}

	public static string GetEntry321()
	{
		return CachedStrings[321] ?? DecodeString(321, 6115, 7);
	}

	public static string GetEntry322()
	{
		return CachedStrings[322] ?? DecodeString(322, 6122, 5);
	}

	public static string GetEntry323()
	{
		return CachedStrings[323] ?? DecodeString(323, 6127, 5);
	}

	public static string GetEntry324()
	{
		return CachedStrings[324] ?? DecodeString(324, 6132, 5);
	}

	/// <summary>
	/// Entries 325, 326 and 327 are each 10 bytes, at 6137, 6147 and 6157. The run ends at 6167.
	/// </summary>
	public static string GetEntry325()
	{
		return CachedStrings[325] ?? DecodeString(325, 6137, 10);
	}

	public static string GetEntry326()
	{
		return CachedStrings[326] ?? DecodeString(326, 6147, 10);
	}

	public static string GetEntry327()
	{
		return CachedStrings[327] ?? DecodeString(327, 6157, 10);
	}

	public static string GetEntry328()
	{
		return CachedStrings[328] ?? DecodeString(328, 6167, 6);
	}

	public static string GetEntry329()
	{
		return CachedStrings[329] ?? DecodeString(329, 6173, 6);
	}

	public static string GetEntry330()
	{
		return CachedStrings[330] ?? DecodeString(330, 6179, 6);
	}

	public static string GetEntry331()
	{
		return CachedStrings[331] ?? DecodeString(331, 6185, 6);
	}

	public static string GetEntry332()
	{
		return CachedStrings[332] ?? DecodeString(332, 6191, 8);
	}

	public static string GetEntry333()
	{
		return CachedStrings[333] ?? DecodeString(333, 6199, 8);
	}

	public static string GetEntry334()
	{
		return CachedStrings[334] ?? DecodeString(334, 6207, 9);
	}

	public static string GetEntry335()
	{
		return CachedStrings[335] ?? DecodeString(335, 6216, 2);
	}

	public static string GetEntry336()
	{
		return CachedStrings[336] ?? DecodeString(336, 6218, 4);
	}

	public static string GetEntry337()
	{
		return CachedStrings[337] ?? DecodeString(337, 6222, 7);
	}

	public static string GetEntry338()
	{
		return CachedStrings[338] ?? DecodeString(338, 6229, 9);
	}

	public static string GetEntry339()
	{
		return CachedStrings[339] ?? DecodeString(339, 6238, 4);
	}

	public static string GetEntry340()
	{
		return CachedStrings[340] ?? DecodeString(340, 6242, 7);
	}

	public static string GetEntry341()
	{
		return CachedStrings[341] ?? DecodeString(341, 6249, 8);
	}

	public static string GetEntry342()
	{
		return CachedStrings[342] ?? DecodeString(342, 6257, 4);
	}

	public static string GetEntry343()
	{
		return CachedStrings[343] ?? DecodeString(343, 6261, 3);
	}

	public static string GetEntry344()
	{
		return CachedStrings[344] ?? DecodeString(344, 6264, 5);
	}

	public static string GetEntry345()
	{
		return CachedStrings[345] ?? DecodeString(345, 6269, 5);
	}

	public static string GetEntry346()
	{
		return CachedStrings[346] ?? DecodeString(346, 6274, 7);
	}

	public static string GetEntry347()
	{
		return CachedStrings[347] ?? DecodeString(347, 6281, 18);
	}

	public static string GetEntry348()
	{
		return CachedStrings[348] ?? DecodeString(348, 6299, 13);
	}

	public static string GetEntry349()
	{
		return CachedStrings[349] ?? DecodeString(349, 6312, 14);
	}

	public static string GetEntry350()
	{
		return CachedStrings[350] ?? DecodeString(350, 6326, 13);
	}

	public static string GetEntry351()
	{
		return CachedStrings[351] ?? DecodeString(351, 6339, 9);
	}

	public static string GetEntry352()
	{
		return CachedStrings[352] ?? DecodeString(352, 6348, 8);
	}

	public static string GetEntry353()
	{
		return CachedStrings[353] ?? DecodeString(353, 6356, 10);
	}

	public static string GetEntry354()
	{
		return CachedStrings[354] ?? DecodeString(354, 6366, 10);
	}

	public static string GetEntry355()
	{
		return CachedStrings[355] ?? DecodeString(355, 6376, 10);
	}

	public static string GetEntry356()
	{
		return CachedStrings[356] ?? DecodeString(356, 6386, 7);
	}

	public static string GetEntry357()
	{
		return CachedStrings[357] ?? DecodeString(357, 6393, 13);
	}

	public static string GetEntry358()
	{
		return CachedStrings[358] ?? DecodeString(358, 6406, 5);
	}

	public static string GetEntry359()
	{
		return CachedStrings[359] ?? DecodeString(359, 6411, 12);
	}

	/// <summary>
	/// Entries 360 and 361 are single bytes at 6423 and 6424, and entry 362 starts at 6425.
	/// </summary>
	public static string GetEntry360()
	{
		return CachedStrings[360] ?? DecodeString(360, 6423, 1);
	}

	public static string GetEntry361()
	{
		return CachedStrings[361] ?? DecodeString(361, 6424, 1);
	}

	public static string GetEntry362()
	{
		return CachedStrings[362] ?? DecodeString(362, 6425, 5);
	}

	public static string GetEntry363()
	{
		return CachedStrings[363] ?? DecodeString(363, 6430, 13);
	}

	public static string GetEntry364()
	{
		return CachedStrings[364] ?? DecodeString(364, 6443, 19);
	}

	public static string GetEntry365()
	{
		return CachedStrings[365] ?? DecodeString(365, 6462, 10);
	}

	public static string GetEntry366()
	{
		return CachedStrings[366] ?? DecodeString(366, 6472, 11);
	}

	public static string GetEntry367()
	{
		return CachedStrings[367] ?? DecodeString(367, 6483, 9);
	}

	/// <summary>
	/// Entry 368 is the last slice: 5 bytes from 6492, ending at 6497. Adding an entry after it
	/// would need slot 369, offset 6497 and a CachedStrings array of at least 370 elements.
	/// </summary>
	public static string GetEntry368()
	{
		return CachedStrings[368] ?? DecodeString(368, 6492, 5);
	}
}

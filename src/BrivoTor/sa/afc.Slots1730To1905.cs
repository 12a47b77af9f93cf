using System;

namespace sa
{
    internal partial class afc
    {
        /// <summary>
        /// Every accessor in this block follows one pattern. It returns the dyy slot at its own
        /// number when that slot is not null. Otherwise it calls dyz with the same number, a start
        /// offset and a length. The first argument, the dyy index and the method name must all
        /// carry the same number. A copied accessor that keeps an old number checks one slot but
        /// asks dyz for another.
        /// </summary>
        public static String String1730()
        {
            // The offsets in this file form an unbroken run, so each start equals the previous
            // start plus the previous length. Here 49249 + 14 = 49263, which is where String1731
            // begins. Changing any one length or offset shifts every start after it, and all later
            // calls must be updated together.
            return dyy[1730] ?? dyz(1730, 49249, 14);
        }

        public static String String1731()
        {
            // dyy is indexed directly, so it must hold at least 1906 slots for this block. A
            // shorter array throws IndexOutOfRangeException before dyz is ever reached.
            return dyy[1731] ?? dyz(1731, 49263, 9);
        }

        public static String String1732()
        {
            // This method never writes to dyy itself. A later call skips dyz only if something
            // else has filled slot 1732 in the meantime. Until then, every call with a null slot
            // goes through dyz again.
            return dyy[1732] ?? dyz(1732, 49272, 42);
        }

        public static String String1733()
        {
            return dyy[1733] ?? dyz(1733, 49314, 8);
        }

        public static String String1734()
        {
            return dyy[1734] ?? dyz(1734, 49322, 48);
        }

        public static String String1735()
        {
            return dyy[1735] ?? dyz(1735, 49370, 37);
        }

        public static String String1736()
        {
            return dyy[1736] ?? dyz(1736, 49407, 6);
        }

        public static String String1737()
        {
            return dyy[1737] ?? dyz(1737, 49413, 9);
        }

        public static String String1738()
        {
            return dyy[1738] ?? dyz(1738, 49422, 4);
        }

        public static String String1739()
        {
            return dyy[1739] ?? dyz(1739, 49426, 9);
        }

        public static String String1740()
        {
            return dyy[1740] ?? dyz(1740, 49435, 5);
        }

        public static String String1741()
        {
            return dyy[1741] ?? dyz(1741, 49440, 21);
        }

        public static String String1742()
        {
            return dyy[1742] ?? dyz(1742, 49461, 58);
        }

        public static String String1743()
        {
            return dyy[1743] ?? dyz(1743, 49519, 19);
        }

        public static String String1744()
        {
            return dyy[1744] ?? dyz(1744, 49538, 108);
        }

        public static String String1745()
        {
            // Worked check of the run: 49646 + 83 = 49729, the start passed by String1746.
            return dyy[1745] ?? dyz(1745, 49646, 83);
        }

        public static String String1746()
        {
            return dyy[1746] ?? dyz(1746, 49729, 33);
        }

        public static String String1747()
        {
            return dyy[1747] ?? dyz(1747, 49762, 107);
        }

        public static String String1748()
        {
            return dyy[1748] ?? dyz(1748, 49869, 54);
        }

        public static String String1749()
        {
            return dyy[1749] ?? dyz(1749, 49923, 18);
        }

        public static String String1750()
        {
            return dyy[1750] ?? dyz(1750, 49941, 17);
        }

        public static String String1751()
        {
            return dyy[1751] ?? dyz(1751, 49958, 45);
        }

        public static String String1752()
        {
            return dyy[1752] ?? dyz(1752, 50003, 18);
        }

        public static String String1753()
        {
            return dyy[1753] ?? dyz(1753, 50021, 5);
        }

        public static String String1754()
        {
            return dyy[1754] ?? dyz(1754, 50026, 6);
        }

        public static String String1755()
        {
            return dyy[1755] ?? dyz(1755, 50032, 35);
        }

        public static String String1756()
        {
            return dyy[1756] ?? dyz(1756, 50067, 8);
        }

        public static String String1757()
        {
            return dyy[1757] ?? dyz(1757, 50075, 7);
        }

        public static String String1758()
        {
            return dyy[1758] ?? dyz(1758, 50082, 12);
        }

        public static String String1759()
        {
            return dyy[1759] ?? dyz(1759, 50094, 7);
        }

        public static String String1760()
        {
            return dyy[1760] ?? dyz(1760, 50101, 8);
        }

        public static String String1761()
        {
            return dyy[1761] ?? dyz(1761, 50109, 16);
        }

        public static String String1762()
        {
            return dyy[1762] ?? dyz(1762, 50125, 9);
        }

        public static String String1763()
        {
            return dyy[1763] ?? dyz(1763, 50134, 51);
        }

        public static String String1764()
        {
            // 50185 + 7 = 50192. The next entry then takes 61 units, up to 50253. Neighbouring
            // lengths vary widely, so an offset can only be derived by adding, never by assuming a
            // fixed size.
            return dyy[1764] ?? dyz(1764, 50185, 7);
        }

        public static String String1765()
        {
            return dyy[1765] ?? dyz(1765, 50192, 61);
        }

        public static String String1766()
        {
            return dyy[1766] ?? dyz(1766, 50253, 17);
        }

        public static String String1767()
        {
            return dyy[1767] ?? dyz(1767, 50270, 35);
        }

        public static String String1768()
        {
            return dyy[1768] ?? dyz(1768, 50305, 33);
        }

        public static String String1769()
        {
            return dyy[1769] ?? dyz(1769, 50338, 12);
        }

        public static String String1770()
        {
            return dyy[1770] ?? dyz(1770, 50350, 5);
        }

        public static String String1771()
        {
            return dyy[1771] ?? dyz(1771, 50355, 14);
        }

        public static String String1772()
        {
            return dyy[1772] ?? dyz(1772, 50369, 20);
        }

        public static String String1773()
        {
            return dyy[1773] ?? dyz(1773, 50389, 49);
        }

        public static String String1774()
        {
            return dyy[1774] ?? dyz(1774, 50438, 22);
        }

        public static String String1775()
        {
            // This is the longest length in the block. 50460 + 159 = 50619 is the start used by
            // String1776, and 50619 + 130 = 50749 is the start for String1777.
            return dyy[1775] ?? dyz(1775, 50460, 159);
        }

        public static String String1776()
        {
            return dyy[1776] ?? dyz(1776, 50619, 130);
        }

        public static String String1777()
        {
            return dyy[1777] ?? dyz(1777, 50749, 22);
        }

        public static String String1778()
        {
            return dyy[1778] ?? dyz(1778, 50771, 22);
        }

        public static String String1779()
        {
            return dyy[1779] ?? dyz(1779, 50793, 75);
        }

        public static String String1780()
        {
            return dyy[1780] ?? dyz(1780, 50868, 24);
        }

        public static String String1781()
        {
            return dyy[1781] ?? dyz(1781, 50892, 22);
        }

        public static String String1782()
        {
            return dyy[1782] ?? dyz(1782, 50914, 51);
        }

        public static String String1783()
        {
            return dyy[1783] ?? dyz(1783, 50965, 24);
        }

        public static String String1784()
        {
            return dyy[1784] ?? dyz(1784, 50989, 19);
        }

        public static String String1785()
        {
            // 51008 + 112 = 51120, which is the start for String1786. Long and short entries
            // advance the offset in exactly the same way.
            return dyy[1785] ?? dyz(1785, 51008, 112);
        }

        public static String String1786()
        {
            return dyy[1786] ?? dyz(1786, 51120, 21);
        }

        public static String String1787()
        {
            return dyy[1787] ?? dyz(1787, 51141, 14);
        }

        public static String String1788()
        {
            return dyy[1788] ?? dyz(1788, 51155, 19);
        }

        public static String String1789()
        {
            return dyy[1789] ?? dyz(1789, 51174, 21);
        }

        public static String String1790()
        {
            return dyy[1790] ?? dyz(1790, 51195, 6);
        }

        public static String String1791()
        {
            return dyy[1791] ?? dyz(1791, 51201, 18);
        }

        public static String String1792()
        {
            return dyy[1792] ?? dyz(1792, 51219, 27);
        }

        public static String String1793()
        {
            return dyy[1793] ?? dyz(1793, 51246, 16);
        }

        public static String String1794()
        {
            return dyy[1794] ?? dyz(1794, 51262, 14);
        }

        public static String String1795()
        {
            return dyy[1795] ?? dyz(1795, 51276, 12);
        }

        public static String String1796()
        {
            return dyy[1796] ?? dyz(1796, 51288, 13);
        }

        public static String String1797()
        {
            return dyy[1797] ?? dyz(1797, 51301, 6);
        }

        public static String String1798()
        {
            return dyy[1798] ?? dyz(1798, 51307, 9);
        }

        public static String String1799()
        {
            return dyy[1799] ?? dyz(1799, 51316, 17);
        }

        public static String String1800()
        {
            // The ?? operator only tests for null, so whatever non-null value dyy holds at 1800 is
            // returned as is. dyz is not consulted once the slot is set.
            return dyy[1800] ?? dyz(1800, 51333, 8);
        }

        public static String String1801()
        {
            return dyy[1801] ?? dyz(1801, 51341, 11);
        }

        public static String String1802()
        {
            return dyy[1802] ?? dyz(1802, 51352, 21);
        }

        public static String String1803()
        {
            return dyy[1803] ?? dyz(1803, 51373, 40);
        }

        public static String String1804()
        {
            return dyy[1804] ?? dyz(1804, 51413, 39);
        }

        public static String String1805()
        {
            return dyy[1805] ?? dyz(1805, 51452, 40);
        }

        public static String String1806()
        {
            return dyy[1806] ?? dyz(1806, 51492, 15);
        }

        public static String String1807()
        {
            return dyy[1807] ?? dyz(1807, 51507, 15);
        }

        public static String String1808()
        {
            return dyy[1808] ?? dyz(1808, 51522, 75);
        }

        public static String String1809()
        {
            return dyy[1809] ?? dyz(1809, 51597, 6);
        }

        public static String String1810()
        {
            return dyy[1810] ?? dyz(1810, 51603, 15);
        }

        public static String String1811()
        {
            return dyy[1811] ?? dyz(1811, 51618, 11);
        }

        public static String String1812()
        {
            return dyy[1812] ?? dyz(1812, 51629, 21);
        }

        public static String String1813()
        {
            return dyy[1813] ?? dyz(1813, 51650, 26);
        }

        public static String String1814()
        {
            return dyy[1814] ?? dyz(1814, 51676, 10);
        }

        public static String String1815()
        {
            return dyy[1815] ?? dyz(1815, 51686, 14);
        }

        public static String String1816()
        {
            return dyy[1816] ?? dyz(1816, 51700, 9);
        }

        public static String String1817()
        {
            return dyy[1817] ?? dyz(1817, 51709, 16);
        }

        public static String String1818()
        {
            return dyy[1818] ?? dyz(1818, 51725, 24);
        }

        public static String String1819()
        {
            return dyy[1819] ?? dyz(1819, 51749, 113);
        }

        public static String String1820()
        {
            return dyy[1820] ?? dyz(1820, 51862, 26);
        }

        public static String String1821()
        {
            return dyy[1821] ?? dyz(1821, 51888, 11);
        }

        public static String String1822()
        {
            return dyy[1822] ?? dyz(1822, 51899, 7);
        }

        public static String String1823()
        {
            return dyy[1823] ?? dyz(1823, 51906, 57);
        }

        public static String String1824()
        {
            return dyy[1824] ?? dyz(1824, 51963, 11);
        }

        public static String String1825()
        {
            return dyy[1825] ?? dyz(1825, 51974, 24);
        }

        public static String String1826()
        {
            return dyy[1826] ?? dyz(1826, 51998, 23);
        }

        public static String String1827()
        {
            return dyy[1827] ?? dyz(1827, 52021, 44);
        }

        public static String String1828()
        {
            return dyy[1828] ?? dyz(1828, 52065, 29);
        }

        public static String String1829()
        {
            return dyy[1829] ?? dyz(1829, 52094, 56);
        }

        public static String String1830()
        {
            return dyy[1830] ?? dyz(1830, 52150, 43);
        }

        public static String String1831()
        {
            // This is the shortest length in the block. 52193 + 3 = 52196 is still the next start,
            // so the run holds even for very small entries.
            return dyy[1831] ?? dyz(1831, 52193, 3);
        }

        public static String String1832()
        {
            return dyy[1832] ?? dyz(1832, 52196, 34);
        }

        public static String String1833()
        {
            return dyy[1833] ?? dyz(1833, 52230, 30);
        }

        public static String String1834()
        {
            return dyy[1834] ?? dyz(1834, 52260, 9);
        }

        public static String String1835()
        {
            return dyy[1835] ?? dyz(1835, 52269, 16);
        }

        public static String String1836()
        {
            return dyy[1836] ?? dyz(1836, 52285, 10);
        }

        public static String String1837()
        {
            return dyy[1837] ?? dyz(1837, 52295, 17);
        }

        public static String String1838()
        {
            return dyy[1838] ?? dyz(1838, 52312, 33);
        }

        public static String String1839()
        {
            return dyy[1839] ?? dyz(1839, 52345, 21);
        }

        public static String String1840()
        {
            return dyy[1840] ?? dyz(1840, 52366, 70);
        }

        public static String String1841()
        {
            return dyy[1841] ?? dyz(1841, 52436, 62);
        }

        public static String String1842()
        {
            return dyy[1842] ?? dyz(1842, 52498, 50);
        }

        public static String String1843()
        {
            return dyy[1843] ?? dyz(1843, 52548, 42);
        }

        public static String String1844()
        {
            return dyy[1844] ?? dyz(1844, 52590, 51);
        }

        public static String String1845()
        {
            return dyy[1845] ?? dyz(1845, 52641, 31);
        }

        public static String String1846()
        {
            return dyy[1846] ?? dyz(1846, 52672, 43);
        }

        public static String String1847()
        {
            return dyy[1847] ?? dyz(1847, 52715, 32);
        }

        public static String String1848()
        {
            return dyy[1848] ?? dyz(1848, 52747, 17);
        }

        public static String String1849()
        {
            return dyy[1849] ?? dyz(1849, 52764, 39);
        }

        public static String String1850()
        {
            return dyy[1850] ?? dyz(1850, 52803, 36);
        }

        public static String String1851()
        {
            return dyy[1851] ?? dyz(1851, 52839, 37);
        }

        public static String String1852()
        {
            return dyy[1852] ?? dyz(1852, 52876, 75);
        }

        public static String String1853()
        {
            return dyy[1853] ?? dyz(1853, 52951, 71);
        }

        public static String String1854()
        {
            return dyy[1854] ?? dyz(1854, 53022, 80);
        }

        public static String String1855()
        {
            return dyy[1855] ?? dyz(1855, 53102, 58);
        }

        public static String String1856()
        {
            // String1855 through String1866 mostly use length 58, but the offsets are not a fixed
            // stride. String1858 uses 57, so 53276 + 57 = 53333 rather than 53334. Each start must
            // be computed from the real length before it.
            return dyy[1856] ?? dyz(1856, 53160, 58);
        }

        public static String String1857()
        {
            return dyy[1857] ?? dyz(1857, 53218, 58);
        }

        public static String String1858()
        {
            // This is the one 57 in the run of 58s. Its successor starts at 53333, and every later
            // offset in the file depends on that one-unit difference.
            return dyy[1858] ?? dyz(1858, 53276, 57);
        }

        public static String String1859()
        {
            return dyy[1859] ?? dyz(1859, 53333, 58);
        }

        public static String String1860()
        {
            return dyy[1860] ?? dyz(1860, 53391, 58);
        }

        public static String String1861()
        {
            return dyy[1861] ?? dyz(1861, 53449, 58);
        }

        public static String String1862()
        {
            return dyy[1862] ?? dyz(1862, 53507, 58);
        }

        public static String String1863()
        {
            return dyy[1863] ?? dyz(1863, 53565, 58);
        }

        public static String String1864()
        {
            return dyy[1864] ?? dyz(1864, 53623, 58);
        }

        public static String String1865()
        {
            return dyy[1865] ?? dyz(1865, 53681, 58);
        }

        public static String String1866()
        {
            return dyy[1866] ?? dyz(1866, 53739, 58);
        }

        public static String String1867()
        {
            return dyy[1867] ?? dyz(1867, 53797, 36);
        }

        public static String String1868()
        {
            return dyy[1868] ?? dyz(1868, 53833, 31);
        }

        public static String String1869()
        {
            return dyy[1869] ?? dyz(1869, 53864, 32);
        }

        public static String String1870()
        {
            return dyy[1870] ?? dyz(1870, 53896, 32);
        }

        public static String String1871()
        {
            return dyy[1871] ?? dyz(1871, 53928, 39);
        }

        public static String String1872()
        {
            return dyy[1872] ?? dyz(1872, 53967, 41);
        }

        public static String String1873()
        {
            return dyy[1873] ?? dyz(1873, 54008, 19);
        }

        public static String String1874()
        {
            return dyy[1874] ?? dyz(1874, 54027, 27);
        }

        public static String String1875()
        {
            return dyy[1875] ?? dyz(1875, 54054, 24);
        }

        public static String String1876()
        {
            return dyy[1876] ?? dyz(1876, 54078, 18);
        }

        public static String String1877()
        {
            return dyy[1877] ?? dyz(1877, 54096, 82);
        }

        public static String String1878()
        {
            return dyy[1878] ?? dyz(1878, 54178, 84);
        }

        public static String String1879()
        {
            return dyy[1879] ?? dyz(1879, 54262, 30);
        }

        public static String String1880()
        {
            return dyy[1880] ?? dyz(1880, 54292, 16);
        }

        public static String String1881()
        {
            return dyy[1881] ?? dyz(1881, 54308, 16);
        }

        public static String String1882()
        {
            return dyy[1882] ?? dyz(1882, 54324, 64);
        }

        public static String String1883()
        {
            return dyy[1883] ?? dyz(1883, 54388, 62);
        }

        public static String String1884()
        {
            return dyy[1884] ?? dyz(1884, 54450, 68);
        }

        public static String String1885()
        {
            return dyy[1885] ?? dyz(1885, 54518, 61);
        }

        public static String String1886()
        {
            return dyy[1886] ?? dyz(1886, 54579, 62);
        }

        public static String String1887()
        {
            return dyy[1887] ?? dyz(1887, 54641, 62);
        }

        public static String String1888()
        {
            return dyy[1888] ?? dyz(1888, 54703, 62);
        }

        public static String String1889()
        {
            return dyy[1889] ?? dyz(1889, 54765, 62);
        }

        public static String String1890()
        {
            // The same holds in the run of 62s from String1886 to String1899. String1890 uses 61,
            // so 54827 + 61 = 54888 is the start for String1891.
            return dyy[1890] ?? dyz(1890, 54827, 61);
        }

        public static String String1891()
        {
            return dyy[1891] ?? dyz(1891, 54888, 62);
        }

        public static String String1892()
        {
            return dyy[1892] ?? dyz(1892, 54950, 62);
        }

        public static String String1893()
        {
            return dyy[1893] ?? dyz(1893, 55012, 62);
        }

        public static String String1894()
        {
            return dyy[1894] ?? dyz(1894, 55074, 62);
        }

        public static String String1895()
        {
            return dyy[1895] ?? dyz(1895, 55136, 62);
        }

        public static String String1896()
        {
            return dyy[1896] ?? dyz(1896, 55198, 62);
        }

        public static String String1897()
        {
            return dyy[1897] ?? dyz(1897, 55260, 62);
        }

        public static String String1898()
        {
            return dyy[1898] ?? dyz(1898, 55322, 62);
        }

        public static String String1899()
        {
            return dyy[1899] ?? dyz(1899, 55384, 62);
        }

        public static String String1900()
        {
            // 55446 + 67 = 55513, the start for String1901. The 62-length run ends at String1899,
            // since 55384 + 62 = 55446.
            return dyy[1900] ?? dyz(1900, 55446, 67);
        }

        public static String String1901()
        {
            return dyy[1901] ?? dyz(1901, 55513, 17);
        }

        public static String String1902()
        {
            return dyy[1902] ?? dyz(1902, 55530, 10);
        }

        public static String String1903()
        {
            return dyy[1903] ?? dyz(1903, 55540, 9);
        }

        public static String String1904()
        {
            return dyy[1904] ?? dyz(1904, 55549, 25);
        }

        public static String String1905()
        {
            // This is the last accessor in the block, and 55574 + 21 = 55595 is the first offset
            // past its range. An accessor placed right after String1905 would have to start at
            // 55595 to keep the run unbroken.
            return dyy[1905] ?? dyz(1905, 55574, 21);
        }

    }
}

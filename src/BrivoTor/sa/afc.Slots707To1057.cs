namespace sa;

internal partial class afc
{
	/// <summary>
	/// Each accessor reads slot N of dyy and returns it when it is non-null. Otherwise it calls dyz
	/// with the same N, a start offset and a length. Keep the first argument equal to the slot read
	/// so both refer to the same entry.
	/// </summary>
	public static string gp()
	{
		// Slot 707 starts at offset 22375 and spans 29 units, so it ends at 22404. That is exactly
		// where slot 708 begins. Entries are laid out back to back in slot order.
		return dyy[707] ?? dyz(707, 22375, 29);
	}

	public static string gQ()
	{
		// A length of 1 is valid; the next start only moves on by one (22404 + 1 = 22405). If an
		// entry is inserted or resized here, every later start offset must shift by the same
		// amount.
		return dyy[708] ?? dyz(708, 22404, 1);
	}

	public static string gq()
	{
		return dyy[709] ?? dyz(709, 22405, 11);
	}

	public static string gR()
	{
		return dyy[710] ?? dyz(710, 22416, 13);
	}

	public static string gr()
	{
		return dyy[711] ?? dyz(711, 22429, 18);
	}

	public static string gS()
	{
		return dyy[712] ?? dyz(712, 22447, 12);
	}

	public static string gs()
	{
		return dyy[713] ?? dyz(713, 22459, 7);
	}

	public static string gT()
	{
		return dyy[714] ?? dyz(714, 22466, 31);
	}

	public static string gt()
	{
		return dyy[715] ?? dyz(715, 22497, 10);
	}

	public static string gU()
	{
		return dyy[716] ?? dyz(716, 22507, 34);
	}

	public static string gu()
	{
		return dyy[717] ?? dyz(717, 22541, 8);
	}

	public static string gV()
	{
		return dyy[718] ?? dyz(718, 22549, 42);
	}

	public static string gv()
	{
		return dyy[719] ?? dyz(719, 22591, 52);
	}

	public static string gW()
	{
		return dyy[720] ?? dyz(720, 22643, 12);
	}

	public static string gw()
	{
		return dyy[721] ?? dyz(721, 22655, 29);
	}

	public static string gX()
	{
		return dyy[722] ?? dyz(722, 22684, 5);
	}

	/// <summary>
	/// This is another one-unit step in the chain: 22689 + 2 = 22691 for the next slot. A wrong
	/// length here would make each later entry read from a misplaced start.
	/// </summary>
	public static string gx()
	{
		return dyy[723] ?? dyz(723, 22689, 2);
	}

	public static string gY()
	{
		return dyy[724] ?? dyz(724, 22691, 6);
	}

	public static string gy()
	{
		return dyy[725] ?? dyz(725, 22697, 5);
	}

	public static string gZ()
	{
		return dyy[726] ?? dyz(726, 22702, 4);
	}

	public static string gz()
	{
		return dyy[727] ?? dyz(727, 22706, 28);
	}

	public static string HA()
	{
		return dyy[728] ?? dyz(728, 22734, 17);
	}

	public static string Ha()
	{
		return dyy[729] ?? dyz(729, 22751, 12);
	}

	public static string HB()
	{
		return dyy[730] ?? dyz(730, 22763, 25);
	}

	public static string Hb()
	{
		return dyy[731] ?? dyz(731, 22788, 19);
	}

	public static string HC()
	{
		return dyy[732] ?? dyz(732, 22807, 17);
	}

	public static string Hc()
	{
		return dyy[733] ?? dyz(733, 22824, 11);
	}

	public static string HD()
	{
		return dyy[734] ?? dyz(734, 22835, 4);
	}

	public static string Hd()
	{
		return dyy[735] ?? dyz(735, 22839, 5);
	}

	public static string HE()
	{
		return dyy[736] ?? dyz(736, 22844, 33);
	}

	public static string He()
	{
		return dyy[737] ?? dyz(737, 22877, 20);
	}

	public static string HF()
	{
		return dyy[738] ?? dyz(738, 22897, 23);
	}

	public static string Hf()
	{
		return dyy[739] ?? dyz(739, 22920, 40);
	}

	public static string HG()
	{
		return dyy[740] ?? dyz(740, 22960, 27);
	}

	public static string Hg()
	{
		return dyy[741] ?? dyz(741, 22987, 33);
	}

	public static string HH()
	{
		return dyy[742] ?? dyz(742, 23020, 28);
	}

	public static string Hh()
	{
		return dyy[743] ?? dyz(743, 23048, 3);
	}

	public static string HI()
	{
		return dyy[744] ?? dyz(744, 23051, 21);
	}

	public static string Hi()
	{
		return dyy[745] ?? dyz(745, 23072, 9);
	}

	public static string HJ()
	{
		return dyy[746] ?? dyz(746, 23081, 10);
	}

	public static string Hj()
	{
		return dyy[747] ?? dyz(747, 23091, 19);
	}

	public static string HK()
	{
		return dyy[748] ?? dyz(748, 23110, 35);
	}

	public static string Hk()
	{
		return dyy[749] ?? dyz(749, 23145, 24);
	}

	public static string HL()
	{
		return dyy[750] ?? dyz(750, 23169, 59);
	}

	public static string Hl()
	{
		return dyy[751] ?? dyz(751, 23228, 21);
	}

	public static string HM()
	{
		return dyy[752] ?? dyz(752, 23249, 3);
	}

	public static string Hm()
	{
		return dyy[753] ?? dyz(753, 23252, 3);
	}

	public static string HN()
	{
		return dyy[754] ?? dyz(754, 23255, 17);
	}

	public static string Hn()
	{
		return dyy[755] ?? dyz(755, 23272, 3);
	}

	public static string HO()
	{
		return dyy[756] ?? dyz(756, 23275, 13);
	}

	public static string Ho()
	{
		return dyy[757] ?? dyz(757, 23288, 8);
	}

	public static string HP()
	{
		return dyy[758] ?? dyz(758, 23296, 7);
	}

	public static string Hp()
	{
		return dyy[759] ?? dyz(759, 23303, 30);
	}

	/// <summary>
	/// Longer entries follow the same rule. 23333 + 91 = 23424, which is the start used by slot
	/// 761.
	/// </summary>
	public static string HQ()
	{
		return dyy[760] ?? dyz(760, 23333, 91);
	}

	public static string Hq()
	{
		return dyy[761] ?? dyz(761, 23424, 118);
	}

	public static string HR()
	{
		return dyy[762] ?? dyz(762, 23542, 112);
	}

	public static string Hr()
	{
		return dyy[763] ?? dyz(763, 23654, 108);
	}

	public static string HS()
	{
		return dyy[764] ?? dyz(764, 23762, 92);
	}

	public static string Hs()
	{
		return dyy[765] ?? dyz(765, 23854, 117);
	}

	public static string HT()
	{
		return dyy[766] ?? dyz(766, 23971, 73);
	}

	public static string Ht()
	{
		return dyy[767] ?? dyz(767, 24044, 67);
	}

	/// <summary>
	/// Slot 768 spans 205 units (24111 + 205 = 24316), and slot 769 starts at 24316. Large entries
	/// do not break the contiguous layout.
	/// </summary>
	public static string HU()
	{
		return dyy[768] ?? dyz(768, 24111, 205);
	}

	public static string Hu()
	{
		return dyy[769] ?? dyz(769, 24316, 197);
	}

	public static string HV()
	{
		return dyy[770] ?? dyz(770, 24513, 93);
	}

	public static string Hv()
	{
		return dyy[771] ?? dyz(771, 24606, 94);
	}

	public static string HW()
	{
		return dyy[772] ?? dyz(772, 24700, 57);
	}

	public static string Hw()
	{
		return dyy[773] ?? dyz(773, 24757, 19);
	}

	public static string HX()
	{
		return dyy[774] ?? dyz(774, 24776, 16);
	}

	public static string Hx()
	{
		return dyy[775] ?? dyz(775, 24792, 11);
	}

	public static string HY()
	{
		return dyy[776] ?? dyz(776, 24803, 3);
	}

	public static string Hy()
	{
		return dyy[777] ?? dyz(777, 24806, 3);
	}

	public static string HZ()
	{
		return dyy[778] ?? dyz(778, 24809, 23);
	}

	public static string Hz()
	{
		return dyy[779] ?? dyz(779, 24832, 3);
	}

	public static string hA()
	{
		return dyy[780] ?? dyz(780, 24835, 19);
	}

	public static string ha()
	{
		return dyy[781] ?? dyz(781, 24854, 25);
	}

	public static string hB()
	{
		return dyy[782] ?? dyz(782, 24879, 30);
	}

	public static string hb()
	{
		return dyy[783] ?? dyz(783, 24909, 24);
	}

	public static string hC()
	{
		return dyy[784] ?? dyz(784, 24933, 11);
	}

	public static string hc()
	{
		return dyy[785] ?? dyz(785, 24944, 7);
	}

	public static string hD()
	{
		return dyy[786] ?? dyz(786, 24951, 11);
	}

	public static string hd()
	{
		return dyy[787] ?? dyz(787, 24962, 13);
	}

	public static string hE()
	{
		return dyy[788] ?? dyz(788, 24975, 12);
	}

	public static string he()
	{
		return dyy[789] ?? dyz(789, 24987, 3);
	}

	public static string hF()
	{
		return dyy[790] ?? dyz(790, 24990, 8);
	}

	public static string hf()
	{
		return dyy[791] ?? dyz(791, 24998, 8);
	}

	public static string hG()
	{
		return dyy[792] ?? dyz(792, 25006, 27);
	}

	public static string hg()
	{
		return dyy[793] ?? dyz(793, 25033, 28);
	}

	public static string hH()
	{
		return dyy[794] ?? dyz(794, 25061, 31);
	}

	public static string hh()
	{
		return dyy[795] ?? dyz(795, 25092, 19);
	}

	public static string hI()
	{
		return dyy[796] ?? dyz(796, 25111, 11);
	}

	public static string hi()
	{
		return dyy[797] ?? dyz(797, 25122, 22);
	}

	public static string hJ()
	{
		return dyy[798] ?? dyz(798, 25144, 3);
	}

	public static string hj()
	{
		return dyy[799] ?? dyz(799, 25147, 19);
	}

	/// <summary>
	/// The longest span in this range is 214 units. It ends at 25166 + 214 = 25380, which is where
	/// slot 801 starts.
	/// </summary>
	public static string hK()
	{
		return dyy[800] ?? dyz(800, 25166, 214);
	}

	public static string hk()
	{
		return dyy[801] ?? dyz(801, 25380, 3);
	}

	public static string hL()
	{
		return dyy[802] ?? dyz(802, 25383, 26);
	}

	public static string hl()
	{
		return dyy[803] ?? dyz(803, 25409, 17);
	}

	public static string hM()
	{
		return dyy[804] ?? dyz(804, 25426, 5);
	}

	public static string hm()
	{
		return dyy[805] ?? dyz(805, 25431, 13);
	}

	public static string hN()
	{
		return dyy[806] ?? dyz(806, 25444, 13);
	}

	public static string hn()
	{
		return dyy[807] ?? dyz(807, 25457, 20);
	}

	public static string hO()
	{
		return dyy[808] ?? dyz(808, 25477, 6);
	}

	public static string ho()
	{
		return dyy[809] ?? dyz(809, 25483, 29);
	}

	public static string hP()
	{
		return dyy[810] ?? dyz(810, 25512, 18);
	}

	public static string hp()
	{
		return dyy[811] ?? dyz(811, 25530, 35);
	}

	public static string hQ()
	{
		return dyy[812] ?? dyz(812, 25565, 37);
	}

	public static string hq()
	{
		return dyy[813] ?? dyz(813, 25602, 27);
	}

	public static string hR()
	{
		return dyy[814] ?? dyz(814, 25629, 28);
	}

	public static string hr()
	{
		return dyy[815] ?? dyz(815, 25657, 11);
	}

	public static string hS()
	{
		return dyy[816] ?? dyz(816, 25668, 8);
	}

	public static string hs()
	{
		return dyy[817] ?? dyz(817, 25676, 42);
	}

	public static string hT()
	{
		return dyy[818] ?? dyz(818, 25718, 42);
	}

	public static string ht()
	{
		return dyy[819] ?? dyz(819, 25760, 42);
	}

	public static string hU()
	{
		return dyy[820] ?? dyz(820, 25802, 46);
	}

	public static string hu()
	{
		return dyy[821] ?? dyz(821, 25848, 9);
	}

	public static string hV()
	{
		return dyy[822] ?? dyz(822, 25857, 7);
	}

	public static string hv()
	{
		return dyy[823] ?? dyz(823, 25864, 10);
	}

	public static string hW()
	{
		return dyy[824] ?? dyz(824, 25874, 17);
	}

	public static string hw()
	{
		return dyy[825] ?? dyz(825, 25891, 12);
	}

	public static string hX()
	{
		return dyy[826] ?? dyz(826, 25903, 1);
	}

	public static string hx()
	{
		return dyy[827] ?? dyz(827, 25904, 6);
	}

	public static string hY()
	{
		return dyy[828] ?? dyz(828, 25910, 21);
	}

	public static string hy()
	{
		return dyy[829] ?? dyz(829, 25931, 23);
	}

	public static string hZ()
	{
		return dyy[830] ?? dyz(830, 25954, 40);
	}

	public static string hz()
	{
		return dyy[831] ?? dyz(831, 25994, 78);
	}

	public static string IA()
	{
		return dyy[832] ?? dyz(832, 26072, 45);
	}

	public static string Ia()
	{
		return dyy[833] ?? dyz(833, 26117, 17);
	}

	public static string IB()
	{
		return dyy[834] ?? dyz(834, 26134, 8);
	}

	public static string Ib()
	{
		return dyy[835] ?? dyz(835, 26142, 143);
	}

	public static string IC()
	{
		return dyy[836] ?? dyz(836, 26285, 111);
	}

	public static string Ic()
	{
		return dyy[837] ?? dyz(837, 26396, 108);
	}

	public static string ID()
	{
		return dyy[838] ?? dyz(838, 26504, 106);
	}

	public static string Id()
	{
		return dyy[839] ?? dyz(839, 26610, 108);
	}

	public static string IE()
	{
		return dyy[840] ?? dyz(840, 26718, 100);
	}

	public static string Ie()
	{
		return dyy[841] ?? dyz(841, 26818, 100);
	}

	public static string IF()
	{
		return dyy[842] ?? dyz(842, 26918, 106);
	}

	public static string If()
	{
		return dyy[843] ?? dyz(843, 27024, 64);
	}

	public static string IG()
	{
		return dyy[844] ?? dyz(844, 27088, 26);
	}

	public static string Ig()
	{
		return dyy[845] ?? dyz(845, 27114, 27);
	}

	public static string IH()
	{
		return dyy[846] ?? dyz(846, 27141, 12);
	}

	public static string Ih()
	{
		return dyy[847] ?? dyz(847, 27153, 17);
	}

	public static string II()
	{
		return dyy[848] ?? dyz(848, 27170, 15);
	}

	public static string Ii()
	{
		return dyy[849] ?? dyz(849, 27185, 20);
	}

	public static string IJ()
	{
		return dyy[850] ?? dyz(850, 27205, 18);
	}

	public static string Ij()
	{
		return dyy[851] ?? dyz(851, 27223, 3);
	}

	public static string IK()
	{
		return dyy[852] ?? dyz(852, 27226, 14);
	}

	public static string Ik()
	{
		return dyy[853] ?? dyz(853, 27240, 14);
	}

	public static string IL()
	{
		return dyy[854] ?? dyz(854, 27254, 17);
	}

	public static string Il()
	{
		return dyy[855] ?? dyz(855, 27271, 18);
	}

	public static string IM()
	{
		return dyy[856] ?? dyz(856, 27289, 3);
	}

	public static string Im()
	{
		return dyy[857] ?? dyz(857, 27292, 18);
	}

	public static string IN()
	{
		return dyy[858] ?? dyz(858, 27310, 119);
	}

	public static string In()
	{
		return dyy[859] ?? dyz(859, 27429, 15);
	}

	public static string IO()
	{
		return dyy[860] ?? dyz(860, 27444, 30);
	}

	public static string Io()
	{
		return dyy[861] ?? dyz(861, 27474, 70);
	}

	public static string IP()
	{
		return dyy[862] ?? dyz(862, 27544, 30);
	}

	public static string Ip()
	{
		return dyy[863] ?? dyz(863, 27574, 15);
	}

	public static string IQ()
	{
		return dyy[864] ?? dyz(864, 27589, 9);
	}

	public static string Iq()
	{
		return dyy[865] ?? dyz(865, 27598, 15);
	}

	public static string IR()
	{
		return dyy[866] ?? dyz(866, 27613, 14);
	}

	public static string Ir()
	{
		return dyy[867] ?? dyz(867, 27627, 17);
	}

	public static string IS()
	{
		return dyy[868] ?? dyz(868, 27644, 14);
	}

	public static string Is()
	{
		return dyy[869] ?? dyz(869, 27658, 25);
	}

	public static string IT()
	{
		return dyy[870] ?? dyz(870, 27683, 6);
	}

	public static string It()
	{
		return dyy[871] ?? dyz(871, 27689, 16);
	}

	public static string IU()
	{
		return dyy[872] ?? dyz(872, 27705, 18);
	}

	public static string Iu()
	{
		return dyy[873] ?? dyz(873, 27723, 36);
	}

	public static string IV()
	{
		return dyy[874] ?? dyz(874, 27759, 31);
	}

	public static string Iv()
	{
		return dyy[875] ?? dyz(875, 27790, 31);
	}

	public static string IW()
	{
		return dyy[876] ?? dyz(876, 27821, 32);
	}

	public static string Iw()
	{
		return dyy[877] ?? dyz(877, 27853, 37);
	}

	public static string IX()
	{
		return dyy[878] ?? dyz(878, 27890, 31);
	}

	public static string Ix()
	{
		return dyy[879] ?? dyz(879, 27921, 29);
	}

	public static string IY()
	{
		return dyy[880] ?? dyz(880, 27950, 26);
	}

	public static string Iy()
	{
		return dyy[881] ?? dyz(881, 27976, 28);
	}

	public static string IZ()
	{
		return dyy[882] ?? dyz(882, 28004, 23);
	}

	public static string Iz()
	{
		return dyy[883] ?? dyz(883, 28027, 21);
	}

	public static string iA()
	{
		return dyy[884] ?? dyz(884, 28048, 8);
	}

	public static string ia()
	{
		return dyy[885] ?? dyz(885, 28056, 8);
	}

	public static string iB()
	{
		return dyy[886] ?? dyz(886, 28064, 77);
	}

	public static string ib()
	{
		return dyy[887] ?? dyz(887, 28141, 89);
	}

	public static string iC()
	{
		return dyy[888] ?? dyz(888, 28230, 19);
	}

	public static string ic()
	{
		return dyy[889] ?? dyz(889, 28249, 25);
	}

	public static string iD()
	{
		return dyy[890] ?? dyz(890, 28274, 32);
	}

	public static string id()
	{
		return dyy[891] ?? dyz(891, 28306, 32);
	}

	public static string iE()
	{
		return dyy[892] ?? dyz(892, 28338, 51);
	}

	public static string ie()
	{
		return dyy[893] ?? dyz(893, 28389, 25);
	}

	public static string iF()
	{
		return dyy[894] ?? dyz(894, 28414, 86);
	}

	/// <summary>
	/// The method name is escaped with @ because if is a C# keyword. The accessor behaves exactly
	/// like the others.
	/// </summary>
	public static string @if()
	{
		return dyy[895] ?? dyz(895, 28500, 80);
	}

	public static string iG()
	{
		return dyy[896] ?? dyz(896, 28580, 34);
	}

	public static string ig()
	{
		return dyy[897] ?? dyz(897, 28614, 20);
	}

	public static string iH()
	{
		return dyy[898] ?? dyz(898, 28634, 21);
	}

	public static string ih()
	{
		return dyy[899] ?? dyz(899, 28655, 20);
	}

	public static string iI()
	{
		return dyy[900] ?? dyz(900, 28675, 21);
	}

	public static string ii()
	{
		return dyy[901] ?? dyz(901, 28696, 14);
	}

	public static string iJ()
	{
		return dyy[902] ?? dyz(902, 28710, 23);
	}

	public static string ij()
	{
		return dyy[903] ?? dyz(903, 28733, 29);
	}

	public static string iK()
	{
		return dyy[904] ?? dyz(904, 28762, 10);
	}

	public static string ik()
	{
		return dyy[905] ?? dyz(905, 28772, 14);
	}

	public static string iL()
	{
		return dyy[906] ?? dyz(906, 28786, 20);
	}

	public static string il()
	{
		return dyy[907] ?? dyz(907, 28806, 22);
	}

	public static string iM()
	{
		return dyy[908] ?? dyz(908, 28828, 33);
	}

	public static string im()
	{
		return dyy[909] ?? dyz(909, 28861, 11);
	}

	public static string iN()
	{
		return dyy[910] ?? dyz(910, 28872, 20);
	}

	/// <summary>
	/// The @ escape is needed here because in is a C# keyword.
	/// </summary>
	public static string @in()
	{
		return dyy[911] ?? dyz(911, 28892, 17);
	}

	public static string iO()
	{
		return dyy[912] ?? dyz(912, 28909, 29);
	}

	public static string io()
	{
		return dyy[913] ?? dyz(913, 28938, 16);
	}

	public static string iP()
	{
		return dyy[914] ?? dyz(914, 28954, 18);
	}

	public static string ip()
	{
		return dyy[915] ?? dyz(915, 28972, 16);
	}

	public static string iQ()
	{
		return dyy[916] ?? dyz(916, 28988, 17);
	}

	public static string iq()
	{
		return dyy[917] ?? dyz(917, 29005, 19);
	}

	public static string iR()
	{
		return dyy[918] ?? dyz(918, 29024, 13);
	}

	public static string ir()
	{
		return dyy[919] ?? dyz(919, 29037, 3);
	}

	public static string iS()
	{
		return dyy[920] ?? dyz(920, 29040, 3);
	}

	/// <summary>
	/// The @ escape is needed because is is a C# keyword. The slots from 919 to 923 each span 3
	/// units, from 29037 to 29052.
	/// </summary>
	public static string @is()
	{
		return dyy[921] ?? dyz(921, 29043, 3);
	}

	public static string iT()
	{
		return dyy[922] ?? dyz(922, 29046, 3);
	}

	public static string it()
	{
		return dyy[923] ?? dyz(923, 29049, 3);
	}

	/// <summary>
	/// This one-unit entry (29052 to 29053) sits between longer ones. Changing its length shifts
	/// the start of slot 925 and every slot after it.
	/// </summary>
	public static string iU()
	{
		return dyy[924] ?? dyz(924, 29052, 1);
	}

	public static string iu()
	{
		return dyy[925] ?? dyz(925, 29053, 13);
	}

	public static string iV()
	{
		return dyy[926] ?? dyz(926, 29066, 1);
	}

	public static string iv()
	{
		return dyy[927] ?? dyz(927, 29067, 29);
	}

	public static string iW()
	{
		return dyy[928] ?? dyz(928, 29096, 7);
	}

	public static string iw()
	{
		return dyy[929] ?? dyz(929, 29103, 11);
	}

	public static string iX()
	{
		return dyy[930] ?? dyz(930, 29114, 15);
	}

	public static string ix()
	{
		return dyy[931] ?? dyz(931, 29129, 18);
	}

	public static string iY()
	{
		return dyy[932] ?? dyz(932, 29147, 9);
	}

	public static string iy()
	{
		return dyy[933] ?? dyz(933, 29156, 27);
	}

	public static string iZ()
	{
		return dyy[934] ?? dyz(934, 29183, 13);
	}

	public static string iz()
	{
		return dyy[935] ?? dyz(935, 29196, 19);
	}

	public static string JA()
	{
		return dyy[936] ?? dyz(936, 29215, 2);
	}

	public static string Ja()
	{
		return dyy[937] ?? dyz(937, 29217, 6);
	}

	public static string JB()
	{
		return dyy[938] ?? dyz(938, 29223, 9);
	}

	public static string Jb()
	{
		return dyy[939] ?? dyz(939, 29232, 14);
	}

	public static string JC()
	{
		return dyy[940] ?? dyz(940, 29246, 15);
	}

	public static string Jc()
	{
		return dyy[941] ?? dyz(941, 29261, 15);
	}

	public static string JD()
	{
		return dyy[942] ?? dyz(942, 29276, 15);
	}

	public static string Jd()
	{
		return dyy[943] ?? dyz(943, 29291, 16);
	}

	public static string JE()
	{
		return dyy[944] ?? dyz(944, 29307, 15);
	}

	public static string Je()
	{
		return dyy[945] ?? dyz(945, 29322, 16);
	}

	public static string JF()
	{
		return dyy[946] ?? dyz(946, 29338, 15);
	}

	public static string Jf()
	{
		return dyy[947] ?? dyz(947, 29353, 13);
	}

	public static string JG()
	{
		return dyy[948] ?? dyz(948, 29366, 12);
	}

	public static string Jg()
	{
		return dyy[949] ?? dyz(949, 29378, 19);
	}

	public static string JH()
	{
		return dyy[950] ?? dyz(950, 29397, 15);
	}

	public static string Jh()
	{
		return dyy[951] ?? dyz(951, 29412, 14);
	}

	public static string JI()
	{
		return dyy[952] ?? dyz(952, 29426, 12);
	}

	public static string Ji()
	{
		return dyy[953] ?? dyz(953, 29438, 15);
	}

	public static string JJ()
	{
		return dyy[954] ?? dyz(954, 29453, 17);
	}

	public static string Jj()
	{
		return dyy[955] ?? dyz(955, 29470, 17);
	}

	public static string JK()
	{
		return dyy[956] ?? dyz(956, 29487, 25);
	}

	public static string Jk()
	{
		return dyy[957] ?? dyz(957, 29512, 17);
	}

	public static string JL()
	{
		return dyy[958] ?? dyz(958, 29529, 17);
	}

	public static string Jl()
	{
		return dyy[959] ?? dyz(959, 29546, 21);
	}

	public static string JM()
	{
		return dyy[960] ?? dyz(960, 29567, 14);
	}

	public static string Jm()
	{
		return dyy[961] ?? dyz(961, 29581, 19);
	}

	public static string JN()
	{
		return dyy[962] ?? dyz(962, 29600, 13);
	}

	public static string Jn()
	{
		return dyy[963] ?? dyz(963, 29613, 19);
	}

	public static string JO()
	{
		return dyy[964] ?? dyz(964, 29632, 23);
	}

	public static string Jo()
	{
		return dyy[965] ?? dyz(965, 29655, 16);
	}

	public static string JP()
	{
		return dyy[966] ?? dyz(966, 29671, 20);
	}

	public static string Jp()
	{
		return dyy[967] ?? dyz(967, 29691, 6);
	}

	public static string JQ()
	{
		return dyy[968] ?? dyz(968, 29697, 18);
	}

	public static string Jq()
	{
		return dyy[969] ?? dyz(969, 29715, 22);
	}

	public static string JR()
	{
		return dyy[970] ?? dyz(970, 29737, 8);
	}

	public static string Jr()
	{
		return dyy[971] ?? dyz(971, 29745, 9);
	}

	public static string JS()
	{
		return dyy[972] ?? dyz(972, 29754, 16);
	}

	public static string Js()
	{
		return dyy[973] ?? dyz(973, 29770, 15);
	}

	public static string JT()
	{
		return dyy[974] ?? dyz(974, 29785, 10);
	}

	public static string Jt()
	{
		return dyy[975] ?? dyz(975, 29795, 4);
	}

	public static string JU()
	{
		return dyy[976] ?? dyz(976, 29799, 9);
	}

	public static string Ju()
	{
		return dyy[977] ?? dyz(977, 29808, 28);
	}

	public static string JV()
	{
		return dyy[978] ?? dyz(978, 29836, 13);
	}

	public static string Jv()
	{
		return dyy[979] ?? dyz(979, 29849, 14);
	}

	public static string JW()
	{
		return dyy[980] ?? dyz(980, 29863, 9);
	}

	public static string Jw()
	{
		return dyy[981] ?? dyz(981, 29872, 17);
	}

	public static string JX()
	{
		return dyy[982] ?? dyz(982, 29889, 11);
	}

	public static string Jx()
	{
		return dyy[983] ?? dyz(983, 29900, 28);
	}

	public static string JY()
	{
		return dyy[984] ?? dyz(984, 29928, 25);
	}

	public static string Jy()
	{
		return dyy[985] ?? dyz(985, 29953, 37);
	}

	public static string JZ()
	{
		return dyy[986] ?? dyz(986, 29990, 20);
	}

	public static string Jz()
	{
		return dyy[987] ?? dyz(987, 30010, 11);
	}

	public static string jA()
	{
		return dyy[988] ?? dyz(988, 30021, 26);
	}

	public static string ja()
	{
		return dyy[989] ?? dyz(989, 30047, 17);
	}

	public static string jB()
	{
		return dyy[990] ?? dyz(990, 30064, 19);
	}

	public static string jb()
	{
		return dyy[991] ?? dyz(991, 30083, 57);
	}

	public static string jC()
	{
		return dyy[992] ?? dyz(992, 30140, 7);
	}

	public static string jc()
	{
		return dyy[993] ?? dyz(993, 30147, 16);
	}

	public static string jD()
	{
		return dyy[994] ?? dyz(994, 30163, 7);
	}

	public static string jd()
	{
		return dyy[995] ?? dyz(995, 30170, 16);
	}

	public static string jE()
	{
		return dyy[996] ?? dyz(996, 30186, 22);
	}

	public static string je()
	{
		return dyy[997] ?? dyz(997, 30208, 25);
	}

	public static string jF()
	{
		return dyy[998] ?? dyz(998, 30233, 16);
	}

	public static string jf()
	{
		return dyy[999] ?? dyz(999, 30249, 20);
	}

	/// <summary>
	/// Slot numbers keep counting past 999 without any change in form. The offset chain continues
	/// from 30249 + 20 = 30269.
	/// </summary>
	public static string jG()
	{
		return dyy[1000] ?? dyz(1000, 30269, 8);
	}

	public static string jg()
	{
		return dyy[1001] ?? dyz(1001, 30277, 13);
	}

	public static string jH()
	{
		return dyy[1002] ?? dyz(1002, 30290, 10);
	}

	public static string jh()
	{
		return dyy[1003] ?? dyz(1003, 30300, 16);
	}

	public static string jI()
	{
		return dyy[1004] ?? dyz(1004, 30316, 3);
	}

	public static string ji()
	{
		return dyy[1005] ?? dyz(1005, 30319, 15);
	}

	public static string jJ()
	{
		return dyy[1006] ?? dyz(1006, 30334, 104);
	}

	public static string jj()
	{
		return dyy[1007] ?? dyz(1007, 30438, 16);
	}

	public static string jK()
	{
		return dyy[1008] ?? dyz(1008, 30454, 13);
	}

	public static string jk()
	{
		return dyy[1009] ?? dyz(1009, 30467, 11);
	}

	public static string jL()
	{
		return dyy[1010] ?? dyz(1010, 30478, 17);
	}

	public static string jl()
	{
		return dyy[1011] ?? dyz(1011, 30495, 12);
	}

	public static string jM()
	{
		return dyy[1012] ?? dyz(1012, 30507, 14);
	}

	public static string jm()
	{
		return dyy[1013] ?? dyz(1013, 30521, 18);
	}

	public static string jN()
	{
		return dyy[1014] ?? dyz(1014, 30539, 22);
	}

	public static string jn()
	{
		return dyy[1015] ?? dyz(1015, 30561, 22);
	}

	public static string jO()
	{
		return dyy[1016] ?? dyz(1016, 30583, 25);
	}

	public static string jo()
	{
		return dyy[1017] ?? dyz(1017, 30608, 20);
	}

	public static string jP()
	{
		return dyy[1018] ?? dyz(1018, 30628, 26);
	}

	public static string jp()
	{
		return dyy[1019] ?? dyz(1019, 30654, 29);
	}

	public static string jQ()
	{
		return dyy[1020] ?? dyz(1020, 30683, 22);
	}

	public static string jq()
	{
		return dyy[1021] ?? dyz(1021, 30705, 22);
	}

	public static string jR()
	{
		return dyy[1022] ?? dyz(1022, 30727, 18);
	}

	/// <summary>
	/// This entry covers a single unit, 30745 to 30746. Slot 1024 then begins at 30746.
	/// </summary>
	public static string jr()
	{
		return dyy[1023] ?? dyz(1023, 30745, 1);
	}

	public static string jS()
	{
		return dyy[1024] ?? dyz(1024, 30746, 8);
	}

	public static string js()
	{
		return dyy[1025] ?? dyz(1025, 30754, 10);
	}

	public static string jT()
	{
		return dyy[1026] ?? dyz(1026, 30764, 13);
	}

	public static string jt()
	{
		return dyy[1027] ?? dyz(1027, 30777, 10);
	}

	public static string jU()
	{
		return dyy[1028] ?? dyz(1028, 30787, 10);
	}

	public static string ju()
	{
		return dyy[1029] ?? dyz(1029, 30797, 18);
	}

	public static string jV()
	{
		return dyy[1030] ?? dyz(1030, 30815, 60);
	}

	public static string jv()
	{
		return dyy[1031] ?? dyz(1031, 30875, 17);
	}

	public static string jW()
	{
		return dyy[1032] ?? dyz(1032, 30892, 10);
	}

	public static string jw()
	{
		return dyy[1033] ?? dyz(1033, 30902, 10);
	}

	public static string jX()
	{
		return dyy[1034] ?? dyz(1034, 30912, 13);
	}

	public static string jx()
	{
		return dyy[1035] ?? dyz(1035, 30925, 20);
	}

	public static string jY()
	{
		return dyy[1036] ?? dyz(1036, 30945, 15);
	}

	public static string jy()
	{
		return dyy[1037] ?? dyz(1037, 30960, 17);
	}

	public static string jZ()
	{
		return dyy[1038] ?? dyz(1038, 30977, 16);
	}

	public static string jz()
	{
		return dyy[1039] ?? dyz(1039, 30993, 16);
	}

	public static string KA()
	{
		return dyy[1040] ?? dyz(1040, 31009, 15);
	}

	public static string Ka()
	{
		return dyy[1041] ?? dyz(1041, 31024, 5);
	}

	public static string KB()
	{
		return dyy[1042] ?? dyz(1042, 31029, 8);
	}

	public static string Kb()
	{
		return dyy[1043] ?? dyz(1043, 31037, 9);
	}

	public static string KC()
	{
		return dyy[1044] ?? dyz(1044, 31046, 21);
	}

	public static string Kc()
	{
		return dyy[1045] ?? dyz(1045, 31067, 18);
	}

	public static string KD()
	{
		return dyy[1046] ?? dyz(1046, 31085, 25);
	}

	public static string Kd()
	{
		return dyy[1047] ?? dyz(1047, 31110, 72);
	}

	public static string KE()
	{
		return dyy[1048] ?? dyz(1048, 31182, 35);
	}

	public static string Ke()
	{
		return dyy[1049] ?? dyz(1049, 31217, 34);
	}

	public static string KF()
	{
		return dyy[1050] ?? dyz(1050, 31251, 68);
	}

	public static string Kf()
	{
		return dyy[1051] ?? dyz(1051, 31319, 69);
	}

	public static string KG()
	{
		return dyy[1052] ?? dyz(1052, 31388, 69);
	}

	public static string Kg()
	{
		return dyy[1053] ?? dyz(1053, 31457, 25);
	}

	public static string KH()
	{
		return dyy[1054] ?? dyz(1054, 31482, 56);
	}

	public static string Kh()
	{
		return dyy[1055] ?? dyz(1055, 31538, 42);
	}

	public static string KI()
	{
		return dyy[1056] ?? dyz(1056, 31580, 25);
	}

	/// <summary>
	/// Slot 1057 is the last slot in this range. It ends at 31605 + 84 = 31689, so any entry placed
	/// after it should start there. The ?? operator treats only null as "not yet cached", so a
	/// cached empty string is returned as is.
	/// </summary>
	public static string Ki()
	{
		return dyy[1057] ?? dyz(1057, 31605, 84);
	}
}

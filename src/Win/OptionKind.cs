/*
 * Eight values, numbered zero through seven in declaration order.
 */
namespace C1.Win
{
	internal enum OptionKind
	{
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
        Sixth = 5,
        Seventh = 6,
        Eighth = 7
	}
}

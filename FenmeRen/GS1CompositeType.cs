/*
 * Defines thirteen GS1 symbol kinds with explicit integer values 0 through 12, so each name keeps
 * a fixed number.
 */
using System.Data.OleDb;


namespace FenmeRen
{
	public enum GS1CompositeType
	{
		GS1Omnidirectional= 0,
		  GS1Truncated= 1,
		  GS1Stacked= 2,
		  GS1StackedOmnidirectional= 3,
		  GS1Limited= 4,
		  GS1Expanded= 5,
		  GS1ExpandedStacked= 6,
		  GS1UpcA= 7,
		  GS1UpcE= 8,
		  GS1Ean13= 9,
		  GS1Ean8= 10,
		  GS1128CCA= 11,
		  GS1128CCC= 12
	}
}

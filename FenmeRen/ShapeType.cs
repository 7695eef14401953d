/*
 * Lists five shape kinds, a diamond and four triangle directions, numbered 0 to 4.
 */
using System.Xml.Serialization;
namespace FenmeRen
{
	public enum ShapeType
	{
		Diamond, 
		TriangleUp,
		TriangleDown,
		TriangleLeft,
		TriangleRight
	}
}

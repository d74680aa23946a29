/*
 * Puts a long and a double at the same offset, so both read the same 64 bits.
 */
using System.Runtime.InteropServices;

namespace ClientUpdate
{
	/// <summary>Explicit offset "value" structure.</summary>
	[StructLayout( LayoutKind.Explicit )]
	internal struct FloatBits
	{
		[FieldOffset( 0 )]
		public long RawBits;
		
		[FieldOffset( 0 )]
		public double AsDouble;
	}
}

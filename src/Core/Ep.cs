using System;

namespace Core {

	/// <summary>
	/// Base of the game's own exceptions (e.g. the string table's workbook errors).
	/// </summary>
	public class Ep : Exception {

		public Ep(string message) : base(message) {
		}
	}
}

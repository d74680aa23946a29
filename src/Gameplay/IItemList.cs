/*
 * Operations on a labelled item list, each taking a batch of item names as a string array.
 */
namespace Gameplay
{
	public interface IItemList
	{
		string Label();

		void AddItems( string[] items );

		void RemoveItems( string[] items );

		void SetItems( string[] items );

		void ClearItems( string[] items );

		void FilterItems( string[] items );

		bool ContainsAll( string[] items );

		void SortItems( string[] items );
	}
}

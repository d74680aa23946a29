/*
 * A game controller contract covering its lifecycle, an attached item list, lookups and naming.
 */
namespace Gameplay
{
	public interface IGameController
	{
		void Start();

		void Stop();

		void Reset();

		void Attach( IItemList list );

		string Lookup( string key );

		void Select( string name );

		void Rename( string oldName, string newName );

		void Pause();
	}
}

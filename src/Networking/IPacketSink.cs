/*
 * Packet endpoint that can both receive and send a packet.
 */
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
namespace Networking
{
	public interface IPacketSink
	{
		void Receive( Packet hoops );

		void Send( Packet hoops );

	}
}

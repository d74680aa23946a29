using Core;
using UnityEngine;

namespace App2
{
    /**
     * Receives the messages native plugins send to the root object and hands them to the states as root events.
     */
    public class MessageForwarder : MonoBehaviour
    {
        public void ForwardMessage( string message )
        {
            ControlNode.RaiseRootEvent( message, true );
        }
    }
}

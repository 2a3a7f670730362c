/*
 * Declares a server type whose constructor, Listen and Close do nothing.
 */
namespace SharpLib
{
    public class SocketServer
    {
        public SocketServer()
        {

        }

        public void Listen(int port)
        {
        }

        public void Close()
        {
        }
    }
}

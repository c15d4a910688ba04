using System.Net.Sockets;

namespace GlobalTypes
{
}

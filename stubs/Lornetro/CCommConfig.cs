// Stand-in for the outside class com.lornetro.x3.comm.util.CCommConfig, which can't be had:
// it only gives the protocol version that CommCST reads, a value of our own.
namespace com.lornetro.x3.comm.util
{
    public static class CCommConfig
    {
        public const string PROTOCOL_CURENT_VERSION = "1";
    }
}

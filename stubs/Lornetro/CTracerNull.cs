// Stand-in for the outside class com.lornetro.tracecli.CTracerNull, which can't be had:
// the tracer that writes nothing, given to the outside classes that want a tracer.
namespace com.lornetro.tracecli
{
    public sealed class CTracerNull
    {
        private static readonly CTracerNull _instance = new CTracerNull();

        private CTracerNull()
        {
        }

        /// <summary>
        /// The single tracer that writes nothing.
        /// </summary>
        public static CTracerNull getInstance()
        {
            return _instance;
        }
    }
}

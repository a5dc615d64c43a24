// Stand-in for the outside class com.lornetro.x3.comm.client.lornetro.CSplashInfos, which can't be had:
// the outside class decodes a licence serial file. This stand-in decodes nothing: it refuses every
// serial file, so the licence check stays in force and the caller's own failure path runs.
using System;
using com.lornetro.tracecli;

namespace com.lornetro.x3.comm.client.lornetro
{
    public class CSplashInfos
    {
        /// <summary>
        /// Refuses the serial file: it can't be decoded without the outside library.
        /// </summary>
        public CSplashInfos(CTracerNull pTracer, bool pbCheck, byte[] pSerial)
        {
            throw new NotSupportedException("The licence serial file can't be decoded: the outside licence library is not available.");
        }

        /// <summary>
        /// Customer number held in the serial file (never reached: the constructor refuses).
        /// </summary>
        public string getClientNum()
        {
            throw new NotSupportedException("The licence serial file can't be decoded: the outside licence library is not available.");
        }
    }
}

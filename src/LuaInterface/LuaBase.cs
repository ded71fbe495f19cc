/*
 * Declares interop shapes for a Lua native state: callback delegates that receive the raw state
 * pointer, a chunk-reader signature, and a debug record laid out for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr luaState);


    /// <summary>
    /// The reader returns chunk text and reports its length through size.
    /// </summary>
    public delegate string LuaChunkReader(IntPtr luaState, ref ReaderInfo data, ref uint size);

    public delegate int LuaFunctionCallback(IntPtr luaState);
    public struct ReaderInfo
    {
        public string chunkData;
        public bool finished;
    }

    public struct lua_Debug
    {
        public int iEvent;
        public IntPtr name;
        public IntPtr namewhat;
        public IntPtr what;
        public IntPtr source;
        public int currentline;
        public int linedefined;
        public int lastlinedefined;
        public char nups;
        public char nparams;
        public char isvararg;
        public char istailcall;
        /// <summary>
        /// Marshalled inline as exactly 60 chars rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public char[] short_src;
        public IntPtr pci;
    }

}

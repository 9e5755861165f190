/*
 * Resolves one exported symbol's address by opening the library, looking the symbol up and closing
 * it again, and returns the address tagged with the symbol's name.
 */
using System;

internal static class NativeSymbolLoader
{
    static public LibraryHandle LoadSymbol(String libUri, String symName)
    {
        IntPtr foundation = NativeLibraryApi.OpenLibrary(libUri, 0);
            
        if (foundation == IntPtr.Zero) throw new Exception("Unable to open library: " + libUri);

        IntPtr symAddress;
        try
        {
            symAddress = NativeLibraryApi.LookupSymbol(foundation, symName);
        }
        finally
        {
            // The library is closed even if the lookup throws; the returned address is kept after
            // closing.
            NativeLibraryApi.CloseLibrary(foundation);
        }
        return new LibraryHandle(symAddress, symName);
    }
}

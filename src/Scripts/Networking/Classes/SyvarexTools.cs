/*
 * Converts string arrays to and from arrays of a Netcode-serializable char-array struct, so they
 * can pass through RPCs. There is one struct per string, in the same order.
 */
using Unity.Netcode;

public static class SyvarexTools
{
    // A string sent as a char array, since RPCs can't take string arrays
    public struct CharStringArray : INetworkSerializable
    {
        public char[] chars;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref chars);
        }
    }

    public static CharStringArray[] StringArrayToCharArray(string[] strings)
    {
        CharStringArray[] result = new CharStringArray[strings.Length];
        for (int i = 0; i < strings.Length; i++)
        {
            result[i].chars = strings[i].ToCharArray();
        }
        return result;
    }

    public static string[] CharArrayToStringArray(CharStringArray[] charArrays)
    {
        string[] result = new string[charArrays.Length];
        for (int i = 0; i < charArrays.Length; i++)
        {
            // new string gives an empty string for a null char array, so an entry whose chars were
            // never set comes back empty, not null.
            result[i] = new string(charArrays[i].chars);
        }
        return result;
    }
}

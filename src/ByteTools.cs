using System;
using System.Text;

public static class ByteTools
{
    /// <summary>
    /// count bytes of arr, starting at offset, as lower-case hex (two digits a byte).
    /// </summary>
    public static string ByteArr2HexStr(byte[] arr, int offset, int count)
    {
        StringBuilder sb = new StringBuilder(count * 2);
        for (int i = offset; i < offset + count; i++)
            sb.Append(arr[i].ToString("x2"));
        return sb.ToString();
    }

    public static byte[] HexStr2ByteArr(string hex)
    {
        return HexStr2ByteArr(hex, 0);
    }

    /// <summary>
    /// The bytes of hex, followed by extraZeroBytes zero bytes.
    /// </summary>
    public static byte[] HexStr2ByteArr(string hex, int extraZeroBytes)
    {
        byte[] res = new byte[hex.Length / 2 + extraZeroBytes];
        for (int i = 0; i < hex.Length / 2; i++)
            res[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        return res;
    }

    /// <summary>
    /// The client-side checksum check of an online licence code: a is whether the code passes,
    /// b the code to send to the server. Nothing in the program fixes the checksum's algorithm,
    /// so no code passes here; the server decides on none.
    /// </summary>
    public static (bool a, string b) VerifyOnlineLicenseCodeChecksum(string code)
    {
        return (false, null);
    }
}

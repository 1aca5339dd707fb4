// Stand-in for the game server's proof-of-work: makes challenges the client's ObdaRo.ProofOfWork solves, and checks the answers.
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

public class Challenge
{
    private static readonly int[] SmallPrimes = { 101, 103, 107, 109, 113, 127, 131, 137, 139, 149, 151, 157, 163, 167, 173, 179, 181, 191, 193, 197, 199 };
    private readonly int logBase, logModulus = 10007, logValue, product;
    private readonly byte[] sha256Prefix, sha1Prefix, md5Prefix;
    private const int HashZeroBits = 8;

    public Challenge(Random random)
    {
        logBase = random.Next(2, 60);
        logValue = (int)BigInteger.ModPow(logBase, random.Next(3, 30), logModulus);
        product = SmallPrimes[random.Next(SmallPrimes.Length)] * SmallPrimes[random.Next(SmallPrimes.Length)];
        sha256Prefix = RandomBytes(random);
        sha1Prefix = RandomBytes(random);
        md5Prefix = RandomBytes(random);
    }

    private static byte[] RandomBytes(Random random)
    {
        var bytes = new byte[12];
        random.NextBytes(bytes);
        return bytes;
    }

    private static JsonObject HashSection(byte[] prefix) => new JsonObject
    {
        ["ns"] = new JsonArray(HashZeroBits),
        ["Prefixes"] = new JsonArray(Convert.ToHexStringLower(prefix)),
    };

    /// <summary>All six sections: the client's answer exporter walks every one of them.</summary>
    public JsonObject ToJson() => new JsonObject
    {
        ["DiscreteLog"] = new JsonObject { ["bs"] = new JsonArray(logBase), ["ms"] = new JsonArray(logModulus), ["vs"] = new JsonArray(logValue) },
        ["sha256"] = HashSection(sha256Prefix),
        ["sha1"] = HashSection(sha1Prefix),
        ["md5"] = HashSection(md5Prefix),
        ["ripemd160"] = new JsonObject { ["ns"] = new JsonArray(), ["Prefixes"] = new JsonArray() },
        ["Primes"] = new JsonArray(product),
    };

    public bool IsAnsweredBy(JsonNode answer)
    {
        try
        {
            var x = BigInteger.Parse((string)answer["DiscreteLog"][0]);
            if (x < 1 || BigInteger.ModPow(logBase, x, logModulus) != logValue)
                return false;
            if (!HashOk(SHA256.HashData, sha256Prefix, answer["sha256"]) || !HashOk(SHA1.HashData, sha1Prefix, answer["sha1"]) || !HashOk(MD5.HashData, md5Prefix, answer["md5"]))
                return false;
            var factors = answer["Primes"][0].AsArray().Select(f => long.Parse((string)f)).ToList();
            return factors.Count > 0 && factors.All(IsPrime) && factors.Aggregate(1L, (a, b) => a * b) == product;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool HashOk(Func<byte[], byte[]> hash, byte[] prefix, JsonNode answers)
    {
        byte[] digest = hash(prefix.Concat(Convert.FromHexString((string)answers[0])).ToArray());
        return digest[0] == 0;
    }

    private static bool IsPrime(long n)
    {
        if (n < 2)
            return false;
        for (long d = 2; d * d <= n; d++)
            if (n % d == 0)
                return false;
        return true;
    }
}

/*
 * Solves a challenge held in JsonData: each section present (DiscreteLog, one per hash name,
 * Primes) is worked element by element, and its answers are stored as strings in a
 * ProofOfWorkResponseHelper, which a registered LitJson exporter writes out under the same section
 * names. The search runs as a Unity coroutine; one counter shared by all sections makes it yield
 * every 2046 steps so the work spreads over frames. The callback receives the helper only after
 * every present section is solved.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace ObdaRo {
	public static class ProofOfWork {
		private static readonly ScottGarland.BigInteger BI_1 = new ScottGarland.BigInteger(1);
		private static readonly ScottGarland.BigInteger BI_2 = new ScottGarland.BigInteger(2);
		private static readonly ScottGarland.BigInteger BI_3 = new ScottGarland.BigInteger(3);
		private static readonly ScottGarland.BigInteger BI_5 = new ScottGarland.BigInteger(5);
		private static readonly ScottGarland.BigInteger BI_7 = new ScottGarland.BigInteger(7);
		private static readonly ScottGarland.BigInteger BI_11 = new ScottGarland.BigInteger(11);
		private static readonly ScottGarland.BigInteger BI_13 = new ScottGarland.BigInteger(13);
		private static readonly ScottGarland.BigInteger BI_17 = new ScottGarland.BigInteger(17);
		private static readonly ScottGarland.BigInteger BI_19 = new ScottGarland.BigInteger(19);
		private static readonly ScottGarland.BigInteger BI_23 = new ScottGarland.BigInteger(23);
		private static readonly ScottGarland.BigInteger BI_29 = new ScottGarland.BigInteger(29);
		private static readonly ScottGarland.BigInteger BI_30 = new ScottGarland.BigInteger(30);
		private static readonly ScottGarland.BigInteger BI_31 = new ScottGarland.BigInteger(31);
		/// <summary>
		/// Tests whether the first n bits of b are zero: whole bytes first, then the top bits of
		/// the next byte, by requiring it to be at most 2^(8-n)-1. Example n = 10: b[0] must be 0,
		/// then with 2 bits left b[1] must be at most 63. For n a multiple of 8 the extra byte is
		/// never read.
		/// </summary>
		private static bool ByteArrayStrartsWithNZeroBits(byte[] b, int n) {
			int i = 0;
			while (n >= 8) {
				if (b[i++] != 0)
					return false;
				n -= 8;
			}
			if (n <= 0)
				return true;
			byte max = 0;
			switch (n) {
				case 1: max = 127; break;
				case 2: max = 63; break;
				case 3: max = 31; break;
				case 4: max = 15; break;
				case 5: max = 7; break;
				case 6: max = 3; break;
				case 7: max = 1; break;
			}
			return b[i] <= max;
		}


		/// <summary>
		/// Trial-division primality test: values up to 31 are matched against the primes in that
		/// range, so 0 and 1 are not prime. Larger values are screened by every prime up to 29,
		/// then by a wheel of 30 that tests only i+1, i+7, ..., i+29 for i = 30, 60, ..., the
		/// residues coprime to 30, while i*i &lt;= n. Example: 961 passes the screen, then i = 30
		/// tests 31, which divides it.
		/// </summary>
		private static bool BigIntIsPrime(ScottGarland.BigInteger n) {
			if (n <= BI_31)
				return n == BI_2 || n == BI_3 || n == BI_5 || n == BI_7 || n == BI_11 || n == BI_13 || n == BI_17 || n == BI_19 || n == BI_23 || n == BI_29 || n == BI_31;
			if (n.IsEven || (n % BI_5).IsZero)
				return false;
			if ((n % BI_3).IsZero || (n % BI_7).IsZero || (n % BI_11).IsZero || (n % BI_13).IsZero || (n % BI_17).IsZero || (n % BI_19).IsZero || (n % BI_23).IsZero || (n % BI_29).IsZero)
				return false;
			ScottGarland.BigInteger i = BI_30;
			while (i * i <= n) {
				if ((n % (i + BI_1)).IsZero || (n % (i + BI_7)).IsZero || (n % (i + BI_11)).IsZero || (n % (i + BI_13)).IsZero || (n % (i + BI_17)).IsZero || (n % (i + BI_19)).IsZero || (n % (i + BI_23)).IsZero || (n % (i + BI_29)).IsZero)
					return false;
				i += BI_30;
			}
			return true;
		}

    public class ProofOfWorkResponseHelper {
			/// <summary>
			/// The static constructor runs before the first instance is created, so the helper that
			/// SolveChallenge creates first ensures the exporter is registered before the response
			/// is serialized.
			/// </summary>
			static ProofOfWorkResponseHelper() {
				JsonMapper.RegisterExporter<ProofOfWorkResponseHelper>(delegate(ProofOfWorkResponseHelper resp, JsonWriter writer) {
					writer.WriteObjectStart();
					writer.WritePropertyName("DiscreteLog");
					writer.WriteArrayStart();
					foreach (string s in resp.DiscreteLog)
						writer.Write(s);
					writer.WriteArrayEnd();
					writer.WritePropertyName("sha256");
					writer.WriteArrayStart();
					foreach (string s in resp.sha256)
						writer.Write(s);
					writer.WriteArrayEnd();
					writer.WritePropertyName("sha1");
					writer.WriteArrayStart();
					foreach (string s in resp.sha1)
						writer.Write(s);
					writer.WriteArrayEnd();
					writer.WritePropertyName("md5");
					writer.WriteArrayStart();
					foreach (string s in resp.md5)
						writer.Write(s);
					writer.WriteArrayEnd();
					writer.WritePropertyName("ripemd160");
					writer.WriteArrayStart();
					foreach (string s in resp.ripemd160)
						writer.Write(s);
					writer.WriteArrayEnd();
					writer.WritePropertyName("Primes");
					writer.WriteArrayStart();
					// Each row of Primes has a fixed 30 slots; only the filled ones are written,
					// so a row becomes an array of just that number's factors.
					for (int i = 0; i < resp.Primes.GetLength(0); i++) {
						writer.WriteArrayStart();
						for (int j = 0; j < resp.Primes.GetLength(1); j++)
							if (resp.Primes[i,j] != null)
								writer.Write(resp.Primes[i,j]);
						writer.WriteArrayEnd();
					}
					writer.WriteArrayEnd();
					writer.WriteObjectEnd();
				});
			}
			
      public string[] DiscreteLog;
      public string[] sha256;
      public string[] sha1;
      public string[] md5;
      public string[] ripemd160;
      public string[,] Primes;
    }

		public static IEnumerator SolveChallenge(JsonData challengeJson, Action<ProofOfWorkResponseHelper> callback) {
			ProofOfWorkResponseHelper resp = new ProofOfWorkResponseHelper();
			int counter = 1;
			if (challengeJson.Keys.Contains("DiscreteLog")) {
				JsonData data = challengeJson["DiscreteLog"];
				JsonData bs = data["bs"];
				JsonData ms = data["ms"];
				JsonData vs = data["vs"];
				resp.DiscreteLog = new string[bs.Count];
				for (int i = 0; i < bs.Count; i++) {
					ScottGarland.BigInteger CGTbase = JSON.GetBigInt(bs, i);
					ScottGarland.BigInteger CGTmod = JSON.GetBigInt(ms, i);
					ScottGarland.BigInteger CGTresidule = JSON.GetBigInt(vs, i);
					// Finds the smallest x >= 1 with base^x % mod == residue; CGTi keeps the full
					// power base^x and only the comparison reduces it. Example: base 3, mod 7,
					// residue 6 checks 3, 9 % 7 = 2, 27 % 7 = 6 and answers 3.
					ScottGarland.BigInteger x = BI_1;
					ScottGarland.BigInteger CGTi = CGTbase;
					while (CGTi % CGTmod != CGTresidule) {
						if (counter++ % 2046 == 0)
							yield return null;
						CGTi *= CGTbase;
						x++;
					}
					resp.DiscreteLog[i] = x.ToString();
				}
			}
			foreach (var HashFn in new string[]{"sha256","sha1","md5","ripemd160"}) {
				if (challengeJson.Keys.Contains(HashFn)) {
					JsonData data = challengeJson[HashFn];
					JsonData Ns = data["ns"];
					JsonData Prefixes = data["Prefixes"];
					
					if (HashFn == "sha256")
						resp.sha256 = new string[Prefixes.Count];
					if (HashFn == "sha1")
						resp.sha1 = new string[Prefixes.Count];
					if (HashFn == "md5")
						resp.md5 = new string[Prefixes.Count];
					if (HashFn == "ripemd160")
						resp.ripemd160 = new string[Prefixes.Count];
					
					HashAlgorithm Hasher = null;
					if (HashFn == "sha256")
						Hasher = new SHA256CryptoServiceProvider();
					if (HashFn == "sha1")
						Hasher = new SHA1CryptoServiceProvider();
					if (HashFn == "md5")
						Hasher = new MD5CryptoServiceProvider();
					if (HashFn == "ripemd160")
						Hasher = new RIPEMD160Managed();
					
					for (int i = 0; i < Prefixes.Count; i++) {
						// BlankSize = arr.Length - 16 marks where the search bytes begin; each
						// hash covers the bytes before that plus BlankDigits search bytes.
						byte[] arr = ByteTools.HexStr2ByteArr((string)Prefixes[i], 16);
						int N = (int)Ns[i];
						int PrefixSize = arr.Length;
						int BlankSize = PrefixSize - 16;
						int BlankDigits = 0;
						bool Found = false;
						// Tries one search byte, then two, and so on; for each width every byte
						// pattern is enumerated before a byte is added, and arr grows by 16 when
						// needed. Example: width 1 tries 256 values, width 2 tries 65,536.
						while (!Found) {
							if (++BlankDigits + BlankSize > PrefixSize) {
								PrefixSize += 16;
								Array.Resize(ref arr, PrefixSize);
							}
							Array.Clear(arr, BlankSize, BlankDigits);
							while (true) {
								if (counter++ % 2046 == 0)
									yield return null;
								// The assignment to Found also ends the outer loop once a hash
								// meets the N-bit requirement.
								if (Found = ByteArrayStrartsWithNZeroBits(Hasher.ComputeHash(arr, 0, BlankSize + BlankDigits), N))
									break;
								// Increments the search bytes as a little-endian counter: a byte
								// that wraps from 255 to 0 in unchecked arithmetic carries into
								// the next. When the carry runs off the last byte, every pattern
								// of this width has been tried.
								int j = BlankSize;
								while (j < BlankSize + BlankDigits && ++arr[j] == 0)
									j++;
								if (j >= BlankSize + BlankDigits)
									break;
							}
						}
						
						// Only the search bytes, not the bytes before them, are returned as the
						// answer.
						if (HashFn == "sha256")
							resp.sha256[i] = ByteTools.ByteArr2HexStr(arr, BlankSize, BlankDigits);
						if (HashFn == "sha1")
							resp.sha1[i] = ByteTools.ByteArr2HexStr(arr, BlankSize, BlankDigits);
						if (HashFn == "md5")
							resp.md5[i] = ByteTools.ByteArr2HexStr(arr, BlankSize, BlankDigits);
						if (HashFn == "ripemd160")
							resp.ripemd160[i] = ByteTools.ByteArr2HexStr(arr, BlankSize, BlankDigits);
					}
				}
			}
			if (challengeJson.Keys.Contains("Primes")) {
				JsonData bs = challengeJson["Primes"];
				// Factors each number by stripping factors of 2, then trying odd x from 3 and
				// dividing only by those BigIntIsPrime accepts, until n reaches 1. Example: 360
				// gives 2, 2, 2, then 45 gives 3, 3 and 5.
				resp.Primes = new string[bs.Count,30];
				for (int i = 0; i < bs.Count; i++) {
					ScottGarland.BigInteger n = JSON.GetBigInt(bs, i);
					int j = 0;
					while (n.IsEven) {
						resp.Primes[i, j++] = "2";
						n /= BI_2;
					}
					ScottGarland.BigInteger x = new ScottGarland.BigInteger(3);
					while (n > 1) {
						if (counter++ % 2046 == 0)
							yield return null;
						if (BigIntIsPrime(x)) {
							while ((n % x).IsZero) {
								resp.Primes[i, j++] = x.ToString();
								n /= x;
							}
						}
						x += BI_2;
					}
				}
			}
			callback(resp);
		}
  }
}
